/*
 * Bar code symbol: a Symbol whose type the constructor fixes to BarCode, adding a code system and
 * a text position.
 */
using Norlenex.BarCodes;

namespace Norlenex.Symbols
{
    public class BarCode : Symbol
    {
        public BarCode()
        {
            SymbolType = SymbolType.BarCode;
        }

        /// <summary>
        /// 条码制式
        /// </summary>
        public BarCodeSystem CodeSystem { get; set; }

        /// <summary>
        /// 文字位置
        /// </summary>
        public TextPosition TextPosition { get; set; }

        public override string GetText(int? pageIndex = default(int?))
        {
            // Tag fields are joined by hyphens: type, code system and text position as integers,
            // then Data.
            return string.Format("{0}{1}-{2}-{3}-{4}]", SymbolStartSting, (int)SymbolType, (int)CodeSystem, (int)TextPosition, Data);
        }
    }
}
