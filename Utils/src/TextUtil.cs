/*
 * Breaks text into visual rows for WPF drawing. StringUtil splits the text into pieces, each piece
 * becomes a FormattedText with a shared Typeface, and GetRows fills rows greedily by measured
 * width plus character spacing. A piece containing a newline ends the current row and is itself
 * dropped, and empty rows are removed before returning. GetActualWidth measures width including
 * trailing whitespace, so spaces count toward wrapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Globalization;

namespace Utils
{
    public static class TextUtil
    {
        /// <summary>
        /// FormattedText List
        /// </summary>
        /// <param name="width">宽度</param>
        /// <param name="text">文本内容</param>
        /// <param name="fontFamily">字体</param>
        /// <param name="fontSize">文字大小</param>
        /// <param name="characterSpacing">文字距离</param>
        /// <param name="foreground">前景色</param>
        /// <param name="fontStyle">FontStyles.Normal, FontStyles.Italic, FontStyles.Oblique</param>
        /// <param name="fontStretch">FontStretches.Medium, FontStretches.Condensed, FontStretches.SemiCondensed</param>
        public static List<List<FormattedText>> GetRows(double width, string text, FontFamily fontFamily, double fontSize, double characterSpacing, Brush foreground, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, TextFormattingMode textFormattingMode = TextFormattingMode.Display)
        {
            // Each element of splitList becomes one layout unit, and GetRows never breaks an
            // element across rows.
            var splitList = StringUtil.SplitToStringList(text);

            var typeFace = new Typeface(fontFamily, fontStyle, fontWeight, fontStretch);
            // Keyed by piece index so that the wrap check can look one piece ahead without
            // measuring it again.
            Dictionary<int, FormattedText> dictionary = new Dictionary<int, FormattedText>();
            for (int i = 0; i < splitList.Count; i++)
            {
                var item = splitList[i];
                var formattedText = GetFormattedText(item, typeFace, fontSize, foreground, textFormattingMode);
                dictionary[i] = formattedText;
            }

            var result = new List<List<FormattedText>>();
            var row = new List<FormattedText>();
            result.Add(row);

            double rowWidth = 0;
            for (int i = 0; i < splitList.Count; i++)
            {
                var formattedText = dictionary[i];
                // A newline piece starts a new row even when the current row is empty; that empty
                // row is filtered out at the end.
                if (IsLineEnded(formattedText.Text))
                {
                    row = new List<FormattedText>();
                    result.Add(row);
                    rowWidth = 0;
                    continue;
                }
                else
                {
                    row.Add(formattedText);
                    rowWidth += formattedText.GetActualWidth();
                    rowWidth += characterSpacing;

                    // The last piece has no lookahead, so no wrap ever follows it.
                    if (i < splitList.Count - 1)
                    {
                        var next = dictionary[i + 1];
                        // Wraps before the next piece would overflow, but only 95% of that piece's
                        // width is counted. Example: width 100, rowWidth 80 and a next piece 21
                        // wide give 80 + 19.95 = 99.95, so there is no wrap.
                        if ((rowWidth + next.GetActualWidth()*0.95) > width)
                        {
                            rowWidth = 0;
                            row = new List<FormattedText>();
                            result.Add(row);
                            // The wrap has already begun a new row, so a newline piece right after
                            // it is skipped instead of starting yet another row.
                            if (IsLineEnded(splitList[i+1]))
                            {
                                i++;
                            }
                        }
                    }
                }
            }

            // Dropping empty rows means consecutive newlines leave no blank rows, and empty text
            // yields an empty list.
            result = result.Where(r => r != null && r.Count > 0).ToList();
            return result;
        }

        private static FormattedText GetFormattedText(string text, Typeface typeface, double fontSize, Brush foreground, TextFormattingMode textFormattingMode)
        {
            //  对于下划线,需要强制把Display改为Ideal,否则表现严重错误(前面为"__",后面为"_"时,下划线还是在较为靠上的地方)
            if (text != null && text.Length > 0 && text[0] < 256)
            {
                // Any piece whose first character is below U+0100 is laid out in Ideal mode
                // whatever mode was requested; other pieces keep the caller's mode.
                textFormattingMode = TextFormattingMode.Ideal;
            }
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, foreground, null, textFormattingMode);
        }

        public static bool IsLineEnded(string text)
        {
            // A piece counts as a line end if it contains '\n' anywhere; a lone '\r' does not
            // count.
            return text != null && text.Contains('\n');
        }
    }

    public static class FormattedTextExtend
    {
        public static double GetActualWidth(this FormattedText formattedText)
        {
            return formattedText.WidthIncludingTrailingWhitespace;
        }
    }
}
