/*
 * Adds a number to the last decimal number embedded in a string and puts the sum back in its
 * place, leaving the surrounding text as it was. Add scans from the right for the digit run, then
 * scales the found value and the delta to whole numbers held in BigInteger, so the sum has no
 * binary rounding. It then puts the decimal point back, pads the integer part to its original
 * width with zeros, and trims the fraction to the longer of the two inputs' decimal places.
 */
using System.Numerics;
using System;
using System.Globalization;

namespace Utils
{
    /// <summary>
    /// 大数计算工具
    /// </summary>
    public class BigValueUtil
    {
        /// <summary>
        /// Formats the delta with no grouping, no exponent and no trailing zeros, in the invariant
        /// culture, so its text splits at '.' into digits and a decimal-place count.
        /// </summary>
        private const string DeltaFormat = "0.############################";

        /// <summary>
        /// 字符串的数值相加
        /// <br/>--当传入的text参数中存在数值，执行相加操作
        /// <br/>--如果执行成功将返回相加的后的结果字符串，否则返回原始字符
        /// </summary>
        /// <param name="text">待处理的字符串</param>
        /// <param name="delta">需要相加的值</param>
        /// <returns></returns>
        public string Add(string text, double delta)
        {
            //1.首先找到待处理字符串里的数值
            if (String.IsNullOrWhiteSpace(text)) return string.Empty;
            int? pos = null;
            int? end = null;
            int pointCount = 0;
            int? numberPos = null;

            //2.从右向左遍历，找到最后1个数值
            for (int i = text.Length - 1; i >= 0; i--)
            {
                char ch = text[i];
                // pos marks the rightmost digit and end moves left over each further digit, so the
                // number is text[end..pos].
                if (pos == null)
                {
                    if (ch >= '0' && ch <= '9')
                    {
                        pos = i;
                        end = i;
                    }
                    continue;
                }

                if (ch >= '0' && ch <= '9')
                {
                    end = i;
                    continue;
                }

                // One '.' is allowed inside the run and a second one ends the scan, so in "1.2.3"
                // only "2.3" is taken. A '.' with no digit to its left is never covered by end, so
                // in "a.5" the number is just "5".
                if (ch == '.')
                {
                    pointCount++;
                    if (pointCount > 1)
                    {
                        break;
                    }
                    numberPos = i;
                    continue;
                }

                break;
            }

            //3.如果能找到数值 
            if (end != null && pos != null)
            {
                if (numberPos != null)
                {
                    // Keeps at most 20 digits after the point; any further digits stay unchanged
                    // in the right-hand text.
                    if (pos.Value - numberPos.Value > 20)
                    {
                        pos = numberPos.Value + 20;
                    }
                }

                //3.1提取数值
                string number = text.Substring(end.Value, pos.Value - end.Value + 1);

                //3.1.1获取原始值中小数点后面的小数位数
                double c1 = 1f;
                var p1 = 0; //原始数值小数点位数
                var p3 = number.Length; //原始数值整数部分位数
                var pos1 = number.IndexOf(".");
                if (pos1 >= 0)
                {
                    p1 = number.Length - pos1 - 1;
                    c1 = Math.Pow(10, p1);
                    p3 = pos1;
                }
                string number2 = number.Replace(".", "");

                //3.1.2获取叠加值中小数点后面的小数位数
                double c2 = 1f;
                var deltaString = delta.ToString(DeltaFormat, CultureInfo.InvariantCulture);
                var p2 = 0;//动态叠加值小数点位数
                var pos2 = deltaString.IndexOf(".");
                if (pos2 >= 0)
                {
                    p2 = deltaString.Length - pos2 - 1;
                    c2 = Math.Pow(10, p2);
                }

                BigInteger v1;
                bool converted = BigInteger.TryParse(number2, out v1);

                // Both values are brought to the common scale 10^(p1+p2): "12.5" (p1 1) plus 1.25
                // (p2 2) gives 125*100 + 125*10 = 13750, which the steps below turn into "13.75".
                if (converted)
                {
                    //3.2原始字符串数值乘以C2小数位数，保留整数部分
                    v1 = v1 * (new BigInteger(c2));

                    //3.3动态增长数据转换成整数类型
                    string dynValue = deltaString.Replace(".", "");
                    BigInteger v2 = BigInteger.Parse(dynValue) * (new BigInteger(c1));

                    //3.4与待操作的字符串进行相加运算
                    v1 = v1 + v2;

                    //3.5组合待返回的字符串
                    var retString = v1.ToString();

                    //3.5.1处理小数点
                    var cc = p1 + p2;
                    if (cc > 0)
                    {
                        int signLength = v1.Sign < 0 ? 1 : 0;
                        // Pads after any minus sign until a digit stands before the point: for
                        // "0.05" plus 0.01 the sum 600 with cc 4 becomes "00600", then "0.0600".
                        while (retString.Length - signLength <= cc)
                        {
                            retString = retString.Insert(signLength, "0");
                        }
                        retString = retString.Insert(retString.Length - cc, ".");
                    }

                    //3.5.2整数部分的位数不足，左边补0
                    var p4 = retString.Length;
                    var pos3 = retString.IndexOf(".");
                    if (pos3 > 0)
                    {
                        p4 = pos3;
                    }
                    // p3 is the original integer width, so "007" plus 1 yields "008", not "8".
                    if (p4 < p3)
                    {
                        for (int i = 0; i < p3 - p4; i++)
                        {
                            retString = "0" + retString;
                        }
                    }

                    //3.5.4小数部分的位数超过，舍弃
                    {
                        // Cuts the cc = p1 + p2 fraction digits down to max(p1, p2), so "0.0600"
                        // becomes "0.06". The digits cut are always zeros, because each scaled
                        // input ends in zeros beyond its own places.
                        int pointCount2 = p1 > p2 ? p1 : p2;
                        if (pointCount2 > 0)
                        {
                            var v = retString.Length - retString.IndexOf(".") - 1;
                            int pos4 = v - pointCount2;
                            pos4 = retString.Length - pos4;
                            retString = retString.Substring(0, pos4);
                        }
                    }

                    //3.6返回组装好的字符串
                    string left = "";
                    string right = "";
                    if (end.Value > 0)
                    {
                        left = text.Substring(0, end.Value);
                    }
                    if (pos.Value < text.Length - 1)
                    {
                        right = text.Substring(pos.Value + 1, text.Length - pos.Value - 1);
                    }
                    return left + retString + right;
                }
            }
            // Reached when no digit is found or the digits fail to parse; a null or blank text has
            // already returned an empty string.
            return text;
        }
    }
}
