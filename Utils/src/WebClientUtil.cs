/*
 * Wraps WebClient for one-shot downloads. Download reads the whole response into memory and
 * decodes it with the given encoding, UTF-8 by default, while DownloadFile writes the response to
 * a local path. Each call creates and disposes its own client, and network errors propagate to the
 * caller.
 */
using System.Text;
using System.Net;

namespace Utils
{
    public class WebClientUtil
    {
        /// <summary>
        /// 下载内容到字符串
        /// </summary>
        public static string Download(string url)
        {
            return Download(url, Encoding.UTF8);
        }

        /// <summary>
        /// 下载内容到字符串
        /// </summary>
        public static string Download(string url, Encoding encoding)
        {
            using (WebClient webClient = new WebClient())
            {
                byte[] buffer = webClient.DownloadData(url);
                return encoding.GetString(buffer);
            }
        }

        /// <summary>
        /// 下载文件到本地目录
        /// </summary>
        /// <param name="url"></param>
        /// <param name="localPath"></param>
        public static void DownloadFile(string url,string localPath)
        {
            using (WebClient webClient = new WebClient())
            {
                webClient.DownloadFile(url, localPath);
            }
        }
    }
}
