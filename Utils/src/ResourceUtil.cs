using System.Windows;

namespace Utils
{
    public class ResourceUtil
    {
        /// <summary>
        /// 从程序资源中取字符串，找不到时返回key
        /// </summary>
        public static string GetString(string key)
        {
            // Without a running Application, the key is returned unchanged.
            if (Application.Current != null)
            {
                // A resource of a type other than string counts as missing, so the key is
                // returned.
                var value = Application.Current.TryFindResource(key) as string;
                if (value != null)
                {
                    return value;
                }
            }
            return key;
        }
    }
}
