using System.Collections.Generic;
using System.Globalization;

namespace Utils
{
    public static class StringUtil
    {
        /// <summary>
        /// 按文本元素拆分字符串，代理项对(如emoji)保持为一个元素，换行符单独为一个元素
        /// </summary>
        public static List<string> Split(string text)
        {
            var list = new List<string>();
            // Null and empty input both give an empty list, never null.
            if (string.IsNullOrEmpty(text)) return list;

            // Text elements keep surrogate pairs and combining marks with their base character, so
            // one element can hold several chars.
            var enumerator = StringInfo.GetTextElementEnumerator(text);
            while (enumerator.MoveNext())
            {
                list.Add(enumerator.GetTextElement());
            }
            return list;
        }

        public static List<string> SplitToStringList(this string text)
        {
            return Split(text);
        }
    }
}
