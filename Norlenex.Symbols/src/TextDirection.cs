namespace TubeMarking.Models
{
    /// <summary>
    /// 文字方向
    /// </summary>
    public enum TextDirection
    {
        /// <summary>
        /// 水平
        /// </summary>
        Horizontal = 0,

        /// <summary>
        /// 垂直
        /// </summary>
        Vertical = 1,

        /// <summary>
        /// 从左到右，与水平相同
        /// </summary>
        LeftToRight = Horizontal,
    }
}
