/*
 * Reads and writes appSettings entries in the running executable's configuration file, or in
 * another executable's, through System.Configuration. Writes are saved to disk and the cached
 * section is then refreshed, so later reads through ConfigurationManager.AppSettings see them.
 * Failures in the writer and in both GetAppSettingValue overloads are logged through LogUtil and
 * become false or an empty string.
 */
using System;
using System.Configuration;
using System.Windows;

namespace Utils
{
    /// <summary>
    /// 读取和设置配置文件
    /// </summary>
    public static class ConfigUtil
    {
        /// <summary>
        /// 读取配置文件
        /// </summary>
        /// <param name="key"></param>
        public static string GetConfigValue(string key)
        {
            // Nothing is caught here: an absent key gives a null setting, and the Value access
            // throws to the caller.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            return config.AppSettings.Settings[key].Value;
        }
        /// <summary>
        /// 设置配置文件
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static bool SetConfigValue(string key, string value)
        {
            try
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                //如果存在则更新否则添加
                if (config.AppSettings.Settings[key] != null)
                {
                    config.AppSettings.Settings[key].Value = value;
                }
                else
                {
                    config.AppSettings.Settings.Add(key, value);
                }
                // Modified writes only the changed settings back to the executable's .config file.
                config.Save(ConfigurationSaveMode.Modified);
                 //强制重新载入  
                ConfigurationManager.RefreshSection("appSettings");
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Log(e);
                return false;
            }
        }

        /// <summary>
        /// 读取APP.Confg内容
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetAppSettingValue(string key)
        {
            try
            {
                // An absent key yields null here, not an empty string; the empty string comes only
                // from the catch.
                return ConfigurationManager.AppSettings[key];
            }
            catch (Exception e)
            {
                LogUtil.Log(e);
                return string.Empty;
            }
        }

        /// <summary>
        /// 读取App.config配置
        /// </summary>
        /// <param name="exePath"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetAppSettingValue(string exePath, string key)
        {
            try
            {
                // Opens the configuration of the executable at exePath; a missing key throws on
                // Value and ends as an empty string.
                Configuration cfa = ConfigurationManager.OpenExeConfiguration(exePath);
                return cfa.AppSettings.Settings[key].Value;
            }
            catch(Exception e)
            {
                LogUtil.Log(e);
                return string.Empty;
            }
        }
    }
}
