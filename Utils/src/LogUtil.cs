using System;
using System.IO;

namespace Utils
{
    /// <summary>
    /// 日志工具
    /// <br/>--每天一个文本文件，位于程序目录下的Logs目录
    /// <br/>--写日志失败时不抛出异常
    /// </summary>
    public static class LogUtil
    {
        private static readonly object _lock = new object();

        public static void Log(Exception e)
        {
            Log(e, string.Empty);
        }

        public static void Log(Exception e, string message)
        {
            // The exception's ToString, with type, message and stack trace, follows the message on
            // its own line. Log(e) leaves that first line empty.
            Write("ERROR", message + Environment.NewLine + e);
        }

        public static void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        private static void Write(string level, string message)
        {
            try
            {
                var now = DateTime.Now;
                string directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                // The file name uses the local date of the call. The same 'now' also gives the
                // timestamp, so an entry always lands in the file for its own date.
                string path = Path.Combine(directory, now.ToString("yyyy-MM-dd") + ".log");
                // The lock stops appends from threads in this process from interleaving. It does
                // nothing about other processes writing the same file.
                lock (_lock)
                {
                    Directory.CreateDirectory(directory);
                    File.AppendAllText(path, now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
