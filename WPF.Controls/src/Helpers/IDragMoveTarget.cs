using System.Windows.Controls;

namespace WPF.Controls.Helpers
{
    /// <summary>
    /// 可拖动的元素
    /// 只沿Orientation方向拖动，每次移动后调用OnDragMove
    /// </summary>
    public interface IDragMoveTarget
    {
        /// <summary>
        /// Horizontal moves Canvas.Left only; any other value moves Canvas.Top only.
        /// </summary>
        Orientation Orientation { get; }

        void OnDragMove();
    }
}
