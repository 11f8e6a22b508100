namespace Norlenex.BarCodes
{
    /// <summary>
    /// 条码文字位置
    /// </summary>
    public enum TextPosition
    {
        None,
        Bottom,
        Top,
    }
}
