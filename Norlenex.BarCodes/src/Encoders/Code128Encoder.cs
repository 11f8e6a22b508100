using System.Collections.Generic;
using ZXing;

namespace Norlenex.BarCodes.Encoders
{
    /// <summary>
    /// Code 128
    /// </summary>
    public class Code128Encoder : ZXingEncoder
    {
        public Code128Encoder()
        {
            this.CodeSystem = BarCodeSystem.Code128;
        }

        /// <summary>
        /// 强制使用的字符集，为空时自动选择
        /// </summary>
        public Code128CharSet? CharSet { get; set; }

        protected override IDictionary<EncodeHintType, object> GetHints()
        {
            var hints = base.GetHints();
            if (this.CharSet.HasValue)
            {
                // The enum name A, B or C is the string passed to ZXing. With no value set, the
                // hint is left out and ZXing picks the code sets.
                hints[EncodeHintType.FORCE_CODE_SET] = this.CharSet.Value.ToString();
            }
            return hints;
        }
    }
}
