namespace Norlenex.BarCodes.Encoders
{
    /// <summary>
    /// EAN-13，可带或不带校验位
    /// </summary>
    public class EAN13Encoder : ZXingEncoder
    {
        public EAN13Encoder()
        {
            // Digit count and check digit are left to ZXing's EAN-13 writer.
            this.CodeSystem = BarCodeSystem.EAN13;
        }
    }
}
