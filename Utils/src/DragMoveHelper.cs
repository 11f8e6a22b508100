/*
 * Lets the user drag an element around its Canvas with the left mouse button. A helper instance
 * bound to one element records the pointer position and Canvas.Left/Top on press, then captures
 * the mouse. On each move it sets Left/Top to the start position plus the pointer offset, measured
 * in the parent's coordinates, until release ends the drag. The CanDragMove attached value, true
 * by default, is checked on both press and move.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Utils
{
    /// <summary>
    /// 拖动位移扩展
    /// </summary>
    public class DragMoveHelper : DependencyObject
    {
        public static DependencyProperty CanDragMoveProperty =
              DependencyProperty.RegisterAttached("CanDragMove",                                                      
                                                typeof(bool),
                                              typeof(FrameworkElement),
                                              new PropertyMetadata(true));

        public DragMoveHelper(FrameworkElement element)
        {
            this.Element = element;
            element.MouseLeftButtonDown += Element_MouseLeftButtonDown;
        }


        public static void SetCanDragMove(FrameworkElement element, bool value)
        {
            // SetCurrentValue changes the effective value without replacing a binding set on the
            // property.
            element.SetCurrentValue(DragMoveHelper.CanDragMoveProperty, value);
        }

        public static bool GetCanDragMove(FrameworkElement element)
        {
            return (bool)element.GetValue(DragMoveHelper.CanDragMoveProperty);
        }

        public FrameworkElement Element { get; private set; }

        private Point _dragStartPoint;
        private double _startLeft;
        private double _startTop;

        void Element_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!GetCanDragMove(Element)) return;

            _dragStartPoint = e.GetPosition(Element.Parent as UIElement);
            _startLeft = Canvas.GetLeft(Element);
            // An unset Canvas.Left or Top reads as NaN, so it is treated as 0 to keep the first
            // move from producing NaN.
            if (double.IsNaN(_startLeft)) _startLeft = 0;
            _startTop = Canvas.GetTop(Element);
            if (double.IsNaN(_startTop)) _startTop = 0;

            // Capture keeps move and up events arriving while the pointer is outside the element.
            // Removing before adding keeps one subscription per handler however many presses
            // occur.
            e.MouseDevice.Capture(Element);
            Element.MouseMove -= new MouseEventHandler(Element_MouseMove);
            Element.MouseMove += new MouseEventHandler(Element_MouseMove);

            Element.MouseUp -= new MouseButtonEventHandler(Element_MouseUp);
            Element.MouseUp += new MouseButtonEventHandler(Element_MouseUp);

        }

        void Element_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Element.ReleaseMouseCapture();
            // Only MouseMove is detached, so MouseUp stays subscribed between drags.
            Element.MouseMove -= new MouseEventHandler(Element_MouseMove);
        }

        void Element_MouseMove(object sender, MouseEventArgs e)
        {
            // Checked again so that clearing CanDragMove in the middle of a drag stops further
            // moves.
            if (!GetCanDragMove(Element)) return;

            var p = e.GetPosition(Element.Parent as UIElement);
            var v = p - _dragStartPoint;

            var x = _startLeft + v.X;
            var y = _startTop + v.Y;

            Element.SetCurrentValue(Canvas.LeftProperty, x);
            Element.SetCurrentValue(Canvas.TopProperty, y);
        }
    }
}
