namespace Norlenex.BarCodes.Encoders
{
    /// <summary>
    /// UPC-E，可带或不带校验位
    /// </summary>
    public class UPCEEncoder : ZXingEncoder
    {
        public UPCEEncoder()
        {
            this.CodeSystem = BarCodeSystem.UPCE;
        }
    }
}
