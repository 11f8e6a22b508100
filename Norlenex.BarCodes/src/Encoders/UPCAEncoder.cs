namespace Norlenex.BarCodes.Encoders
{
    /// <summary>
    /// UPC-A，可带或不带校验位
    /// </summary>
    public class UPCAEncoder : ZXingEncoder
    {
        public UPCAEncoder()
        {
            this.CodeSystem = BarCodeSystem.UPCA;
        }
    }
}
