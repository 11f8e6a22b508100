/*
 * Symbol is a typed piece of document content holding a Data string. GetText renders it as a
 * bracketed tag, as the plain text itself for Text symbols, or, for a serial number given a page
 * index, as the value for that page. GetMaxLengthText returns a serial range's end value,
 * zero-padded the same way. Serial Data is split on '=' into start, end and an optional format
 * that defaults to "0-999". SymbolPositionInfo pairs a symbol with a point, a width and a height.
 */
using System;

namespace Norlenex.Symbols
{
    public class Symbol
    {
        public SymbolType SymbolType { get; set; }
        public string Data { get; set; }

        public virtual string GetText(int? pageIndex = default(int?))
        {
            if (SymbolType == SymbolType.SerialNumber)
            {
                if (pageIndex != null)
                {
                    var strs = Data.Split('=');
                    string startStr = strs[0];
                    double startNum;

                    if (double.TryParse(startStr, out startNum))
                    {
                        string format = "0-999";
                        if (strs.Length >= 3)
                        {
                            format = strs[2];
                        }
                        // The minimum side of the format sets the zero-padding width, for example
                        // "000" from "000-999".
                        string formatMin = format.Split('-')[0];
                        if (format == "0.0-99.0")
                        {
                            // Decimal formats step by one tenth or one hundredth per page: start
                            // 1.5 on page 2 gives "1.7".
                            return string.Format("{0:F1}", startNum + pageIndex.Value * 0.1);
                        }
                        else if (format == "0.00-99.00")
                        {
                            return string.Format("{0:F2}", startNum + pageIndex.Value * 0.01);
                        }
                        string serialText = (startNum + pageIndex.Value).ToString();
                        // Start 5 on page 3 gives "8", which "000-999" pads to "008"; under
                        // "0-999" it stays "8".
                        if (serialText.Length < formatMin.Length)
                        {
                            for (int i = formatMin.Length - serialText.Length; i > 0; i--)
                            {
                                serialText = "0" + serialText;
                            }
                        }
                        return serialText;
                    }
                    else
                    {
                        // A non-numeric start is stepped as a character code: "C" on page 2 gives
                        // "E".
                        return ((char)(startStr[0] + pageIndex.Value)).ToString();
                    }
                }
                else
                {
                    // Without a page index the serial tag carries Data whole, with no type number.
                    return string.Format("{0}{1}]", SerialNumberStartString, Data);
                }
            }
            else if (SymbolType == SymbolType.Text)
            {
                return Data;
            }
            // Other types: tag prefix, type as an integer, a hyphen, Data, then "]".
            return string.Format("{0}{1}-{2}]", SymbolStartSting, (int)SymbolType, Data);
        }

        public string GetMaxLengthText()
        {
            if (SymbolType == SymbolType.SerialNumber)
            {
                var strs = Data.Split('=');
                string startStr = strs[0];
                string format = "0-999";
                if (strs.Length >= 3)
                {
                    format = strs[2];
                }
                string formatMin = format.Split('-')[0];
                double startNum;
                if (double.TryParse(startStr, out startNum))
                {
                    // A numeric start returns part 1, the end value, padded to the width of the
                    // format's minimum.
                    string endStr = strs[1];
                    if (endStr.Length < formatMin.Length)
                    {
                        for (int i = formatMin.Length - endStr.Length; i > 0; i--)
                        {
                            endStr = "0" + endStr;
                        }
                    }
                    return endStr;
                }
                else
                {
                    // A letter range gives just its start letter.
                    return startStr[0].ToString();
                }
            }
            else if (SymbolType == SymbolType.Text)
            {
                return Data;
            }
            else
            {
                // Other types fall back to their tag text, with no page index.
                return GetText();
            }
        }
        public static readonly string SymbolStartSting = "[/norlenex|f|";
        public static readonly string SerialNumberStartString = "[/norlenex|s|";
    }

    public class SymbolPositionInfo
    {
        public Symbol Symbol { get; set; }
        public System.Windows.Point Position { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
