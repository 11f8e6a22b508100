/*
 * Opens a URL in the user's default browser by finding the browser executable in the registry and
 * starting it with the URL as its argument. On Windows 10 or later it reads the per-user .htm
 * UserChoice ProgId and that ProgId's open command, falling back to the http protocol's open
 * command when the result is empty. Earlier systems use the fallback directly. Launch failures are
 * logged, not thrown.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;

namespace Utils
{
    public class WebUtil
    {
        /// <summary>
        /// 打开默认浏览器
        /// </summary>
        public static void OpenUrlInDefaultBrowser(string url)
        {
            try
            {
						string browserFile = "";
							if(SystemUtil.IsNoLowerThanWindow10())
							{						
								//Win10获取浏览器路径
								browserFile =GetWin10DefaultBrowser();
								//有个极端的情况，特别是WIN10默认浏览器不是边缘浏览器的话，会取不到以上的路径.这个时候取第一个启动文件路径
								if (string.IsNullOrEmpty (browserFile)) {
									browserFile = DefaultWebBrowserFilePath ();
								}
							}else{
								//取第一个启动文件路径
								browserFile = DefaultWebBrowserFilePath ();
							}
                // The URL is wrapped in quotes and its inner quotes become %22 so that it reaches
                // the browser as one argument; a null URL starts the browser with no arguments.
                Process.Start(browserFile, url == null ? null : "\"" + url.Replace("\"", "%22") + "\"");
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }
        /// <summary>
        /// 获取Win10默认浏览器路径
        /// </summary>
        public static string GetWin10DefaultBrowser()
        {
            string browserPath = string.Empty;
            RegistryKey userChoice = null, browserCommand = null;
            try
            {
                userChoice = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.htm\UserChoice");

                browserCommand = Registry.ClassesRoot.OpenSubKey(userChoice.GetValue("ProgId") + @"\shell\open\command");

                // Removes all quotes and lowercases the command line so that the search for ".exe"
                // below can match.
                browserPath = browserCommand.GetValue(null).ToString().ToLower().Replace("\"", "");
                // A command that doesn't end in "exe" is cut right after its last ".exe", which
                // drops trailing arguments such as %1.
                if (!browserPath.EndsWith("exe"))

                    browserPath = browserPath.Substring(0, browserPath.LastIndexOf(".exe") + 4);
            }
            catch (Exception ex)
            {
                // Any failure, including a missing UserChoice key, is logged and leaves
                // browserPath empty, which makes the caller use the fallback.
                LogUtil.Log(ex, "");
            }
            finally
            {
                if (userChoice != null) userChoice.Close();
                if (browserCommand != null) browserCommand.Close();
            }
            return browserPath;
        }
        /// <summary>
        /// 获取默认浏览器，Win10获取的是映射列表中第一个浏览器，不一定能获取到默认浏览器
        /// </summary>
        public static string DefaultWebBrowserFilePath()
        {
            RegistryKey key = Registry.ClassesRoot.OpenSubKey("http\\shell\\open\\command", false);
            string result = key.GetValue("").ToString();
            if (result.Contains("\""))   // 有的浏览器安装路径比较长，上面返回的是被双引号包围的字符串
            {
                result = result.TrimStart('"');     // 去掉TrimStartChar
                // Keeps only the text between the first pair of quotes and drops the arguments; an
                // unquoted value is returned whole, arguments included.
                result = result.Substring(0, result.IndexOf('"'));     // 取出安装目录
            }
            key.Close();
            return result;
        }
    }

}
