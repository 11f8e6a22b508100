namespace Norlenex.BarCodes.Encoders
{
    /// <summary>
    /// EAN-8，可带或不带校验位
    /// </summary>
    public class EAN8Encoder : ZXingEncoder
    {
        public EAN8Encoder()
        {
            // Digit count and check digit are left to ZXing's EAN-8 writer.
            this.CodeSystem = BarCodeSystem.EAN8;
        }
    }
}
