/*
 * Draws a horizontal ruler along the top and a vertical ruler along the left of a Border, and lays
 * the child content out inside the padding those rulers take up. After each layout pass of Target,
 * its position relative to the ruler, less the padding, becomes Origin, so tick zero lines up with
 * the target's top-left corner. Scale times BaseScale gives pixels per unit. OnRender picks a tick
 * step from that value and draws the ticks, the labels and the SelectedRect cursor marks. Most
 * property changes only call InvalidateVisual; a RulerHeight change also recomputes the padding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPF.Controls
{
    public class Ruler : Border
    {
        /// <summary>
        /// The two visibility flags only trigger a redraw. The padding that makes room for each
        /// ruler is computed in the constructor and in OnRulerSizeChanged, so toggling a flag alone
        /// leaves the padding unchanged.
        /// </summary>
        public static readonly DependencyProperty IsHorizontalRulerVisibleProperty = DependencyProperty.Register("IsHorizontalRulerVisible", typeof(bool), typeof(Ruler), new UIPropertyMetadata(true, OnVisualValueChanged));
        public static readonly DependencyProperty IsVerticalRulerVisibleProperty = DependencyProperty.Register("IsVerticalRulerVisible",typeof(bool),typeof(Ruler),new UIPropertyMetadata(true,OnVisualValueChanged));
        /// <summary>
        /// RulerHeight is both the thickness of each ruler strip and the padding it reserves; it
        /// defaults to 36.
        /// </summary>
        public static readonly DependencyProperty RulerHeightProperty = DependencyProperty.Register("RulerHeight", typeof(double), typeof(Ruler), new UIPropertyMetadata(36.0, OnRulerSizeChanged));
        /// <summary>
        /// Scale and BaseScale are multiplied in OnRender and in the cursor methods; their product
        /// is the number of pixels per ruler unit.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(Ruler), new UIPropertyMetadata(1.0, OnVisualValueChanged));
        public static readonly DependencyProperty BaseScaleProperty = DependencyProperty.Register("BaseScale", typeof(double), typeof(Ruler), new UIPropertyMetadata(1.0, OnVisualValueChanged));
        /// <summary>
        /// Origin is the content's zero point in pixels, measured from the inner edge of the ruler
        /// strips; Target_LayoutUpdated keeps it in step with Target.
        /// </summary>
        public static readonly DependencyProperty OriginProperty = DependencyProperty.Register("Origin", typeof(Point), typeof(Ruler), new UIPropertyMetadata(new Point(), OnVisualValueChanged));
        public static readonly DependencyProperty NegativeForegroundProperty = DependencyProperty.Register("NegativeForeground", typeof(Brush), typeof(Ruler), new UIPropertyMetadata(Brushes.Red, OnVisualValueChanged));
        /// <summary>
        /// SelectedRect is in unscaled content units; when it is null, no cursor marks are drawn.
        /// </summary>
        public static readonly DependencyProperty SelectedRectProperty = DependencyProperty.Register("SelectedRect", typeof(Rect?), typeof(Ruler), new PropertyMetadata(null, OnVisualValueChanged));
        public static readonly DependencyProperty CursorBrushProperty = DependencyProperty.Register("CursorBrush", typeof(Brush), typeof(Ruler), new PropertyMetadata(Brushes.Green, OnVisualValueChanged));
        public static readonly DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(FrameworkElement), typeof(Ruler), new PropertyMetadata(null, OnTargetChanged));


        public FrameworkElement Target
        {
            get { return (FrameworkElement)GetValue(TargetProperty); }
            set { SetCurrentValue(TargetProperty, value); }
        }
        /// <summary>
        /// Border is not a Control, so these wrappers read and write Control's font and foreground
        /// properties, which the static constructor registers on Ruler with a redraw callback.
        /// </summary>
        public Brush Foreground
        {
            get { return (Brush)GetValue(Control.ForegroundProperty); }
            set { SetCurrentValue(Control.ForegroundProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(Control.FontSizeProperty); }
            set { SetCurrentValue(Control.FontSizeProperty, value); }
        }

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(Control.FontFamilyProperty); }
            set { SetCurrentValue(Control.FontFamilyProperty, value); }
        }

        public FontStretch FontStretch
        {
            get { return (FontStretch)GetValue(Control.FontStretchProperty); }
            set { SetCurrentValue(Control.FontStretchProperty, value); }
        }

        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(Control.FontStyleProperty); }
            set { SetCurrentValue(Control.FontStyleProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(Control.FontWeightProperty); }
            set { SetCurrentValue(Control.FontWeightProperty, value); }
        }
        public Brush CursorBrush
        {
            get { return (Brush)GetValue(CursorBrushProperty); }
            set { SetCurrentValue(CursorBrushProperty, value); }
        }
        public Rect? SelectedRect
        {
            get { return (Rect?)GetValue(SelectedRectProperty); }
            set { SetCurrentValue(SelectedRectProperty, value); }
        }
        /// <summary>
        /// The properties from here down use SetValue, which replaces a local value or a one-way
        /// binding; the ones above use SetCurrentValue, which leaves a binding in place. Origin is
        /// written this way by Target_LayoutUpdated.
        /// </summary>
        public bool IsHorizontalRulerVisible
        {
            get { return (bool)GetValue(IsHorizontalRulerVisibleProperty); }
            set { SetValue(IsHorizontalRulerVisibleProperty, value); }
        }
        public bool IsVerticalRulerVisible
        {
            get { return (bool)GetValue(IsVerticalRulerVisibleProperty); }
            set { SetValue(IsVerticalRulerVisibleProperty, value); }
        }
        public double RulerHeight
        {
            get { return (double)GetValue(RulerHeightProperty); }
            set { SetValue(RulerHeightProperty, value); }
        }
        public Point Origin
        {
            get { return (Point)GetValue(OriginProperty); }
            set { SetValue(OriginProperty, value); }
        }
        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }
        public double BaseScale
        {
            get { return (double)GetValue(BaseScaleProperty); }
            set { SetValue(BaseScaleProperty, value); }
        }
        public Brush NegativeForeground
        {
            get { return (Brush)GetValue(NegativeForegroundProperty); }
            set { SetValue(NegativeForegroundProperty, value); }
        }

        /// <summary>
        /// Focus is turned off, clipping is on so ticks past the edge are cut, and pixel snapping
        /// keeps the 1 px lines crisp. The font and Foreground metadata are overridden so that
        /// changing them redraws the ruler; FontSize defaults to 10.5.
        /// </summary>
        static Ruler()
        {
            FocusableProperty.OverrideMetadata(typeof(Ruler), new FrameworkPropertyMetadata(false));
            ClipToBoundsProperty.OverrideMetadata(typeof(Ruler), new FrameworkPropertyMetadata(true));
            SnapsToDevicePixelsProperty.OverrideMetadata(typeof(Ruler), new FrameworkPropertyMetadata(true));
            Control.FontFamilyProperty.OverrideMetadata(typeof(Ruler), new FrameworkPropertyMetadata(OnVisualValueChanged));
            Control.FontSizeProperty.OverrideMetadata(typeof(Ruler), new FrameworkPropertyMetadata(10.5, OnVisualValueChanged));
            Control.FontStretchProperty.OverrideMetadata(typeof(Ruler), new FrameworkPropertyMetadata(OnVisualValueChanged));
            Control.FontStyleProperty.OverrideMetadata(typeof(Ruler), new FrameworkPropertyMetadata(OnVisualValueChanged));
            Control.FontWeightProperty.OverrideMetadata(typeof(Ruler), new FrameworkPropertyMetadata(OnVisualValueChanged));
            Control.ForegroundProperty.OverrideMetadata(typeof(Ruler), new FrameworkPropertyMetadata(OnVisualValueChanged));
        }

        public Ruler()
            :base()
        {
            // At construction both flags and RulerHeight still hold their defaults (true, true,
            // 36), so this normally gives Padding (36, 36, 0, 0).
            double left = this.IsVerticalRulerVisible ? this.RulerHeight : 0;
            double top = this.IsHorizontalRulerVisible ? this.RulerHeight : 0;
            this.Padding = new Thickness(left, top, 0, 0);
        }

        protected FormattedText GetFormattedText(String text, bool negative)
        {
            // Labels for negative positions use NegativeForeground and all others use Foreground,
            // with the current culture and font properties.
            return new FormattedText(text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch),
                this.FontSize,
                negative ? this.NegativeForeground : this.Foreground);
        }

        private static void OnTargetChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            Ruler ruler = sender as Ruler;
            // Detach from the old target so it no longer moves this ruler's Origin.
            if (args.OldValue != null)
            {
                FrameworkElement oldTarget = args.OldValue as FrameworkElement;
                oldTarget.LayoutUpdated -= ruler.Target_LayoutUpdated;
            }
            if (args.NewValue != null)
            {
                FrameworkElement newTarget = args.NewValue as FrameworkElement;
                // Removing before adding leaves one subscription even if the handler was already
                // attached.
                newTarget.LayoutUpdated -= ruler.Target_LayoutUpdated;
                newTarget.LayoutUpdated += ruler.Target_LayoutUpdated;
            }
        }

        private void Target_LayoutUpdated(object sender, EventArgs e)
        {
            // Target's top-left corner in ruler coordinates includes the padding, which is
            // subtracted so Origin is measured from the start of the content area.
            Point p = Target.TranslatePoint(new Point(), this) ;
            var origin = new Point(p.X - Padding.Left, p.Y - Padding.Top);
            // Comparing first means an unchanged position does not call SetValue; this handler
            // runs after every layout pass of Target.
            if (Origin != origin)
            {
                Origin = origin;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // When both rulers are hidden nothing is drawn, not even the cursor marks.
            if (!IsHorizontalRulerVisible && !IsVerticalRulerVisible)
                return;

            Pen pen = new Pen(Foreground, 1);
            pen.Freeze();

            int unit = 1;
            long longunit = 5;

            // n is pixels per unit, longunit is the number of units per tick step, and interval is
            // that step in pixels, which always comes out at least 5. For n = 0.5: longunit = 5 *
            // ceil(2) = 10, interval 5. For n = 2: longunit = ceil(2.5) = 3, interval 6. For n =
            // 10: longunit = 1, interval 10.
            var n = this.Scale * this.BaseScale;

            if (n <= 1)
            {
                longunit = 5 * (long)Math.Ceiling(unit / n);
            }
            else
            {
                longunit = (long)Math.Ceiling(5 * unit / n);
            }
 
            double interval = n * longunit;
            // Every tick ends at the ruler's inner edge and starts at 10%, 55% or 75% of
            // RulerHeight, so labelled ticks span 90% of the height, every fifth tick 45%, and the
            // rest 25%.
            double singleLength = this.RulerHeight * 2 / 20;
            double halfLength = this.RulerHeight * 11 / 20;
            double quarterLength = this.RulerHeight * 15 / 20;
            double textMarginTop = this.RulerHeight * 1d / 40;
            double textMarginLeft = 3d;

            // 横轴刻度
            if (IsHorizontalRulerVisible && this.ActualWidth > this.RulerHeight)
            {

                // The horizontal ruler starts after the vertical strip when that strip is visible.
                double horizontalZeroMarkX = IsVerticalRulerVisible ? this.RulerHeight : 0;
                // horizontalStartO is the fractional tick index at the zero mark, and start is the
                // first whole index at or after it. For Origin.X = 25 and interval 10: startO =
                // -2.5, start = -2, x = zero mark + 5, so tick 0 lands 25 px past the zero mark,
                // at the content origin.
                double horizontalStartO = -this.Origin.X / interval;
                long start = (long)Math.Ceiling(horizontalStartO);

                double x = horizontalZeroMarkX + (start - horizontalStartO) * interval;

                

                while (x < this.ActualWidth)
                {
                    // Every tenth index is labelled with start * longunit, shown without a sign
                    // but in NegativeForeground when negative; every fifth index gets a medium
                    // tick. C# gives -10 % 10 == 0, so negative indexes follow the same pattern.
                    if (start % 10 == 0)
                    {
                        FormattedText t = GetFormattedText(Math.Abs(start*longunit).ToString(), start < 0);
                        drawingContext.DrawText(t, new Point(x + textMarginLeft, textMarginTop));
                        drawingContext.DrawLine(pen, new Point(x, singleLength), new Point(x, RulerHeight));
                    }
                    else if (start % 5 == 0)
                    {
                        drawingContext.DrawLine(pen, new Point(x, halfLength), new Point(x, RulerHeight));
                    }
                    else
                    {
                        drawingContext.DrawLine(pen, new Point(x, quarterLength), new Point(x, RulerHeight));
                    }
                    x += interval;
                    start++;
                }

                // The baseline runs along the inner edge, starting 1 px before the zero mark.
                drawingContext.DrawLine(pen, new Point(horizontalZeroMarkX - 1, RulerHeight), new Point(this.ActualWidth, RulerHeight));
            }

            // 纵轴刻度
            if (IsVerticalRulerVisible && this.ActualHeight > this.RulerHeight)
            {
                double verticalZeroMarkY = IsVerticalRulerVisible ? this.RulerHeight : 0;
                // Same index arithmetic as the horizontal ruler, using Origin.Y.
                double verticalStartO = -this.Origin.Y / interval;
                long start = (long)Math.Ceiling(verticalStartO);

                double y = verticalZeroMarkY + (start - verticalStartO) * interval;

                while (y < ActualHeight)
                {
                    if (start % 10 == 0)
                    {
                        FormattedText t = GetFormattedText(Math.Abs(start*longunit).ToString(), start < 0);
                        // The margins swap roles here: the label sits textMarginTop from the left
                        // edge and textMarginLeft below its tick.
                        drawingContext.DrawText(t, new Point(textMarginTop, y + textMarginLeft));
                        drawingContext.DrawLine(pen, new Point(singleLength, y), new Point(RulerHeight, y));
                    }
                    else if (start % 5 == 0)
                    {
                        drawingContext.DrawLine(pen, new Point(halfLength, y), new Point(RulerHeight, y));
                    }
                    else
                    {
                        drawingContext.DrawLine(pen, new Point(quarterLength, y), new Point(RulerHeight, y));
                    }
                    y += interval;
                    start++;
                }
                drawingContext.DrawLine(pen, new Point(RulerHeight, verticalZeroMarkY - 1), new Point(RulerHeight, ActualHeight));
            }

            // Cursor marks are drawn last, over the ticks.
            DrawCursor(drawingContext);
        }

        private void DrawCursor(DrawingContext drawingContext)
        {
            // The left and right edges of SelectedRect are marked on the horizontal ruler, and the
            // top and bottom edges on the vertical one.
            if (SelectedRect.HasValue)
            {
                Rect rect = SelectedRect.Value;
                DrawHorizontalCursor(drawingContext, rect.Left);
                DrawHorizontalCursor(drawingContext, rect.Right);
                DrawVerticalCursor(drawingContext, rect.Top);
                DrawVerticalCursor(drawingContext, rect.Bottom);
            }
        }

        private void DrawHorizontalCursor(DrawingContext drawingContext, double x)
        {
            if (!IsHorizontalRulerVisible)
                return;
            // Maps a content coordinate to ruler pixels: scale it, then shift it by Origin and by
            // RulerHeight. For x = 10, scale 2, Origin.X 5 and RulerHeight 36, fx = 20 + 5 + 36 =
            // 61.
            double scale = BaseScale * Scale;
            double fx = x * scale + Origin.X + RulerHeight; //因为Padding有变动，布局也会跟随Padding变化
            drawingContext.DrawLine(new Pen(CursorBrush, 2), new Point(fx, 0), new Point(fx, RulerHeight));
        }

        private void DrawVerticalCursor(DrawingContext drawingContext, double y)
        {
            if (!IsVerticalRulerVisible)
                return;
            // Same mapping on the vertical axis, using Origin.Y.
            double scale = BaseScale * Scale;
            double fy = y * scale + Origin.Y + RulerHeight; //因为Padding有变动，布局也会跟随Padding变化
            drawingContext.DrawLine(new Pen(CursorBrush, 2), new Point(0, fy), new Point(RulerHeight, fy));
        }

        /// <summary>
        /// As in the constructor, the padding becomes RulerHeight on the sides whose ruler is
        /// visible.
        /// </summary>
        protected static void OnRulerSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Ruler ruler = d as Ruler;
            ruler.Padding = new Thickness(ruler.IsVerticalRulerVisible ? ruler.RulerHeight : 0,
                ruler.IsHorizontalRulerVisible ? ruler.RulerHeight : 0, 0, 0);
            // Redraw, because tick lengths and cursor positions depend on RulerHeight.
            ruler.InvalidateVisual();
        }

        /// <summary>
        /// Shared change callback: it discards the last rendering so that OnRender runs again with
        /// the new values.
        /// </summary>
        protected static void OnVisualValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as UIElement).InvalidateVisual();
        }
    }
}
