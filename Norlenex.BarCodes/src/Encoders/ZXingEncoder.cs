using System;
using System.Collections.Generic;
using ZXing;
using ZXing.Common;

namespace Norlenex.BarCodes.Encoders
{
    /// <summary>
    /// 由ZXing编码的条码
    /// </summary>
    public class ZXingEncoder : EncoderBase
    {
        /// <summary>
        /// 条码制式，决定ZXing的格式
        /// </summary>
        public BarCodeSystem CodeSystem { get; set; }

        public override BitMatrix Encode()
        {
            // Zero width and height set no minimum size, so the matrix keeps the symbol's own
            // module count.
            return new MultiFormatWriter().encode(this.Text, GetFormat(this.CodeSystem), 0, 0, this.GetHints());
        }

        /// <summary>
        /// 编码参数：无空白区，EANUCC128按GS1-128编码
        /// </summary>
        protected virtual IDictionary<EncodeHintType, object> GetHints()
        {
            var hints = new Dictionary<EncodeHintType, object>();
            // MARGIN 0 keeps the quiet zone out of the matrix, as the base class Encode contract
            // requires.
            hints[EncodeHintType.MARGIN] = 0;
            if (this.CodeSystem == BarCodeSystem.EANUCC128)
            {
                // GS1_FORMAT makes ZXing start the Code 128 symbol with FNC1, giving GS1-128.
                hints[EncodeHintType.GS1_FORMAT] = true;
            }
            return hints;
        }

        private static BarcodeFormat GetFormat(BarCodeSystem codeSystem)
        {
            switch (codeSystem)
            {
                // The code set is forced only through Code128Encoder.CharSet, never through
                // CodeSystem.
                case BarCodeSystem.Code128:
                case BarCodeSystem.Code128A:
                case BarCodeSystem.Code128B:
                case BarCodeSystem.Code128C:
                case BarCodeSystem.EANUCC128:
                    return BarcodeFormat.CODE_128;
                case BarCodeSystem.Code25:
                    return BarcodeFormat.ITF;
                case BarCodeSystem.Code39:
                    return BarcodeFormat.CODE_39;
                case BarCodeSystem.Code93:
                    return BarcodeFormat.CODE_93;
                case BarCodeSystem.Codabar:
                    return BarcodeFormat.CODABAR;
                case BarCodeSystem.DataMatrix:
                    return BarcodeFormat.DATA_MATRIX;
                case BarCodeSystem.AztecCode:
                    return BarcodeFormat.AZTEC;
                case BarCodeSystem.EAN8:
                    return BarcodeFormat.EAN_8;
                case BarCodeSystem.EAN13:
                    return BarcodeFormat.EAN_13;
                case BarCodeSystem.UPCA:
                    return BarcodeFormat.UPC_A;
                case BarCodeSystem.UPCE:
                    return BarcodeFormat.UPC_E;
            }
            // RSS14 has no ZXing mapping and throws here. RSS14Encoder encodes it separately.
            throw new NotSupportedException(codeSystem.ToString());
        }
    }
}
