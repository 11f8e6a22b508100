/*
 * Draws a string as a WPF control, measuring and painting it in code rather than through a
 * template text element. Property changes go through static callbacks to instance methods that
 * invalidate measure, render or both. MeasureOverride and GetAutoHeight size the control from the
 * rows that TextUtil.GetRows builds. OnRender paints the background, then either spreads one
 * justified line of SplitToStringList pieces across the width or hands off to Render, which draws
 * row by row for left, right or centred alignment. Both paths draw through DrawText and draw
 * underline and strikethrough lines by hand from Typeface metrics.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Utils;

namespace WPF.Controls
{
    /// <summary>
    /// 自定义textblock
    /// </summary>
    public class CustomTextBlock : Control
    {
        /// <summary>
        /// Registers the dependency properties; the public static fields below stay null until this
        /// runs. LineSpacing and CharacterSpacing share OnTextChanged with Text, so changing either
        /// one remeasures and redraws, while a TextDecorations change only redraws. Overriding
        /// DefaultStyleKey makes WPF look up a theme style keyed by this type.
        /// </summary>
        static CustomTextBlock()
        {
            TextProperty = DependencyProperty.Register(
              "Text",
              typeof(string),
              typeof(CustomTextBlock),
              new PropertyMetadata(null, OnTextChanged));

            TextAlignmentProperty = DependencyProperty.Register("TextAlignment",
                typeof(TextAlignment),
                typeof(CustomTextBlock),
                new PropertyMetadata(TextAlignment.Left, OnTextAlignmentChanged));

            TextDecorationsProperty = DependencyProperty.Register("TextDecorations"
                , typeof(TextDecorationCollection),
                typeof(CustomTextBlock),
                new PropertyMetadata(null, OnTextDecorationsChanged));

            LineSpacingProperty = DependencyProperty.Register("LineSpacing",
                typeof(double),
                typeof(CustomTextBlock),
                 new PropertyMetadata((double)0, OnTextChanged));

            IsPrintViewProperty = DependencyProperty.Register("IsPrintView", typeof(bool), typeof(CustomTextBlock),
               new PropertyMetadata(false, OnIsPrintViewChanged));


            CharacterSpacingProperty = DependencyProperty.Register("CharacterSpacing"
               , typeof(double), ownerType: typeof(CustomTextBlock)
               , typeMetadata: new PropertyMetadata(0.0, OnTextChanged));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomTextBlock), new FrameworkPropertyMetadata(typeof (CustomTextBlock)));
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public CustomTextBlock()
        {
            
            // Starts with an empty, non-null decoration collection; the render code still checks
            // for null because the property can be set to null later.
            TextDecorations = new TextDecorationCollection();
            // Together with GetLayoutClip returning null, this keeps text and decoration lines
            // that extend past the arranged size visible.
            this.ClipToBounds = false;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // OnRender paints Background itself with DrawRectangle, so a background change needs
            // an explicit redraw.
            if (e.Property == BackgroundProperty)
            {
                this.InvalidateVisual();
            }
        }
        /// <summary>
        /// Returning null turns off layout clipping, so content drawn beyond the layout slot is not
        /// cut off.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            return null;
        }

        /// <summary>
        /// 标识打印组件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private static void OnIsPrintViewChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var ctl = sender as CustomTextBlock;
            // Print view switches to aliased rendering; while the flag is on, DrawText also
            // rebuilds each piece in Display formatting mode.
            if (ctl.IsPrintView)
            {
                TextOptions.SetTextRenderingMode(ctl, TextRenderingMode.Aliased);
                ctl.InvalidateVisual();
            }
            else
            {
                TextOptions.SetTextRenderingMode(ctl, TextRenderingMode.Auto);
                ctl.InvalidateVisual();
            }
        }

    

        /// <summary>
        /// 是否打印
        /// </summary>
        public bool IsPrintView
        {
            get { return (bool)GetValue(IsPrintViewProperty); }
            // SetCurrentValue changes the effective value without replacing the value source, so a
            // binding or style setter on the property keeps working after this setter runs.
            set { SetCurrentValue(IsPrintViewProperty, value); }
        }

        /// <summary>
        /// 行距
        /// </summary>
        public double LineSpacing
        {
            get { return (double)GetValue(LineSpacingProperty); }
            set { SetCurrentValue(LineSpacingProperty, value); }
        }

        /// <summary>
        /// 字型距
        /// </summary>
        public double CharacterSpacing
        {
            get { return (double)GetValue(CharacterSpacingProperty); }
            set { SetCurrentValue(CharacterSpacingProperty, value); }
        }
        public TextDecorationCollection TextDecorations
        {
            get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); }
            set { SetCurrentValue(TextDecorationsProperty, value); }
        }
        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetCurrentValue(TextAlignmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetCurrentValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Assigned in the static constructor, before any instance can exist.
        /// </summary>
        public static DependencyProperty TextProperty;

        public static DependencyProperty TextAlignmentProperty;

        public static DependencyProperty TextDecorationsProperty;
        public static DependencyProperty LineSpacingProperty;

        public static DependencyProperty IsPrintViewProperty;
        public static DependencyProperty CharacterSpacingProperty;

     


        /// <summary>
        /// Called when [text changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // Also the callback for LineSpacing and CharacterSpacing, so each of those changes
            // ends in a new measure pass and a redraw.
            var textBlock = sender as CustomTextBlock;
            textBlock.OnTextChanged();
        }

        /// <summary>
        /// Called when [text alignment changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnTextAlignmentChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var textBlock = sender as CustomTextBlock;
            textBlock.OnTextAlignmentChanged(args);
        }

        /// <summary>
        /// Called when [text decorations changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnTextDecorationsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var textBlock = sender as CustomTextBlock;
            textBlock.OnTextDecorationsChanged(args);
        }

        /// <summary>
        /// Called when [text decorations changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnTextDecorationsChanged(DependencyPropertyChangedEventArgs args)
        {
            this.InvalidateVisual();
        }

        /// <summary>
        /// Called when [text alignment changed].
        /// </summary>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnTextAlignmentChanged(DependencyPropertyChangedEventArgs args)
        {
            // Alignment changes ActualCharacterSpacing, which is 0 for Justify, and so the row
            // widths used in measuring. A redraw alone is therefore not enough.
            this.InvalidateMeasure();
            this.InvalidateVisual();
        }

        /// <summary>
        /// Virtual so a derived control can react to text, line-spacing or character-spacing
        /// changes; an override that skips the base call loses the invalidation.
        /// </summary>
        protected virtual void OnTextChanged()
        {
            this.InvalidateMeasure();
            this.InvalidateVisual();
        }

        /// <summary>
        /// 字型距
        /// </summary>
        public double ActualCharacterSpacing
        {
            get
            {
                // Justify spaces its pieces by sharing out the free width, so the fixed
                // CharacterSpacing is left out of measuring and out of Render's left-aligned
                // fallback.
                if (TextAlignment == System.Windows.TextAlignment.Justify)
                {
                    return 0;
                }
                return this.CharacterSpacing;
            }
        }

        /// <summary>
        /// Gets the render formatted text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="typeface">The typeface.</param>
        /// <returns></returns>
        protected FormattedText GetRenderFormattedText(string text, Typeface typeface)
        {
            // Always uses Display formatting, whatever TextOptions says; DrawText uses it to
            // rebuild each piece when IsPrintView is on.
            return new FormattedText(
                  text,
                  CultureInfo.CurrentCulture,
                  FlowDirection.LeftToRight,
                  typeface,
                  this.FontSize,
                  this.Foreground, null, TextFormattingMode.Display);
        }

        /// <summary>
        /// Gets the formatted text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="typeface">The typeface.</param>
        /// <param name="textFormattingMode">The text formatting mode.</param>
        /// <returns></returns>
        protected FormattedText GetFormattedText(string text, Typeface typeface, TextFormattingMode textFormattingMode)
        {
            // A first character below 256 switches the whole string to Ideal formatting. For
            // example, text starting with 'A' (65) gets Ideal, while a first character at 256 or
            // above, or empty text, keeps the mode passed in.
            if (text != null && text.Length > 0 && text[0] < 256)
            {
                textFormattingMode = TextFormattingMode.Ideal;
            }
            return new FormattedText(
              text,
              CultureInfo.CurrentCulture,
              FlowDirection.LeftToRight,
              typeface,
              FontSize,
              Foreground, null, textFormattingMode);
        }

        /// <summary>
        /// When overridden in a derived class, participates in rendering operations that are directed by the layout system.
        /// </summary>
        /// <param name="drawingContext">The drawing instructions for a specific element. This context is provided to the layout system.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // The background is drawn before the NaN checks, so it appears even when no text is
            // drawn. A failure anywhere below is logged instead of escaping the render pass.
            base.OnRender(drawingContext);
            try
            {
                var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
                double actualHeight = this.ActualHeight;
                TextFormattingMode textFormattingMode = TextOptions.GetTextFormattingMode(this);

                drawingContext.DrawRectangle(this.Background, null,
                    new Rect(0, 0, this.ActualWidth, this.ActualHeight));
                if (double.IsNaN(actualHeight)) return;
                if (double.IsNaN(ActualWidth)) return;
                // Justify draws a single line, and only when the text has more than one character
                // and its pieces fit in the content width. Every other case, including pieces
                // wider than that width, falls through to Render.
                if (TextAlignment == TextAlignment.Justify)
                {
                    var t = this.Text;
                    if (t != null)
                    {
                        double width = this.ActualWidth - this.Padding.Left - this.Padding.Right;
                        double height = this.ActualHeight - this.Padding.Top - this.Padding.Bottom;
                        if (t.Length > 1)
                        {
                            // Each piece is formatted separately, and the tallest height is kept
                            // for placing the strikethrough.
                            var texts = t.SplitToStringList();
                            List<FormattedText> formattedTexts = new List<FormattedText>();
                            double maxHeight = 0;
                            foreach (var s in texts)
                            {
                                var tmp = GetFormattedText(s, typeface, textFormattingMode);
                                formattedTexts.Add(tmp);
                                if (tmp.Height > maxHeight)
                                {
                                    maxHeight = tmp.Height;
                                }
                            }

                            double top = this.Padding.Top;


                            double totalActualWidth = formattedTexts.Sum(f => f.GetActualWidth());
                            // The free width is shared equally between the gaps. For example,
                            // content width 100 and three pieces totalling 70 give a spacing of
                            // 15, so the last piece ends exactly at the right padding edge.
                            if (totalActualWidth < width)
                            {
                                //除以0全为nan
                                double spacingWidth = (width - totalActualWidth) / (texts.Count - 1);
                                var first = formattedTexts[0];

                                // When ActualHeight is 0, RenderSize is set to the first piece's
                                // height plus vertical padding before drawing.
                                if (this.ActualHeight == 0)
                                {
                                    var renderHeight = this.Padding.Top + this.Padding.Bottom + first.Height;
                                    this.RenderSize = new Size(this.ActualWidth, renderHeight);

                                }

                                // Pieces go left to right, each placed after the previous piece's
                                // width plus spacingWidth. All share the top padding as their y
                                // position.
                                double left = this.Padding.Left;
                                DrawText(drawingContext, typeface, first, new Point(left, top));
                                left += first.GetActualWidth();
                                for (int i = 1; i < formattedTexts.Count; i++)
                                {
                                    var formattedText = formattedTexts[i];
                                    left += spacingWidth;
                                    DrawText(drawingContext, typeface, formattedText, new Point(left, top));
                                    left += formattedText.GetActualWidth();
                                }

                                // Underline offset from the top of the line: the first piece's
                                // baseline minus the em-relative UnderlinePosition scaled by
                                // FontSize.
                                double underlinepos = first.Baseline - typeface.UnderlinePosition * FontSize;

                                if (this.TextDecorations != null)
                                {
                                    // On the justified line, decoration lines span the whole
                                    // content width from padding to padding, not just the drawn
                                    // pieces.
                                    var left1 = Padding.Left;
                                    var right1 = ActualWidth - Padding.Right;

                                    var isUnderLine = false;
                                    var isStrikethrough = false;

                                    if (TextDecorations != null)
                                    {
                                        foreach (var t1 in this.TextDecorations)
                                        {
                                            if (t1.Location == System.Windows.TextDecorationLocation.Strikethrough)
                                            {
                                                isStrikethrough = true;
                                                continue;
                                            }
                                            if (t1.Location == System.Windows.TextDecorationLocation.Underline)
                                            {
                                                isUnderLine = true;
                                                continue;
                                            }
                                        }
                                    }

                                    if (isStrikethrough)
                                    {
                                        // Strikethrough sits at half the tallest piece's height.
                                        double top1 = top + maxHeight / 2;
                                        Pen pen = new Pen(Foreground, GetPenThickness(typeface.StrikethroughThickness * FontSize));
                                        drawingContext.DrawLine(pen, new Point(left1, top1), new Point(right1, top1));
                                    }

                                    if (isUnderLine)
                                    {
                                        var penThickness = GetPenThickness(typeface.UnderlineThickness * FontSize);
                                        // The underline is moved down by its own thickness below
                                        // the computed underline position.
                                        var top1 = top + underlinepos + penThickness;

                                        Pen pen = new Pen(Foreground, penThickness);
                                        drawingContext.DrawLine(pen, new Point(left1, top1), new Point(right1, top1));
                                    }
                                }
                                return;


                            }
                        }
                    }
                }
                // Reached for every non-justified alignment, and for justified text that is null,
                // a single character, or too wide to spread on one line.
                Render(drawingContext, typeface, textFormattingMode);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// Returns the value unchanged; both decoration paths pass their pen thickness through it.
        /// </summary>
        private double GetPenThickness(double value)
        {
            return value;
        }

        /// <summary>
        /// When implemented in a derived class, returns class-specific <see cref="T:System.Windows.Controls.ControlTemplate"/> units.
        /// </summary>
        /// <param name="constraint">The available size that parent elements can give to child elements.</param>
        /// <returns>
        /// A <see cref="T:System.Windows.Size"/> reflecting the class-specific <see cref="T:System.Windows.Controls.ControlTemplate"/> units; otherwise, if the method is not implemented in a derived class, returns the base class value from <see cref="M:System.Windows.Controls.Control.MeasureOverride(System.Windows.Size)"/>.
        /// </returns>
        protected override Size MeasureOverride(Size constraint)
        {
            try
            {
                // Only an auto (NaN) Height is measured here. An explicit Height goes to the base
                // measure, as does any logged exception.
                if (double.IsNaN(this.Height))
                {
                    if (!string.IsNullOrEmpty(this.Text))
                    {
                        // The wrap width comes from Width, then MaxWidth, then the constraint.
                        // MaxWidth defaults to infinity, so without a Width the constraint usually
                        // decides.
                        double tWidth = this.Width;
                        if (double.IsNaN(tWidth))
                        {
                            tWidth = this.MaxWidth;
                        }
                        if (double.IsNaN(tWidth) || double.IsInfinity(tWidth))
                        {
                            tWidth = constraint.Width;
                        }
                        var textFormattingMode = TextOptions.GetTextFormattingMode(this);
                        var items = TextUtil.GetRows(tWidth - Padding.Left - Padding.Right, Text, this.FontFamily, FontSize, ActualCharacterSpacing,
                             this.Foreground, this.FontStyle, this.FontWeight, this.FontStretch, textFormattingMode);
                        // Empty rows are dropped before summing, so they add neither height nor
                        // line spacing.
                        items = items.Where(t => t.Count > 0).ToList();
                        // Height is the row heights plus LineSpacing between rows plus vertical
                        // padding. For example, three rows of 16 with LineSpacing 4 and padding 2
                        // top and bottom give 48 + 8 + 4 = 60. A total below MinAutoHeight is
                        // raised to 1.
                        double tHeight = items.Sum(r => r.First().Height) + (items.Count - 1) * LineSpacing + Padding.Top + Padding.Bottom;
                        if (tHeight < MinAutoHeight)
                            tHeight = MinAutoHeight;

                        // Width is the widest row from GetWidth plus horizontal padding, capped at
                        // the constraint width. NaN, infinite or negative results become 0 before
                        // being returned to layout.
                        double width = this.GetWidth(items) + Padding.Left + Padding.Right;

                        if (width > constraint.Width)
                        {
                            width = constraint.Width;
                        }

                        if (double.IsInfinity(width) || double.IsNaN(width) || width < 0)
                        {
                            width = 0;
                        }
                        if (double.IsInfinity(tHeight) || double.IsNaN(tHeight) || tHeight < 0)
                        {
                            tHeight = 0;
                        }
                        return new Size(width, tHeight);

                    }


                    // Null or empty text takes the full constraint width with zero height, or 0
                    // width when the constraint is unbounded.
                    double width1 = constraint.Width;
                    if (double.IsInfinity(width1) || double.IsNaN(width1) || width1 < 0)
                    {
                        width1 = 0;
                    }
                    return new Size(width1, 0);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// Lower bound for a computed height when text is present; shared by MeasureOverride and
        /// GetAutoHeight.
        /// </summary>
        private const double MinAutoHeight = 1;

        /// <summary>
        /// 获取自动计算行的高度
        /// </summary>
        /// <returns></returns>
        public double GetAutoHeight()
        {
            // This repeats the MeasureOverride height calculation, with double.MaxValue as the
            // last width fallback. It returns 0 for an explicit Height, empty text or a caught
            // error.
            try
            {

                if (double.IsNaN(this.Height))
                {
                    if (!string.IsNullOrEmpty(this.Text))
                    {
                        double tWidth = this.Width;
                        if (double.IsNaN(tWidth))
                        {
                            tWidth = this.MaxWidth;
                        }
                        // Only NaN is replaced here, so the default infinite MaxWidth is passed on
                        // to GetRows unchanged.
                        if (double.IsNaN(tWidth))
                        {
                            tWidth = double.MaxValue;
                        }
                        var textFormattingMode = TextOptions.GetTextFormattingMode(this);
                        var items = TextUtil.GetRows(tWidth - Padding.Left - Padding.Right, Text, this.FontFamily, FontSize, ActualCharacterSpacing,
                             this.Foreground, this.FontStyle, this.FontWeight, this.FontStretch, textFormattingMode);
                        items = items.Where(t => t.Count > 0).ToList();

                        double tHeight = items.Sum(r => r.First().Height) + (items.Count - 1) * LineSpacing + Padding.Top + Padding.Bottom;
                        if (tHeight < MinAutoHeight)
                            tHeight = MinAutoHeight;
                        return tHeight;
                    }
                    return 0;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
            return 0;
        }

        /// <summary>
        /// 以最大宽度的行为控件的宽度
        /// </summary>
        /// <param name="texts"></param>
        /// <returns></returns>
        private double GetWidth(List<List<FormattedText>> texts)
        {
            double width = 0;
            foreach (var formattedTexts in texts)
            {
                // Each row is its pieces' widths plus ActualCharacterSpacing between them. The
                // widest row, rounded up, is the width: pieces of 10, 12 and 14.5 with spacing 2
                // give 40.5, reported as 41.
                var rowWidth = formattedTexts.Sum(t => t.GetActualWidth()) + (formattedTexts.Count - 1) * ActualCharacterSpacing;
                if (rowWidth > width)
                {
                    width = rowWidth;
                }
            }
            return Math.Ceiling(width);
        }

        /// <summary>
        /// Renders the specified drawing context.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="typeface">The typeface.</param>
        /// <param name="textFormattingMode">The text formatting mode.</param>
        private void Render(DrawingContext drawingContext, Typeface typeface, TextFormattingMode textFormattingMode)
        {

            // Null text draws nothing. The decoration flags are gathered once and applied to every
            // row.
            var t = this.Text;
            if (t == null) return;
            var haveStrikethrough = false;
            var haveUnderline = false;
            if (TextDecorations != null)
            {
                foreach (var t1 in TextDecorations)
                {
                    if (t1.Location == TextDecorationLocation.Strikethrough)
                    {
                        haveStrikethrough = true;
                        continue;
                    }
                    if (t1.Location == TextDecorationLocation.Underline)
                    {
                        haveUnderline = true;
                        continue;
                    }
                }
            }
            // Rows are wrapped to the content width, and the same width is used below to centre
            // each row.
            double width = this.ActualWidth - Padding.Left - Padding.Right;

            var rows = TextUtil.GetRows(width, t, this.FontFamily, FontSize, ActualCharacterSpacing, this.Foreground,
                 this.FontStyle, this.FontWeight, this.FontStretch, textFormattingMode);

            double heightTop = Padding.Top;

            foreach (var items in rows)
            {
                // startX and endX track the leftmost and rightmost drawn edges, so the decoration
                // lines cover only this row's text and not the spacing after its last piece.
                double startX = 0;
                double endX = 0;
                var nowX = startX;
                // An empty row stops drawing for it and for every later row.
                if (items.FirstOrDefault() == null)
                {
                    //行没有
                    break;
                }
                // The underline position and row height come from the row's first piece and apply
                // to the whole row.
                double underlinepos = items.First().Baseline - typeface.UnderlinePosition * FontSize;
                double rowHeight = items.First().Height;

                // Justify reaches this point only as a fallback. It is drawn left-aligned with
                // ActualCharacterSpacing, which is 0 for Justify.
                if (TextAlignment == TextAlignment.Left || TextAlignment == System.Windows.TextAlignment.Justify)
                {
                    startX = this.Padding.Left;
                    nowX = startX;
                    foreach (var item in items)
                    {
                        DrawText(drawingContext, typeface, item, new Point(nowX, heightTop));
                        nowX += item.GetActualWidth();
                        endX = nowX;
                        nowX += this.ActualCharacterSpacing;
                    }
                }
                else if (TextAlignment == TextAlignment.Right)
                {
                    // Pieces are placed leftwards from the right padding edge, last piece first,
                    // so startX ends at the left edge of the first piece.
                    endX = this.ActualWidth - Padding.Right;
                    nowX = endX;
                    for (var i = items.Count - 1; i >= 0; i--)
                    {
                        var item = items[i];
                        nowX -= item.GetActualWidth();
                        startX = nowX;

                        DrawText(drawingContext, typeface, item, new Point(nowX, heightTop));
                        nowX -= this.ActualCharacterSpacing;
                    }
                }
                else
                {
                    // Centring offsets the row by half the free width. For example, content width
                    // 200 and a row of 120 start at Padding.Left + 40. A row wider than the
                    // content width gets a negative offset and starts left of the padding.
                    double lineWidth = items.Sum(i => i.GetActualWidth()) + (items.Count - 1) * this.ActualCharacterSpacing;
                    startX = this.Padding.Left + (width - lineWidth) / 2;
                    nowX = startX;
                    foreach (var item in items)
                    {
                        DrawText(drawingContext, typeface, item, new Point(nowX, heightTop));
                        nowX += item.GetActualWidth();
                        endX = nowX;
                        nowX += this.ActualCharacterSpacing;
                    }
                }


                if (haveStrikethrough)
                {
                    // Strikethrough crosses the middle of the row height.
                    double top = heightTop + rowHeight / 2;
                    Pen pen = new Pen(Foreground, GetPenThickness(typeface.StrikethroughThickness * FontSize));
                    drawingContext.DrawLine(pen, new Point(startX, top), new Point(endX, top));
                }

                if (haveUnderline)
                {

                    var penThickness = GetPenThickness(typeface.UnderlineThickness * FontSize);
                    // As on the justified line, the underline drops below the computed position by
                    // its own thickness.
                    var top = heightTop + underlinepos + penThickness;

                    Pen pen = new Pen(Foreground, penThickness);
                    drawingContext.DrawLine(pen, new Point(startX, top), new Point(endX, top));
                }
                // Each row advances by its first piece's height plus LineSpacing, the same per-row
                // amounts that MeasureOverride adds up.
                heightTop += rowHeight;
                heightTop += this.LineSpacing;
            }



          
        }

        private void DrawText(DrawingContext context, Typeface typeface, FormattedText item, Point point)
        {
            // In print view each piece is rebuilt from its text with the control's typeface, size
            // and foreground in Display mode. Otherwise the prepared piece is drawn as it is.
            if (IsPrintView)
            {
                var newtext = GetRenderFormattedText(item.Text, typeface);
                context.DrawText(newtext, new Point(LayoutRound(point.X), point.Y));
            }
            else
            {
                context.DrawText(item, new Point(LayoutRound(point.X), point.Y));
            }
        }

        /// <summary>
        /// Returns the value unchanged, so x positions are not snapped to device pixels.
        /// </summary>
        private double LayoutRound(double value)
        {
            return value;
        }
    }
}
