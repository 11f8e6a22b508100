namespace Norlenex.BarCodes.Encoders
{
    /// <summary>
    /// Code 128字符集
    /// </summary>
    public enum Code128CharSet
    {
        A,
        B,
        C,
    }
}
