namespace Norlenex.BarCodes
{
    /// <summary>
    /// 条码制式
    /// 标记文本中保存的是序号，不能调整顺序
    /// </summary>
    public enum BarCodeSystem
    {
        /// <summary>
        /// Code128A, Code128B and Code128C all encode as plain Code 128 through ZXingEncoder.
        /// </summary>
        Code128,
        Code128A,
        Code128B,
        Code128C,
        Code25,
        Code39,
        Code93,
        Codabar,
        DataMatrix,
        AztecCode,
        EAN8,
        EAN13,
        EANUCC128,
        UPCA,
        UPCE,
        RSS14,
    }
}
