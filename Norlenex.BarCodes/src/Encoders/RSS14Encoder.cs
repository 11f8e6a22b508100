using System;
using System.Collections.Generic;
using System.Linq;
using ZXing.Common;

namespace Norlenex.BarCodes.Encoders
{
    /// <summary>
    /// GS1 DataBar Omnidirectional（RSS-14），按ISO/IEC 24724编码
    /// 文本为13位数字，或带校验位的14位数字；符号宽96模块
    /// </summary>
    public class RSS14Encoder : EncoderBase
    {
        /// <summary>
        /// 9个寻像图形，各5个元素
        /// </summary>
        private static readonly int[][] _finderPatterns =
        {
            new[] { 3, 8, 2, 1, 1 },
            new[] { 3, 5, 5, 1, 1 },
            new[] { 3, 3, 7, 1, 1 },
            new[] { 3, 1, 9, 1, 1 },
            new[] { 2, 7, 4, 1, 1 },
            new[] { 2, 5, 6, 1, 1 },
            new[] { 2, 3, 8, 1, 1 },
            new[] { 1, 5, 7, 1, 1 },
            new[] { 1, 3, 9, 1, 1 },
        };

        /// <summary>
        /// 外侧数据字符（16模块）各组：起始值、奇数元素模块数、奇数元素最大宽度、偶数元素组合数
        /// </summary>
        private static readonly int[] _outsideGroupStart = { 0, 161, 961, 2015, 2715 };
        private static readonly int[] _outsideOddModules = { 12, 10, 8, 6, 4 };
        private static readonly int[] _outsideOddWidest = { 8, 6, 4, 3, 1 };
        private static readonly int[] _outsideEvenTotal = { 1, 10, 34, 70, 126 };

        /// <summary>
        /// 内侧数据字符（15模块）各组：起始值、奇数元素模块数、奇数元素最大宽度、奇数元素组合数
        /// </summary>
        private static readonly int[] _insideGroupStart = { 0, 336, 1036, 1516 };
        private static readonly int[] _insideOddModules = { 5, 7, 9, 11 };
        private static readonly int[] _insideOddWidest = { 2, 4, 6, 8 };
        private static readonly int[] _insideOddTotal = { 4, 20, 48, 81 };

        public override BitMatrix Encode()
        {
            long value = long.Parse(GetDigits(this.Text));
            // 4537077 = 2841 × 1597, so each half splits into an outside value from 0 to 2840 and
            // an inside value from 0 to 1596. A value of 4537078 gives left 1 and right 1.
            long left = value / 4537077;
            long right = value % 4537077;

            // 数据字符1、2在左，3、4在右
            int[][] characters =
            {
                GetCharacterWidths((int)(left / 1597), true),
                GetCharacterWidths((int)(left % 1597), false),
                GetCharacterWidths((int)(right / 1597), true),
                GetCharacterWidths((int)(right % 1597), false),
            };

            // 校验值：各元素宽度乘以3的幂（模79）之和，再跳过8和72两个值，分成左右两个寻像图形
            int checksum = 0;
            // Weights run 1, 3, 9, 27, 2, ... over all 32 elements, taken in character order 1 to
            // 4 before any reversal.
            int weight = 1;
            foreach (int[] character in characters)
            {
                foreach (int width in character)
                {
                    checksum += width * weight;
                    weight = weight * 3 % 79;
                }
            }
            checksum %= 79;
            // Raw values 0 to 78 become 0 to 80, with 8 and 72 never used. The test for 8 must
            // come first, so raw 71 becomes 73.
            if (checksum >= 8)
                checksum++;
            if (checksum >= 72)
                checksum++;

            // The order is guard, character 1, left finder, character 2 reversed, character 4,
            // right finder reversed, character 3 reversed, guard: 2 + 16 + 15 + 15 + 15 + 15 + 16
            // + 2 = 96 modules.
            var widths = new List<int>() { 1, 1 };
            widths.AddRange(characters[0]);
            // The left finder is checksum / 9 and the right is checksum % 9, so 73 gives patterns
            // 8 and 1.
            widths.AddRange(_finderPatterns[checksum / 9]);
            widths.AddRange(characters[1].Reverse());
            widths.AddRange(characters[3]);
            widths.AddRange(_finderPatterns[checksum % 9].Reverse());
            widths.AddRange(characters[2].Reverse());
            widths.AddRange(new[] { 1, 1 });

            // 从空开始，条空交替
            var matrix = new BitMatrix(widths.Sum(), 1);
            int x = 0;
            for (int i = 0; i < widths.Count; i++)
            {
                if (i % 2 == 1)
                {
                    matrix.setRegion(x, 0, widths[i], 1);
                }
                x += widths[i];
            }
            return matrix;
        }

