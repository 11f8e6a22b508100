using System.Collections.Generic;
using System.Windows;

namespace WPF.Windows
{
    /// <summary>
    /// 消息框
    /// </summary>
    public static class CustomMessageBox
    {
        /// <summary>
        /// 正在显示的消息框的key
        /// </summary>
        private static readonly HashSet<string> _openKeys = new HashSet<string>();

        /// <summary>
        /// 显示消息框，同一key的消息框未关闭时不再显示
        /// 在UI线程调用
        /// </summary>
        public static void ShowSingleMessageBox(string key, string message)
        {
            // Add returns false when the key is already present, so a repeat call returns at once.
            // The set has no lock, so all calls must come from one thread.
            if (!_openKeys.Add(key))
                return;
            try
            {
                MessageBox.Show(message);
            }
            finally
            {
                // The key is released in finally, so the box can show again once it closes, even
                // if Show threw.
                _openKeys.Remove(key);
            }
        }
    }
}
