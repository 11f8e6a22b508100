/*
 * Turns marking text into lists of Symbol objects and supplies the images that draw them.
 * GetSymbolsWithSerialNumber pulls out the first valid serial-number tag and hands the text around
 * it to GetSymbols. GetSymbols splits out bracketed image and barcode tags and turns the rest into
 * Text symbols via GetTextSymbols. GetDisplaySymbols then swaps serial numbers for their page
 * text. GetImageSource picks a packaged bitmap, a cached scaled copy of a user image, or a
 * rendered barcode view depending on the symbol type, while the static _maxIndex table bounds both
 * the symbols listed per type and the indexes accepted in tags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows;
using Norlenex.BarCodes;
using Norlenex.Symbols.ViewModels;

namespace Norlenex.Symbols
{
    public class SymbolsManager
    {
        /// <summary>
        /// Fills _maxIndex once before any static member is used; a type gets a palette and valid
        /// tag indexes only if it has an entry here, and without one GetSymbols returns nothing for
        /// it and its tags are treated as plain text.
        /// </summary>
        static SymbolsManager()
        {
            _maxIndex = new Dictionary<SymbolType, int>();
            _maxIndex[SymbolType.ElectricitySymbol] = 64;
            _maxIndex[SymbolType.ElectricalSymbol] = 40;
            _maxIndex[SymbolType.Units] = 32;
            _maxIndex[SymbolType.Digital] = 103;
            _maxIndex[SymbolType.Mathematics] = 55;
            _maxIndex[SymbolType.Brackets] = 46;
            _maxIndex[SymbolType.Punctuation] = 70;
            _maxIndex[SymbolType.Arrows] = 58;
            _maxIndex[SymbolType.Superscript] = 56;
            _maxIndex[SymbolType.Subscript] = 43;
            _maxIndex[SymbolType.Russian] = 66;
            _maxIndex[SymbolType.Pinyin] = 32;
            _maxIndex[SymbolType.Latin] = 48;
            _maxIndex[SymbolType.Tabulation] = 111;
        }

        /// <summary>
        /// Highest image index per symbol type; indexes run from 1 up to and including this bound.
        /// </summary>
        static Dictionary<SymbolType, int> _maxIndex;

        /// <summary>
        /// Cache for SymbolTypes, built on first read.
        /// </summary>
        static List<SymbolType> _symbolTypes;

        /// <summary>
        /// Common returns a copy of the recent-symbols list, and Emoji returns the shared emoji
        /// list. Listed types give indexes from 1 up to and including their bound, e.g. Units gives
        /// "01" to "32". Any other type gives an empty list.
        /// </summary>
        public static IEnumerable<Symbol> GetSymbols(SymbolType symbolType)
        {
            var symbols = new List<Symbol>();

            if (symbolType == SymbolType.Common)
            {
                return CommonSymbolListViewModel.Instance.Symbols.ToList();
            }
            else if (symbolType == SymbolType.Emoji)
            {
                return EmojisViewModel.Emojis;
            }

            // Types without a bound here, such as Text or SerialNumber, fall through and yield the
            // empty list.
            if (_maxIndex.ContainsKey(symbolType))
            {
                for (var i = 1; i <= _maxIndex[symbolType]; i++)
                {
                    var value = "";

                    // Indexes below 100 are zero-padded to two digits and larger ones are written
                    // plainly, so Tabulation (bound 111) yields "01" to "99" then "100" to "111";
                    // these strings become the Data used in resource paths.
                    if (i < 100)
                    {
                        value = i.ToString("00");
                    }
                    else
                    {
                        value = i.ToString();
                    }

                    var symbol = new Symbol() { SymbolType = symbolType, Data = value };
                    symbols.Add(symbol);
                }
            }

            return symbols;
        }

        /// <summary>
        /// Built lazily from Enum.GetValues, which orders values by their underlying number; the
        /// same list instance is returned every time, so a caller that changes it changes it for
        /// all callers.
        /// </summary>
        public static List<SymbolType> SymbolTypes
        {
            get
            {
                if (_symbolTypes == null)
                {
                    _symbolTypes = new List<SymbolType>();
                    var symbolTypes = Enum.GetValues(typeof(SymbolType));
                    foreach (var symbolType in symbolTypes)
                    {
                        _symbolTypes.Add((SymbolType)symbolType);
                    }
                }

                return _symbolTypes;
            }
        }

        /// <summary>
        /// Uses Enum.TryParse, which is case-sensitive here and also accepts numeric strings such
        /// as "3"; null and unparsable text give null instead of throwing.
        /// </summary>
        public static SymbolType? TryPaseSymbolType(string text)
        {
            if (text == null) return null;

            SymbolType symbolType;
            if (Enum.TryParse<SymbolType>(text, out symbolType))
            {
                return symbolType;
            }

            return null;
        }

        /// <summary>
        /// Every type except SerialNumber and Text counts as image-based, Common and Emoji
        /// included; GetSymbols(string) only builds tag symbols for types that pass this check.
        /// </summary>
        public static bool IsImageSymbolType(SymbolType symbolType)
        {
            if (symbolType == SymbolType.SerialNumber) return false;
            if (symbolType == SymbolType.Text) return false;
            return true;
        }

        /// <summary>
        /// Image and BarCode accept any argument. Other types need a bound and an integer from 1 up
        /// to and including it.
        /// </summary>
        public static bool IsValidImageSymbol(SymbolType symbolType, string arg)
        {
            if (symbolType == SymbolType.Image) return true;
            if (symbolType == SymbolType.BarCode) return true;

            int index = 0;
            int maxIndex = 0;
            // The index must parse as an integer and the type must have a bound: "05" for Units
            // passes (5 is at most 32), while "0", "33" or "x" fail.
            if (int.TryParse(arg, out index) && _maxIndex.TryGetValue(symbolType, out maxIndex))
            {
                if (index <= 0) return false;
                return index <= maxIndex;
            }

            return false;
        }

        /// <summary>
        /// Chooses the image by symbol type; size is the target height and, for packaged bitmaps,
        /// also names the size folder.
        /// </summary>
        public static BitmapImage GetImageSource(Symbol symbol, int size)
        {
            if (symbol.SymbolType == SymbolType.SerialNumber)
            {
                var uri = new Uri("pack://application:,,,/Norlenex.Symbols;component/Themes/Images/Symbols/SerialNumber.png", UriKind.RelativeOrAbsolute);
                return new BitmapImage(uri);
            }

            if (symbol.SymbolType == SymbolType.Image)
            {
                // Scaled copies are cached on disk as {Data}_{size}.bmp; the original {Data}.bmp
                // is loaded and scaled only when that cached file does not exist yet, and later
                // calls reuse it.
                var filePath = GetCustomImageFilePath(symbol, size);

                if (!File.Exists(filePath))
                {
                    var originalFilePath = GetCustomImageFilePath(symbol);
                    using (var bitmap = Utils.ImageUtil.GetBitmap(originalFilePath))
                    using (var scaledBitmap = ScaleBitmap(bitmap, size))
                    {
                        scaledBitmap.Save(filePath);
                    }
                }

                return Utils.ImageUtil.GetImageSource(filePath);
            }

            if (symbol.SymbolType == SymbolType.BarCode)
            {
                var barCodeViewModel = new BarCodeViewModel(symbol as BarCode);

                var view = new BarCodeView(barCodeViewModel);
                barCodeViewModel.FontSize = GetBarCodeFontSize(size);
                // Barcodes of size 64 or more get 90% of size, e.g. 100 gives a height of 90;
                // smaller ones use size itself. The width comes from the encoded length, so it
                // follows the text rather than size.
                if (size >= 64)
                {
                    view.Height = size * 0.9;
                }
                else
                {
                    view.Height = size;
                }
                view.Width = barCodeViewModel.GetLength();

                return Utils.ImageUtil.GetBitmapImage(view);
            }

            // Every other type is loaded from the assembly's packaged resources at
            // Symbols/{size}/{numeric type}/{Data}.bmp, e.g. size 24 and Data "05" give
            // .../24/{type number}/05.bmp.
            var uri1 = new Uri(string.Format("pack://application:,,,/Norlenex.Symbols;component/Themes/Images/Symbols/{0}/{1}/{2}.bmp", size, (int)symbol.SymbolType, symbol.Data), UriKind.RelativeOrAbsolute);
            return new BitmapImage(uri1);
        }

        /// <summary>
        /// Caption font size: 8 up to size 24, size/3 between 25 and 63 (48 gives 16), and size/4
        /// from 64 up (64 gives 16), using integer division.
        /// </summary>
        public static int GetBarCodeFontSize(int size)
        {
            if (size <= 24) return 8;
            if (size >= 64) return size / 4;
            return size / 3;
        }

        /// <summary>
        /// Resizes to height size and keeps the aspect ratio: a 200×100 bitmap scaled to 24 gets
        /// factor 0.24 and width 48.
        /// </summary>
        private static Bitmap ScaleBitmap(Bitmap bitmap, int size)
        {
            var scale = (double)size / bitmap.Height;
            var width = (int)Math.Round(bitmap.Width * scale);
            return Utils.ImageUtil.Resize(bitmap, width, size);
        }

        /// <summary>
        /// Path of the cached copy for one height, e.g. Data "logo" and size 24 give
        /// Images\logo_24.bmp.
        /// </summary>
        public static string GetCustomImageFilePath(Symbol symbol, int size)
        {
            var directory = GetCustomImageDirectory();
            return Path.Combine(directory, symbol.Data + "_" + size + ".bmp");
        }

        /// <summary>
        /// Path of the unscaled source image that scaled copies are built from.
        /// </summary>
        public static string GetCustomImageFilePath(Symbol symbol)
        {
            var directory = GetCustomImageDirectory();
            return Path.Combine(directory, symbol.Data + ".bmp");
        }

        public static string GetCustomImageDirectory()
        {
            var tempDirectory = GetTempDirectory();
            return Path.Combine(tempDirectory, "Images");
        }

        /// <summary>
        /// Fixed temporary folder under the local application data directory; custom images live in
        /// its Images subfolder.
        /// </summary>
        public static string GetTempDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Norlenex",
                "TubeMarking",
                "Temp");
        }

        /// <summary>
        /// Scans left to right for the tag start string and the next "]". Each valid tag becomes a
        /// symbol, and the text before it becomes Text symbols. The first tag that fails any check
        /// ends scanning: everything from i onward, later tags included, is added as text. For
        /// example, "ab", then a tag with content "Units-05", then "cd" gives Text symbols for
        /// "ab", a Units symbol with Data "05", then Text symbols for "cd".
        /// </summary>
        public static List<Symbol> GetSymbols(string text)
        {
            var symbols = new List<Symbol>();

            if (text == null) return symbols;

            for (var i = 0; i < text.Length; )
            {
				var isValidSymbol = false;

                var pos1 = text.IndexOf(Symbol.SymbolStartSting, i);
                var pos2 = 0;
				Symbol symbol = null;
                if (pos1 >= 0)
                {
                    // The closing bracket is searched from the tag start, so a tag without one is
                    // treated as invalid.
                    pos2 = text.IndexOf("]", pos1);
                    if (pos2 > 0)
                    {
                        var symbolStartLength = Symbol.SymbolStartSting.Length;
                        var start = pos1 + symbolStartLength;
                        var content = text.Substring(start, pos2 - start);

                        if (content.Contains("-"))
                        {
                            // Content is split on every '-', so args[0] is the type name and
                            // args[1] the index or data; image tags keep only args[1], and
                            // barcodes also use the later parts.
                            var args = content.Split('-');
                            if (args.Length >= 2)
                            {
                                var symbolTypeValue = args[0];
                                var symbolType = TryPaseSymbolType(symbolTypeValue);
                                if (symbolType.HasValue)
                                {
                                    if (IsImageSymbolType(symbolType.Value))
                                    {
                                        // Barcode tags are accepted without checking their parts;
                                        // GetBarCode interprets them.
                                        if (symbolType == SymbolType.BarCode)
                                        {
                                            symbol = GetBarCode(args);
                                            isValidSymbol = true;
                                        }
                                        else if (IsValidImageSymbol(symbolType.Value, args[1]))
                                        {
                                            symbol = new Symbol();
                                            symbol.SymbolType = symbolType.Value;
                                            symbol.Data = args[1];
                                            isValidSymbol = true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                }

                // Appends the remaining text from i as Text symbols, only when any is left, and
                // stops scanning.
                if (!isValidSymbol)
                {
                    if (i < text.Length)
                    {
                        var subText = text.Substring(i);
                        symbols.AddRange(GetTextSymbols(subText));
                    }
                    break;
                }

                // Text between the previous tag and this one becomes Text symbols before the tag
                // symbol is added, keeping the original order.
                if (pos1 > i)
                {
                    var subText = text.Substring(i, pos1 - i);
                    symbols.AddRange(GetTextSymbols(subText));
                }
				symbols.Add(symbol);

                // Resumes just after the closing bracket; the loop ends once that passes the end
                // of text.
                i = pos2 + 1;
            }

            return symbols;
        }

        /// <summary>
        /// Reads args[1] as the code system and args[2], when present, as the caption position,
        /// which otherwise stays Bottom.
        /// </summary>
        static BarCode GetBarCode(string[] args)
        {
            var barCodeSystem = BarCodeSystem.Code128;
            Enum.TryParse<BarCodeSystem>(args[1], out barCodeSystem);

            var textPosition = TextPosition.Bottom;
            if (args.Length > 2)
            {
                Enum.TryParse<TextPosition>(args[2], out textPosition);
            }

            var symbol = new BarCode() { CodeSystem = barCodeSystem, TextPosition = textPosition };

            var text = string.Empty;
            // Parts from args[3] on are rejoined with '-', because the split in GetSymbols also
            // cut the barcode text at its hyphens: "BarCode-Code39-Top-AB-12" gives text "AB-12".
            // With three or fewer parts the text is empty.
            for (var i = 3; i < args.Length; i++)
            {
                text += args[i];
                if (i < args.Length - 1)
                {
                    text += "-";
                }
            }

            symbol.Data = text;

            return symbol;
        }

        /// <summary>
        /// Resolves serial numbers for one page: each SerialNumber symbol is replaced by a new Text
        /// symbol holding what its GetText returns for pageIndex, and all other symbols pass
        /// through unchanged.
        /// </summary>
        public static List<Symbol> GetDisplaySymbols(string text, int pageIndex)
        {
            var symbols = GetSymbolsWithSerialNumber(text);

            var displaySymbols = new List<Symbol>();

            foreach (var symbol in symbols)
            {
                if (symbol.SymbolType == SymbolType.SerialNumber)
                {
                    displaySymbols.Add(new Symbol() { SymbolType = SymbolType.Text, Data = symbol.GetText(pageIndex) });
                }
                else
                {
                    displaySymbols.Add(symbol);
                }
            }

            return displaySymbols;
        }

        /// <summary>
        /// Splits plain text with Utils.StringUtil.Split and wraps each piece as a Text symbol;
        /// null gives an empty list.
        /// </summary>
        public static List<Symbol> GetTextSymbols(string text)
        {
            var symbols = new List<Symbol>();

            if (text == null) return symbols;

            var strs = Utils.StringUtil.Split(text);
            foreach (var str in strs)
            {
                var symbol = new Symbol() { SymbolType = SymbolType.Text, Data = str };
                symbols.Add(symbol);
            }

            return symbols;
        }

        /// <summary>
        /// Finds the first serial-number tag whose content has the form start=end, with both bounds
        /// single letters of the same case or numbers of at most five characters. Only that tag
        /// becomes a SerialNumber symbol; the text before and after it goes to GetSymbols, which
        /// never produces SerialNumber symbols, so one serial number per text is extracted. Without
        /// a valid tag the whole text goes to GetSymbols.
        /// </summary>
        public static List<Symbol> GetSymbolsWithSerialNumber(string text)
        {
            var symbols = new List<Symbol>();

            if (text == null) return symbols;

            var pos1 = 0;
            var pos2 = 0;
            var isValidSymbol = false;
            Symbol symbol = null;

            for (var i = 0; i < text.Length; )
            {
                pos1 = text.IndexOf(Symbol.SerialNumberStartString, i);
                if (pos1 >= 0)
                {
                    pos2 = text.IndexOf("]", pos1);
                    if (pos2 > 0)
                    {
                        var symbolStartLength = Symbol.SerialNumberStartString.Length;
                        var start = pos1 + symbolStartLength;
                        var content = text.Substring(start, pos2 - start);

                        if (content.Contains("="))
                        {
                            var args = content.Split('=');
                            if (args.Length >= 2)
                            {
                                // Letter ranges such as "a=z" or "A=Z" pass; mixed case like "a=Z"
                                // fails here and then also fails the numeric check.
                                if (args[0].Length == 1 && args[1].Length == 1)
                                {
                                    var startChar = args[0][0];
                                    var endChar = args[1][0];
                                    if (startChar >= 'a' && startChar <= 'z' && endChar >= 'a' && endChar <= 'z')
                                    {
                                        isValidSymbol = true;
                                    }
                                    else if (startChar >= 'A' && startChar <= 'Z' && endChar >= 'A' && endChar <= 'Z')
                                    {
                                        isValidSymbol = true;
                                    }
                                }

                                if (!isValidSymbol)
                                {
                                    // Numeric bounds are tried when the letter test did not pass,
                                    // e.g. "1=100" or "0.5=99.5".
                                    if (IsValidSerialNumber(args[0]) && IsValidSerialNumber(args[1]))
                                    {
                                        isValidSymbol = true;
                                    }
                                }

                                if (isValidSymbol)
                                {
                                    symbol = new Symbol();
                                    symbol.SymbolType = SymbolType.SerialNumber;
                                    // Data keeps the whole content, including any parts after the
                                    // second '=', which SerialNumberViewModel later splits.
                                    symbol.Data = content;
                                    break;
                                }
                            }
                        }
                    }
                    else 
                    {
                        // No "]" after this start means no later tag can be closed either, so the
                        // search stops.
                        break;
                    }
                }
                else
                {
                    break;
                }

                // An invalid tag is skipped by searching again from one character past its start.
                i = pos1 + 1;
            }

            if (isValidSymbol)
            {
                // pos1 and pos2 still hold the accepted tag's bounds because the loop broke right
                // after accepting it.
                if (pos1 > 0)
                {
                    var preText = text.Substring(0, pos1);
                    symbols.AddRange(GetSymbols(preText));
                }

                symbols.Add(symbol);

                // Text after the closing bracket is parsed only if at least one character follows
                // it.
                if (text.Length - pos2 > 1)
                {
                    var postText = text.Substring(pos2 + 1);
                    symbols.AddRange(GetSymbols(postText));
                }
            }
            else
            {
                symbols.AddRange(GetSymbols(text));
            }

            return symbols;
        }

        /// <summary>
        /// Accepts at most five characters that parse as a double, so "99.00" passes and "1000.5"
        /// does not; parsing uses the current culture's number format.
        /// </summary>
        static bool IsValidSerialNumber(string text)
        {
            if (text == null) return false;
            if (text.Length > 5) return false;
            double value;
            return double.TryParse(text, out value);
        }
    }
}
