/*
 * Checks the bar code encoders through EncoderBase's Text, GetLength and IsValid. It covers module
 * counts for EAN, UPC, Code 128, interleaved 2 of 5, RSS-14 and the ZXing-based formats. It also
 * checks that wrong check digits, characters and lengths are refused, and the assertions expect
 * such texts to measure 0. RSS-14 is further compared module by module with fixed patterns and
 * decoded back with ZXing's own reader.
 */
using System.Text;
using Norlenex.BarCodes;
using Norlenex.BarCodes.Encoders;
using Xunit;
using ZXing;
using ZXing.OneD.RSS;

namespace Tests.BarCodes
{
    public class EncoderTests
    {
        private static int Length(EncoderBase encoder, string text)
        {
            encoder.Text = text;
            return encoder.GetLength();
        }

        private static bool IsValid(EncoderBase encoder, string text)
        {
            encoder.Text = text;
            return encoder.IsValid();
        }

        [Fact]
        public void EanAndUpcTakeTheTextWithOrWithoutItsCheckDigit()
        {
            // The check digit of 590123412345 is 7: its digits weighted 3,1,3,… from the right sum
            // to 83, and (10 - 83 mod 10) mod 10 is 7, so both forms give EAN-13's 95 modules and
            // the text ending in 8 below is refused.
            Assert.Equal(95, Length(new EAN13Encoder(), "590123412345"));
            Assert.Equal(95, Length(new EAN13Encoder(), "5901234123457"));
            Assert.Equal(67, Length(new EAN8Encoder(), "9638507"));
            Assert.Equal(95, Length(new UPCAEncoder(), "036000291452"));
            Assert.Equal(51, Length(new UPCEEncoder(), "01234565"));

            Assert.False(IsValid(new EAN13Encoder(), "5901234123458"));
            Assert.Equal(0, Length(new EAN13Encoder(), "5901234123458"));
            Assert.False(IsValid(new UPCEEncoder(), "01234566"));
        }

        [Fact]
        public void Code128WidthFollowsItsSymbolCharactersAndAForcedSetRefusesOtherText()
        {
            // Start, three data characters and the check character of 11 modules each, and a stop of 13.
            Assert.Equal(5 * 11 + 13, Length(new Code128Encoder(), "abc"));
            // Code set C packs two digits into one character.
            Assert.Equal(5 * 11 + 13, Length(new Code128Encoder() { CharSet = Code128CharSet.C }, "123456"));

            Assert.True(IsValid(new Code128Encoder() { CharSet = Code128CharSet.A }, "ABC"));
            // Set A has no lower-case letters and set C takes only digit pairs, so 12A4 and the
            // odd-length 12345 cannot be encoded.
            Assert.False(IsValid(new Code128Encoder() { CharSet = Code128CharSet.A }, "abc"));
            Assert.False(IsValid(new Code128Encoder() { CharSet = Code128CharSet.C }, "12A4"));
            Assert.Equal(0, Length(new Code128Encoder() { CharSet = Code128CharSet.C }, "12345"));
        }

        [Fact]
        public void ZXingEncoderUsesTheFormatOfItsCodeSystem()
        {
            // GS1-128 puts an FNC1 character after the start.
            Assert.Equal(Length(new Code128Encoder(), "0109501101020917") + 11,
                Length(new ZXingEncoder() { CodeSystem = BarCodeSystem.EANUCC128 }, "0109501101020917"));
            // ABC fits the smallest 10-by-10 DataMatrix; Code 39 gives 64, five characters of 12
            // modules (start, A, B, C, stop) plus four 1-module gaps.
            Assert.Equal(10, Length(new ZXingEncoder() { CodeSystem = BarCodeSystem.DataMatrix }, "ABC"));
            Assert.Equal(64, Length(new ZXingEncoder() { CodeSystem = BarCodeSystem.Code39 }, "ABC"));
            // X is not a Codabar character, and Code 93 has nothing to encode in an empty text.
            Assert.False(IsValid(new ZXingEncoder() { CodeSystem = BarCodeSystem.Codabar }, "12X4"));
            Assert.Equal(0, Length(new ZXingEncoder() { CodeSystem = BarCodeSystem.Code93 }, ""));
        }

        [Fact]
        public void Code25IsInterleavedAndTakesDigitPairs()
        {
            // Start 4, two pairs of 18 and stop 5.
            Assert.Equal(45, Length(new Code25Encoder(), "1234"));
            Assert.False(IsValid(new Code25Encoder(), "123"));
        }

        [Fact]
        public void Rss14MatchesTheModulePatternsOfTheSymbologyExamples()
        {
            // (01)20012345678909 is the example of the symbology rules; the other two reach other
            // character groups and finder patterns.
            var examples = new[]
            {
                new[] { "2001234567890", "010100011101000001001111111000010100110110111110110000010010100101100000000111000110110110001101" },
                new[] { "0000000000000", "010101001000000001000111111110010111111100101010101010110000000101111111110111011111111011010101" },
                new[] { "0095011015300", "010100100000001001000100000000010100111011110110110100110111100101111111000111011110111101101101" },
            };
            foreach (var example in examples)
            {
                // Each text is the 13 digits before the check digit; only row 0 of the matrix is
                // read, with dark written as 1.
                var matrix = new RSS14Encoder() { Text = example[0] }.Encode();
                var modules = new StringBuilder();
                for (int x = 0; x < matrix.Width; x++)
                {
                    modules.Append(matrix[x, 0] ? '1' : '0');
                }
                Assert.Equal(example[1], modules.ToString());
            }
        }

        [Theory]
        [InlineData("3339712387634")]
        [InlineData("8368794923458")]
        [InlineData("2492384130177")]
        public void Rss14SymbolsOfTheOtherGroupsDecodeWithZXingsReader(string text)
        {
            // Inside characters of the last two groups, an outside character of the last group and
            // a check value past 72.
            var matrix = new RSS14Encoder() { Text = text }.Encode();
            // Draws the row as a 10-pixel-high Gray8 image, one byte and one pixel per module, 0
            // for dark and 255 for light, with 10 light pixels on each side, so a 96-module row
            // gives 116 pixels.
            int quietZone = 10;
            int width = matrix.Width + 2 * quietZone;
            int height = 10;
            var pixels = new byte[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int module = x - quietZone;
                    bool dark = module >= 0 && module < matrix.Width && matrix[module, 0];
                    pixels[y * width + x] = (byte)(dark ? 0 : 255);
                }
            }
            var source = new RGBLuminanceSource(pixels, width, height, RGBLuminanceSource.BitmapFormat.Gray8);
            var result = new RSS14Reader().decode(new BinaryBitmap(new ZXing.Common.HybridBinarizer(source)));

            Assert.NotNull(result);
            // The decoded text need only begin with the 13 digits given, since the reader may add
            // the check digit after them.
            Assert.StartsWith(text, result.Text);
        }

        [Fact]
        public void Rss14ChecksTheCheckDigitAndTheLength()
        {
            // (01)20012345678909 ends in its check digit 9; a wrong check digit, only 12 digits or
            // a letter are all refused.
            Assert.Equal(96, Length(new RSS14Encoder(), "20012345678909"));
            Assert.False(IsValid(new RSS14Encoder(), "20012345678908"));
            Assert.Equal(0, Length(new RSS14Encoder(), "200123456789"));
            Assert.False(IsValid(new RSS14Encoder(), "200123456789A"));
        }
    }
}