        /// <summary>
        /// 13位数字；14位时最后一位须为校验位
        /// </summary>
        private static string GetDigits(string text)
        {
            if (text == null || (text.Length != 13 && text.Length != 14) || !text.All(c => c >= '0' && c <= '9'))
                throw new ArgumentException("RSS-14 takes 13 digits, or 14 with the check digit.");

            // A 14th digit is only checked and then dropped. The encoded value always comes from
            // the first 13 digits.
            string digits = text.Substring(0, 13);
            if (text.Length == 14 && text[13] != GetCheckDigit(digits))
                throw new ArgumentException("RSS-14 check digit does not match.");
            return digits;
        }

        /// <summary>
        /// GTIN校验位：从右起奇数位乘3，偶数位乘1
        /// </summary>
        private static char GetCheckDigit(string digits)
        {
            int sum = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                int digit = digits[digits.Length - 1 - i] - '0';
                sum += i % 2 == 0 ? digit * 3 : digit;
            }
            // The outer % 10 turns a sum ending in 0 into check digit 0. "0000000000001" sums to 3
            // and gives 7.
            return (char)('0' + (10 - sum % 10) % 10);
        }

        /// <summary>
        /// 数据字符的8个元素宽度，奇数元素与偶数元素交替
        /// </summary>
        private static int[] GetCharacterWidths(int value, bool outside)
        {
            int[] odd;
            int[] even;
            if (outside)
            {
                // The group is the last start not above value: outside value 200 is group 1, with
                // rest 39.
                int group = _outsideGroupStart.Count(start => value >= start) - 1;
                int rest = value - _outsideGroupStart[group];
                int oddModules = _outsideOddModules[group];
                int oddWidest = _outsideOddWidest[group];
                // Outside characters take the odd index from rest / count and the even index from
                // rest % count. Inside characters swap both this and which side must hold a narrow
                // element. Rest 39 with 10 even combinations gives odd index 3 and even index 9.
                odd = GetWidths(rest / _outsideEvenTotal[group], oddModules, oddWidest, false);
                even = GetWidths(rest % _outsideEvenTotal[group], 16 - oddModules, 9 - oddWidest, true);
            }
            else
            {
                int group = _insideGroupStart.Count(start => value >= start) - 1;
                int rest = value - _insideGroupStart[group];
                int oddModules = _insideOddModules[group];
                int oddWidest = _insideOddWidest[group];
                odd = GetWidths(rest % _insideOddTotal[group], oddModules, oddWidest, true);
                even = GetWidths(rest / _insideOddTotal[group], 15 - oddModules, 9 - oddWidest, false);
            }

            var widths = new int[8];
            for (int i = 0; i < 4; i++)
            {
                widths[i * 2] = odd[i];
                widths[i * 2 + 1] = even[i];
            }
            return widths;
        }

        /// <summary>
        /// 第value种组合的4个元素宽度：共modules模块，每个元素不超过maxWidth，
        /// narrowRequired时至少有一个元素宽1模块。组合按元素宽度从小到大依次编号
        /// </summary>
        private static int[] GetWidths(int value, int modules, int maxWidth, bool narrowRequired)
        {
            const int elements = 4;
            var widths = new int[elements];
            bool hasNarrow = false;
            for (int element = 0; element < elements - 1; element++)
            {
                int rest = elements - element - 1;
                int width = 1;
                while (true)
                {
                    // 当前元素取width时，其余元素的组合数
                    int count = Combinations(modules - width - 1, rest - 1);
                    // This drops arrangements with no narrow element, counted as the remaining
                    // elements all at least 2 wide by taking one module off each.
                    if (narrowRequired && !hasNarrow && width > 1 && modules - width - rest >= rest)
                    {
                        count -= Combinations(modules - width - rest - 1, rest - 1);
                    }
                    if (rest > 1)
                    {
                        int tooWide = 0;
                        // This removes arrangements where a remaining element is wider than
                        // maxWidth, once for each position it could take.
                        for (int widest = modules - width - (rest - 1); widest > maxWidth; widest--)
                        {
                            tooWide += Combinations(modules - width - widest - 1, rest - 2);
                        }
                        count -= tooWide * rest;
                    }
                    else if (modules - width > maxWidth)
                    {
                        // With one element left, its width is fixed at modules - width. There is
                        // one arrangement, and it is dropped if too wide.
                        count--;
                    }

                    if (value < count)
                        break;
                    value -= count;
                    width++;
                }
                // Once an earlier element is 1 module wide, the narrow rule is met and stops
                // reducing the counts.
                hasNarrow |= width == 1;
                modules -= width;
                widths[element] = width;
            }
            // The last element takes whatever modules remain.
            widths[elements - 1] = modules;
            return widths;
        }

        private static int Combinations(int n, int r)
        {
            if (r < 0 || r > n)
                return 0;
            long result = 1;
            for (int i = 1; i <= r; i++)
            {
                // Multiplying before dividing keeps every step a whole number, since after step i
                // the result is C(n - r + i, i).
                result = result * (n - r + i) / i;
            }
            return (int)result;
        }
    }
}
