/*
 * Loads cursors and images from application resource streams addressed by URI and turns any load
 * failure into null. CreateResourceCursor falls back to the standard arrow cursor.
 */
using System;
using System.Windows.Threading;
using System.Windows.Input;

namespace Utils
{
    /// <summary>
    /// 用于操作cur光标
    /// </summary>
    public class CursorUtil
    {
        /// <summary>
        /// 加载cur光标文件，如果找不到返回null
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static Cursor LoadCursor(string fileName)
        {
            try
            {
                // Relative and absolute URIs are both accepted; a missing resource or a stream
                // that is not a valid cursor ends in the catch.
                return new Cursor(System.Windows.Application.GetResourceStream(new Uri(fileName, UriKind.RelativeOrAbsolute)).Stream);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// 加载图片文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static System.Windows.Media.ImageSource LoadImage(string fileName)
        {
            try
            {
                // Only relative URIs are accepted here, so an absolute pack URI fails in the Uri
                // constructor and returns null.
                return System.Windows.Media.Imaging.BitmapFrame.Create(System.Windows.Application.GetResourceStream(new Uri(fileName, UriKind.Relative)).Stream);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// 生成光标资源文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static Cursor CreateResourceCursor(string fileName)
        {
            try
            {
                Cursor cursor1 = LoadCursor(fileName);
                if (cursor1 != null)
                {
                    return cursor1;
                }
            }
            catch
            {
            }

            // Returned whenever LoadCursor gives null.
            return Cursors.Arrow;
        }
    }
}
