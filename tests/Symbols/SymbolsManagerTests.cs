/*
 * Checks how SymbolsManager turns markup text into symbols and back. Markers built from Symbol's
 * start strings become pictogram, image, bar code and serial number symbols, while text outside
 * them stays text. Serial numbers must resolve to one value per page. Each category must list its
 * numbered images or embedded emoji, and each image it can name must be a resource of the
 * assembly.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using Norlenex.BarCodes;
using Norlenex.Symbols;
using Utils;
using Xunit;

namespace Tests.Symbols
{
    public class SymbolsManagerTests
    {
        /// <summary>
        /// Builds a marker from Symbol.SymbolStartSting, the content and a closing bracket; Serial
        /// does the same with SerialNumberStartString.
        /// </summary>
        private static string Marker(string content)
        {
            return Symbol.SymbolStartSting + content + "]";
        }

        private static string Serial(string content)
        {
            return Symbol.SerialNumberStartString + content + "]";
        }

        private static string TextOf(IEnumerable<Symbol> symbols)
        {
            return string.Concat(symbols.Select(s => s.Data));
        }

        [Fact]
        public void MarkupSplitsIntoTextPictogramsImagesAndBarCodesUntilTheFirstInvalidMarker()
        {
            // Units-33 is out of range, since units run from 1 to 32, so it and everything after
            // it, including the valid Units-01, come back as text.
            var rest = Marker("Units-33") + "D" + Marker("Units-01");
            var symbols = SymbolsManager.GetSymbols("A" + Marker("Units-07") + "B" + Marker("Image-logo") + Marker("BarCode-Code128-Top-A-1") + "C" + rest);

            Assert.Equal(new[] { SymbolType.Text, SymbolType.Units, SymbolType.Text, SymbolType.Image, SymbolType.BarCode, SymbolType.Text },
                symbols.Take(6).Select(s => s.SymbolType));
            Assert.Equal("07", symbols[1].Data);
            Assert.Equal("logo", symbols[3].Data);
            var barCode = Assert.IsType<BarCode>(symbols[4]);
            Assert.Equal(BarCodeSystem.Code128, barCode.CodeSystem);
            Assert.Equal(TextPosition.Top, barCode.TextPosition);
            // The bar code marker reads type, system, position and data, and the data keeps its
            // own hyphens, so A-1 survives whole.
            Assert.Equal("A-1", barCode.Data);
            Assert.All(symbols.Skip(5), s => Assert.Equal(SymbolType.Text, s.SymbolType));
            Assert.Equal("C" + rest, TextOf(symbols.Skip(5)));

            // With no position or data the bar code takes Bottom as its text position, and
            // Common-1, not a valid marker, comes back as its own text.
            var systemOnly = Assert.IsType<BarCode>(Assert.Single(SymbolsManager.GetSymbols(Marker("BarCode-EAN13"))));
            Assert.Equal(BarCodeSystem.EAN13, systemOnly.CodeSystem);
            Assert.Equal(TextPosition.Bottom, systemOnly.TextPosition);
            Assert.Equal(Marker("Common-1"), TextOf(SymbolsManager.GetSymbols(Marker("Common-1"))));
        }

        [Fact]
        public void OnlyTheFirstValidSerialRangeBecomesASerialNumber()
        {
            var symbols = SymbolsManager.GetSymbolsWithSerialNumber("X" + Serial("a=z") + "Y" + Marker("Units-02"));
            Assert.Equal(new[] { SymbolType.Text, SymbolType.SerialNumber, SymbolType.Text, SymbolType.Units }, symbols.Select(s => s.SymbolType));
            Assert.Equal("a=z", symbols[1].Data);

            // Only the first valid range becomes a serial number; the second comes back as text.
            var numbers = SymbolsManager.GetSymbolsWithSerialNumber(Serial("001=999=000-999") + Serial("A=Z"));
            Assert.Equal("001=999=000-999", numbers[0].Data);
            Assert.Equal(Serial("A=Z"), TextOf(numbers.Skip(1)));
            Assert.All(numbers.Skip(1), s => Assert.Equal(SymbolType.Text, s.SymbolType));

            // a=Z mixes cases and stays text, yet the later 1=9 still becomes the serial number,
            // whereas an invalid symbol marker turns all that follows into text.
            var mixedCase = SymbolsManager.GetSymbolsWithSerialNumber(Serial("a=Z") + "-" + Serial("1=9") + "-");
            Assert.Equal(Serial("a=Z") + "-", TextOf(mixedCase.TakeWhile(s => s.SymbolType == SymbolType.Text)));
            Assert.Single(mixedCase, s => s.SymbolType == SymbolType.SerialNumber);
            Assert.Equal("1=9", mixedCase.Single(s => s.SymbolType == SymbolType.SerialNumber).Data);

            Assert.DoesNotContain(SymbolsManager.GetSymbolsWithSerialNumber(Serial("100000=2")), s => s.SymbolType == SymbolType.SerialNumber);
        }

        [Fact]
        public void SerialNumbersResolvePerPageAndSymbolsWriteBackAsMarkup()
        {
            var integer = new Symbol() { SymbolType = SymbolType.SerialNumber, Data = "7=20=000-999" };
            // Page 5 counts 7 + 5 = 12, padded to the three digits of 000-999; the max-length text
            // is the end, 20, padded the same way; GetText with no page writes the markup back.
            Assert.Equal("012", integer.GetText(5));
            Assert.Equal("020", integer.GetMaxLengthText());
            Assert.Equal(Serial("7=20=000-999"), integer.GetText());

            var plain = new Symbol() { SymbolType = SymbolType.SerialNumber, Data = "7=999" };
            // Without a format nothing is padded: 7 + 2 is 9.
            Assert.Equal("9", plain.GetText(2));

            var tenths = new Symbol() { SymbolType = SymbolType.SerialNumber, Data = "1.5=9.0=0.0-99.0" };
            // Decimal ranges step by their last decimal place, so 1.5 plus 3 tenths is 1.8 and
            // 1.50 plus 2 hundredths is 1.52, formatted with string.Format so the separator
            // follows the current culture.
            Assert.Equal(string.Format("{0:F1}", 1.8), tenths.GetText(3));
            var hundredths = new Symbol() { SymbolType = SymbolType.SerialNumber, Data = "1.50=9.00=0.00-99.00" };
            Assert.Equal(string.Format("{0:F2}", 1.52), hundredths.GetText(2));

            var letter = new Symbol() { SymbolType = SymbolType.SerialNumber, Data = "A=Z=A-Z" };
            // Letters step the same way, so A on page 2 is C, and the max-length text is A.
            Assert.Equal("C", letter.GetText(2));
            Assert.Equal("A", letter.GetMaxLengthText());

            var pictogram = new Symbol() { SymbolType = SymbolType.Units, Data = "07" };
            var barCode = new BarCode() { CodeSystem = BarCodeSystem.EAN13, TextPosition = TextPosition.None, Data = "12-34" };
            // A pictogram and a bar code written with GetText and parsed again keep their type,
            // system, position None and hyphenated data.
            var readBack = SymbolsManager.GetSymbols(pictogram.GetText() + barCode.GetText());

            Assert.Equal(SymbolType.Units, readBack[0].SymbolType);
            Assert.Equal("07", readBack[0].Data);
            var barCodeBack = Assert.IsType<BarCode>(readBack[1]);
            Assert.Equal(BarCodeSystem.EAN13, barCodeBack.CodeSystem);
            Assert.Equal(TextPosition.None, barCodeBack.TextPosition);
            Assert.Equal("12-34", barCodeBack.Data);
        }

        [Fact]
        public void DisplaySymbolsShowTheSerialNumberOfEachPage()
        {
            var text = "N" + Serial("7=999=000-999") + Marker("Units-03");

            // The serial number turns into a text symbol beside the N: 007 on page 0 and 008 on
            // page 1.
            var first = SymbolsManager.GetDisplaySymbols(text, 0);
            var second = SymbolsManager.GetDisplaySymbols(text, 1);

            Assert.Equal(new[] { SymbolType.Text, SymbolType.Text, SymbolType.Units }, first.Select(s => s.SymbolType));
            Assert.Equal("N007", TextOf(first.Take(2)));
            Assert.Equal("N008", TextOf(second.Take(2)));
        }

        [Fact]
        public void CategoriesListTheirNumberedSymbolsAndTheEmbeddedEmoji()
        {
            var units = SymbolsManager.GetSymbols(SymbolType.Units).ToList();
            // Units are named 01 to 32; Tabulation's entries at indices 98 and 99 are 99 and 100,
            // so names grow past two digits, up to 111.
            Assert.Equal(32, units.Count);
            Assert.Equal("01", units.First().Data);
            Assert.Equal("32", units.Last().Data);
            var tabulation = SymbolsManager.GetSymbols(SymbolType.Tabulation).ToList();
            Assert.Equal(new[] { "99", "100" }, tabulation.Skip(98).Take(2).Select(s => s.Data));
            Assert.Equal("111", tabulation.Last().Data);
            Assert.Empty(SymbolsManager.GetSymbols(SymbolType.Image));
            Assert.Equal("单位", SymbolType.Units.GetDescription());

            var emojis = SymbolsManager.GetSymbols(SymbolType.Emoji).ToList();
            // The emoji run from U+1F600 to U+1F64F, 0x1F64F - 0x1F600 + 1 = 80 code points.
            Assert.Equal(80, emojis.Count);
            Assert.All(emojis, s => Assert.Equal(SymbolType.Emoji, s.SymbolType));
            Assert.Equal("\U0001F600", emojis.First().Data);
            Assert.Equal("\U0001F64F", emojis.Last().Data);
        }

        [Fact]
        public void ImageSymbolsNeedAnIndexFromOneUpToTheirBound()
        {
            // Numbered categories take an index from 1 up to their bound (32 for Units) and refuse
            // non-numbers, while Image and BarCode accept any name.
            Assert.False(SymbolsManager.IsValidImageSymbol(SymbolType.Units, "0"));
            Assert.True(SymbolsManager.IsValidImageSymbol(SymbolType.Units, "1"));
            Assert.True(SymbolsManager.IsValidImageSymbol(SymbolType.Units, "32"));
            Assert.False(SymbolsManager.IsValidImageSymbol(SymbolType.Units, "33"));
            Assert.False(SymbolsManager.IsValidImageSymbol(SymbolType.Units, "x"));
            Assert.True(SymbolsManager.IsValidImageSymbol(SymbolType.Image, "any name"));
            Assert.True(SymbolsManager.IsValidImageSymbol(SymbolType.BarCode, ""));
        }

        [Fact]
        public void EveryImageTheSymbolsCanNameIsAResourceOfTheAssembly()
        {
            var assembly = typeof(SymbolsManager).Assembly;
            var keys = new HashSet<string>();
            // Collects every key of the assembly's compiled g.resources table.
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("Norlenex.Symbols.g.resources")))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    keys.Add((string)entry.Key);
                }
            }

            Assert.Contains("themes/images/symbols/serialnumber.png", keys);
            Assert.Contains("themes/strings.baml", keys);
            var sizes = new[] { 16, 24, 32, 48, 64, 80, 96, 104, 112 };
            foreach (var type in SymbolsManager.SymbolTypes)
            {
                // Common holds saved symbols and Emoji holds embedded characters, so neither names
                // a bitmap; empty categories such as Image are skipped too.
                if (type == SymbolType.Common || type == SymbolType.Emoji)
                    continue;
                var names = SymbolsManager.GetSymbols(type).Select(s => s.Data).ToList();
                if (names.Count == 0)
                    continue;
                Assert.True(SymbolsManager.IsValidImageSymbol(type, names.Last()));
                foreach (var size in sizes)
                {
                    foreach (var name in names)
                    {
                        // Each name needs a bitmap in each of the nine sizes; for example, Units
                        // 07 at size 16 is themes/images/symbols/16/, then Units as an integer,
                        // then /07.bmp.
                        Assert.Contains(string.Format("themes/images/symbols/{0}/{1}/{2}.bmp", size, (int)type, name), keys);
                    }
                }
            }
        }
    }
}
