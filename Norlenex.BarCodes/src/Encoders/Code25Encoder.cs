namespace Norlenex.BarCodes.Encoders
{
    /// <summary>
    /// 交叉25码（ITF）
    /// </summary>
    public class Code25Encoder : ZXingEncoder
    {
        public Code25Encoder()
        {
            // This maps to ZXing's ITF format, so Code25 is interleaved 2 of 5.
            this.CodeSystem = BarCodeSystem.Code25;
        }
    }
}
