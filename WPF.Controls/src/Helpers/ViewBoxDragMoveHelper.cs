using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPF.Controls.Helpers
{
    /// <summary>
    /// 在Canvas上拖动元素
    /// 从StartDragMove开始，松开鼠标或失去捕获时结束
    /// </summary>
    public class ViewBoxDragMoveHelper
    {
        public ViewBoxDragMoveHelper(FrameworkElement element)
        {
            this.Element = element;
        }

        public FrameworkElement Element { get; private set; }

        private Point _dragStartPoint;
        private double _startLeft;
        private double _startTop;

        /// <summary>
        /// 开始拖动
        /// </summary>
        public void StartDragMove()
        {
            // Read in the parent's coordinates, the same ones MouseMove uses, so the difference is
            // the cursor travel.
            _dragStartPoint = Mouse.GetPosition(Element.Parent as IInputElement);
            _startLeft = Canvas.GetLeft(Element);
            // An unset Canvas.Left or Top reads NaN; starting from 0 keeps the sums finite.
            if (double.IsNaN(_startLeft)) _startLeft = 0;
            _startTop = Canvas.GetTop(Element);
            if (double.IsNaN(_startTop)) _startTop = 0;

            // Removing before adding keeps one handler each when StartDragMove is called again
            // mid-drag.
            Element.MouseMove -= Element_MouseMove;
            Element.MouseMove += Element_MouseMove;
            Element.MouseLeftButtonUp -= Element_MouseLeftButtonUp;
            Element.MouseLeftButtonUp += Element_MouseLeftButtonUp;
            Element.LostMouseCapture -= Element_LostMouseCapture;
            Element.LostMouseCapture += Element_LostMouseCapture;
            Element.CaptureMouse();
        }

        private void Element_MouseMove(object sender, MouseEventArgs e)
        {
            var parent = Element.Parent as FrameworkElement;
            var v = e.GetPosition(parent) - _dragStartPoint;
            var target = Element as IDragMoveTarget;

            if (target == null)
            {
                // Elements that aren't IDragMoveTarget move on both axes with no bound.
                Element.SetCurrentValue(Canvas.LeftProperty, _startLeft + v.X);
                Element.SetCurrentValue(Canvas.TopProperty, _startTop + v.Y);
                return;
            }

            // 只沿目标方向移动，并限制在父元素内
            if (target.Orientation == Orientation.Horizontal)
            {
                // Example: parent 800, element 200, start 500, moved 200: min(700, 600) = 600. Max
                // runs last, so an element wider than the parent stays at 0.
                var x = Math.Min(_startLeft + v.X, parent.ActualWidth - Element.ActualWidth);
                Element.SetCurrentValue(Canvas.LeftProperty, Math.Max(0, x));
            }
            else
            {
                var y = Math.Min(_startTop + v.Y, parent.ActualHeight - Element.ActualHeight);
                Element.SetCurrentValue(Canvas.TopProperty, Math.Max(0, y));
            }
            target.OnDragMove();
        }

        private void Element_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing capture raises LostMouseCapture, which unhooks the handlers.
            Element.ReleaseMouseCapture();
        }

        private void Element_LostMouseCapture(object sender, MouseEventArgs e)
        {
            Element.MouseMove -= Element_MouseMove;
            Element.MouseLeftButtonUp -= Element_MouseLeftButtonUp;
            Element.LostMouseCapture -= Element_LostMouseCapture;
        }
    }
}
