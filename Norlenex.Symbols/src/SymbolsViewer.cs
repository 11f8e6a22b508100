/*
 * Lays out a string as one row of symbols from SymbolsManager (text pieces, images, superscripts,
 * subscripts, bar codes and other types) and draws it in a WPF control. GetSymbolPositions turns
 * Text into SymbolPositionInfo entries with running X offsets. GetDesireSize, MeasureOverride and
 * RefreshLayout size the control from those entries. OnRender aligns the row inside Padding and
 * hands each entry to Render, which draws text or an image under pushed rotate and scale
 * transforms. Every property registered here, and FontSize, routes changes through
 * OnVisualChanged, which recomputes Height and invalidates the drawing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System;
using System.Globalization;
using System.Windows.Data;
using System.ComponentModel;
using Norlenex.Symbols.ViewModels;
using Utils;
using TubeMarking.Models;

namespace Norlenex.Symbols
{
	public class SymbolsViewer : Control
    {
        /// <summary>
        /// Defaults to true and is fed by the binding set up in the constructor; a change reruns
        /// the layout like the other properties.
        /// </summary>
        public static readonly DependencyProperty UseSmallFontSizeProperty = DependencyProperty.Register(nameof(UseSmallFontSize), typeof(bool), typeof(SymbolsViewer), new PropertyMetadata(true, OnVisualChanged));
        /// <summary>
        /// Picks the horizontal origin in OnRender; Justify spreads the symbols only when Width is
        /// set explicitly, otherwise it lays them out like Left.
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(SymbolsViewer), new PropertyMetadata(TextAlignment.Left, OnVisualChanged));
        /// <summary>
        /// Gap added before every symbol except the first, apart from superscripts and subscripts,
        /// which take their own fixed padding instead.
        /// </summary>
        public static readonly DependencyProperty CharacterSpacingProperty = DependencyProperty.Register(nameof(CharacterSpacing), typeof(double), typeof(SymbolsViewer), new PropertyMetadata(1.0, OnVisualChanged));

        /// <summary>
        /// The setters here use SetCurrentValue, so assigning a value from code does not replace a
        /// binding or style that supplies the property.
        /// </summary>
        public bool Show690Line
        {
            get { return (bool)GetValue(Show690LineProperty); }
            set { SetCurrentValue(Show690LineProperty, value); }
        }
        /// <summary>
        /// When true, Render draws a line under Text symbols whose data is exactly "6", "9" or "0".
        /// </summary>
        public static readonly DependencyProperty Show690LineProperty = DependencyProperty.Register(nameof(Show690Line), typeof(bool), typeof(SymbolsViewer), new PropertyMetadata(false, OnVisualChanged));

        public bool ShowSerialNumber
        {
            get { return (bool)GetValue(ShowSerialNumberProperty); }
            set { SetCurrentValue(ShowSerialNumberProperty, value); }
        }
        /// <summary>
        /// Switches GetSymbolPositions from SymbolsManager.GetSymbols to
        /// GetSymbolsWithSerialNumber.
        /// </summary>
        public static readonly DependencyProperty ShowSerialNumberProperty = DependencyProperty.Register(nameof(ShowSerialNumber), typeof(bool), typeof(SymbolsViewer), new PropertyMetadata(false, OnVisualChanged));

        /// <summary>
        /// Null by default; GetSymbolPositions returns an empty list for null or empty text, so
        /// nothing is drawn.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(SymbolsViewer), new PropertyMetadata(null, OnVisualChanged));
        /// <summary>
        /// Horizontal stretch factor: layout multiplies each symbol's width (its height when
        /// vertical) by it, and Render applies it as a ScaleTransform on X; bar codes are never
        /// scaled.
        /// </summary>
        public static readonly DependencyProperty FontScaleProperty = DependencyProperty.Register(nameof(FontScale), typeof(double), typeof(SymbolsViewer), new PropertyMetadata(1.0, OnVisualChanged));
        /// <summary>
        /// No default is given, so the property starts at the enum's default value.
        /// </summary>
        public static readonly DependencyProperty TextDirectionProperty = DependencyProperty.Register(nameof(TextDirection), typeof(TextDirection), typeof(SymbolsViewer), new PropertyMetadata(OnVisualChanged));

        /// <summary>
        /// Ascending pixel sizes that GetImageSize chooses from; the order matters because its loop
        /// stops at the first size larger than FontSize.
        /// </summary>
        protected List<int> _imageSize = new List<int>() { 16, 24, 32, 48, 64, 80, 96, 104, 112 };

        static SymbolsViewer()
        {
            // FontSize is inherited rather than registered here, so its metadata is overridden in
            // order to trigger relayout when it changes.
            FontSizeProperty.OverrideMetadata(typeof(SymbolsViewer), new FrameworkPropertyMetadata(OnVisualChanged));
        }

        public SymbolsViewer()
        {
            // Symbols pushed past the edges, for example when justified spacing is clamped to 1
            // and the row overflows, are cut off at the control's bounds.
            ClipToBounds = true;

            // Takes UseSmallFontSize one-way from two levels up the viewer's own logical tree,
            // read again each time the viewer is loaded, since Parent raises no change. When there
            // is no such ancestor, the binding leaves the default of true.
            var binding = new Binding("Parent.Parent.UseSmallFontSize");
            binding.RelativeSource = RelativeSource.Self;
            binding.Mode = BindingMode.OneWay;
            SetBinding(UseSmallFontSizeProperty, binding);
            Loaded += (s, e) => GetBindingExpression(UseSmallFontSizeProperty).UpdateTarget();
        }

        public double FontScale
        {
            get { return (double)GetValue(FontScaleProperty); }
            set { SetCurrentValue(FontScaleProperty, value); }
        }

        public TextDirection TextDirection
        {
            get { return (TextDirection)GetValue(TextDirectionProperty); }
            set { SetCurrentValue(TextDirectionProperty, value); }
        }
        
        public double CharacterSpacing
        {
            get { return (double)GetValue(CharacterSpacingProperty); }
            set { SetCurrentValue(CharacterSpacingProperty, value); }
        }

        public bool UseSmallFontSize
        {
            get { return (bool)GetValue(UseSmallFontSizeProperty); }
            set { SetCurrentValue(UseSmallFontSizeProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetCurrentValue(TextProperty, value); }
        }
        
        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetCurrentValue(TextAlignmentProperty, value); }
        }

        /// <summary>
        /// Height is assigned from GetDesireSize as a local value, while Width is left untouched,
        /// so an unset Width stays NaN and keeps the content-driven width.
        /// </summary>
        public void RefreshLayout()
        {
            UpdateHeight();
            InvalidateVisual();
        }
        private void UpdateHeight()
        {
            var size = GetDesireSize();
            Height = size.Height;
        }

        /// <summary>
        /// The callbacks are registered only for SymbolsViewer and its FontSize override, so the
        /// cast matches the sender.
        /// </summary>
        private static void OnVisualChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var viewer = sender as SymbolsViewer;
            viewer.RefreshLayout();
        }

        /// <summary>
        /// Draws the row computed for the current property values; the vertical centring and
        /// alignment happen here, since GetSymbolPositions places every symbol at Y = 0.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);

            List<SymbolPositionInfo> symbolPositions = null;
            // Justify needs a target width, so with Width unset (NaN) the natural spacing is used.
            if (TextAlignment == TextAlignment.Justify && !double.IsNaN(Width))
            {
                symbolPositions = GetSplitedSymbolPositions(typeface, Width);
            }
            else
            {
                symbolPositions = GetSymbolPositions(typeface);
            }

            if (symbolPositions.Count == 0)
                return;

            var lastSymbol = symbolPositions.Last();
            // Positions only grow along the row, so the last symbol's right edge gives the row
            // width.
            double totalWidth = lastSymbol.Position.X + lastSymbol.Width;

            double totalHeight = symbolPositions.Max(s => s.Height);

            var margin = Padding;

            var origin = new Point();
            var visualWidth = this.ActualWidth;
            var visualHeight = this.ActualHeight;
            // Centres the tallest symbol within the padded height, e.g. ActualHeight 40,
            // totalHeight 20, Top and Bottom 2: origin.Y = 2 + (40 - 20 - 4) / 2 = 10.
            origin.Y = margin.Top + (visualHeight - totalHeight - margin.Top - margin.Bottom) / 2;
            // Center example: ActualWidth 100, totalWidth 60, Left and Right 4 gives 4 + 32 / 2 =
            // 20; Right ignores Padding.Left, and Left and Justify start at Padding.Left.
            if(TextAlignment==TextAlignment.Center)
            {
                origin.X = margin.Left + (visualWidth - totalWidth - margin.Left - margin.Right) / 2;
            }
            else if(TextAlignment==TextAlignment.Right)
            {
                origin.X = visualWidth-totalWidth-margin.Right;
            }
            else
            {
                origin.X = margin.Left;
            }
            // When the row is wider or taller than the control, it starts at the top-left corner
            // and the overflow is clipped.
            if (origin.X < 0)
                origin.X = 0;
            if (origin.Y < 0)
                origin.Y = 0;

            int imageSize = GetImageSize();

            bool isVertical = TextDirection == TextDirection.Vertical;
            double fontScale = FontScale;
            foreach (var symbolPosition in symbolPositions)
            {
                // Symbols are centred on the tallest one by default. In horizontal mode a
                // superscript sits 0.3 of its own height below the top, and a subscript sits that
                // far above the bottom, e.g. totalHeight 30 and height 10 give 3 and 30 - 10 - 3 =
                // 17.
                double offset = (totalHeight - symbolPosition.Height) / 2;
                if (!isVertical)
                {
                    if (symbolPosition.Symbol.SymbolType == SymbolType.Superscript)
                    {
                        offset = symbolPosition.Height * 0.3;
                    }
                    else if (symbolPosition.Symbol.SymbolType == SymbolType.Subscript)
                    {
                        offset = (totalHeight - symbolPosition.Height) - symbolPosition.Height * 0.3;
                    }
                }
                else
                {
                    // In vertical mode a superscript drops by half its height and a subscript is
                    // placed at totalHeight minus half its width.
                    if (symbolPosition.Symbol.SymbolType == SymbolType.Superscript)
                    {
                        offset = symbolPosition.Height / 2;
                    }
                    else if (symbolPosition.Symbol.SymbolType == SymbolType.Subscript)
                    {
                        offset = totalHeight - symbolPosition.Width / 2;
                    }
                }
                var relativePoint = new Point(origin.X, origin.Y + offset);
                // Non-text symbols are pulled left by half their width in vertical mode; Render
                // makes its own vertical text adjustment.
                if (isVertical && symbolPosition.Symbol.SymbolType != SymbolType.Text)
                {
                    relativePoint.X -= 0.5 * symbolPosition.Width;
                }

                // Bar codes are lowered by a tenth of FontSize, e.g. 2 units at FontSize 20.
                if (symbolPosition.Symbol.SymbolType == SymbolType.BarCode)
                {
                    relativePoint.Y = relativePoint.Y + FontSize/10;
                }

                Render(drawingContext, symbolPosition, imageSize, relativePoint, typeface, fontScale, isVertical);
            }
        }

        /// <summary>
        /// Strings longer than one character are shaped at 80% of GetActualFontSize (20 becomes
        /// 16); single characters and null use the full size. Layout and Render both call this
        /// method, so measured and drawn widths agree.
        /// </summary>
        private FormattedText GetFormattedText(string text, Typeface typeface)
        {
            var mode = TextOptions.GetTextFormattingMode(this);

            var fontSize = GetActualFontSize();
            if (text != null && text.Length > 1)
                fontSize *= 0.8;

            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, Foreground, null, mode);
        }

        /// <summary>
        /// Each pushed transform is counted and popped at the end, so no rotation or stretch
        /// carries over to the next symbol. Scale is pushed after rotate, so it acts on the glyph's
        /// own X axis before the rotation is applied.
        /// </summary>
        protected virtual void Render(DrawingContext drawingContext, SymbolPositionInfo symbolPosition, int imageSize, Point relativePoint, Typeface typeface, double fontScale, bool isVertical)
        {
            var point = new Point(symbolPosition.Position.X + relativePoint.X, symbolPosition.Position.Y + relativePoint.Y);
            int transCount = 0;
            if (symbolPosition.Symbol.SymbolType == SymbolType.Text)
            {
                var formattedText = GetFormattedText(symbolPosition.Symbol.Data, typeface);
                // Vertical text moves down by its layout height and left by Height + OverhangAfter
                // - Extent, then turns 270 degrees about that point.
                if (isVertical)
                {
                    point.Y += symbolPosition.Height;
                    point.X -= (formattedText.Height + formattedText.OverhangAfter - formattedText.Extent);
                    drawingContext.PushTransform(new RotateTransform { Angle = 270, CenterX = point.X, CenterY = point.Y });
                    transCount++;
                }
                if (fontScale != 1)
                {
                    drawingContext.PushTransform(new ScaleTransform { CenterX = point.X, CenterY = point.Y, ScaleX = fontScale, ScaleY = 1 });
                    transCount++;
                }
                drawingContext.DrawText(formattedText, point);

                string text = symbolPosition.Symbol.Data;
                // Is690 matches single characters only, which GetFormattedText shapes at full
                // size, so the underline metrics scaled by GetActualFontSize match the drawn
                // glyph. The line is black whatever Foreground is, stops 1 unit short of each end,
                // is at least 1 thick, and rotates and stretches with the glyph.
                if (Show690Line && Is690(text))
                {
                    var from = new Point(point.X + 1, point.Y + formattedText.Baseline - typeface.UnderlinePosition * GetActualFontSize());
                    var to = new Point(point.X + formattedText.Width - 1, from.Y);
                    var thick = typeface.UnderlineThickness * GetActualFontSize();
                    if (thick < 1)
                        thick = 1;
                    drawingContext.DrawLine(new Pen(System.Windows.Media.Brushes.Black, thick), from, to);
                }
            }
            else
            {
                // In vertical mode, images other than bar codes turn 270 degrees about their
                // horizontal centre; plain images first move down by half their height, while
                // superscripts and subscripts keep the offset from OnRender.
                if (isVertical)
                {
                    if (symbolPosition.Symbol.SymbolType != SymbolType.BarCode)
                    {
                        if (symbolPosition.Symbol.SymbolType != SymbolType.Superscript
                            && symbolPosition.Symbol.SymbolType != SymbolType.Subscript)
                        {
                            point.Y = point.Y + symbolPosition.Height / 2;
                        }
                        transCount++;
                        drawingContext.PushTransform(new RotateTransform { Angle = 270, CenterX = point.X + symbolPosition.Width / 2, CenterY = point.Y });
                    }
                }
                if (fontScale != 1 && symbolPosition.Symbol.SymbolType != SymbolType.BarCode)
                {
                    drawingContext.PushTransform(new ScaleTransform { CenterX = point.X, CenterY = point.Y, ScaleX = fontScale, ScaleY = 1 });
                    transCount++;
                }

                // Images are drawn at their own pixel size from the imageSize bucket; the
                // fontScale stretch comes only from the pushed transform.
                var source = SymbolsManager.GetImageSource(symbolPosition.Symbol, imageSize);

                // A vertical bar code moves right by half its pixel width (integer division, so
                // 101 gives 50), against the left shift that OnRender applies to vertical non-text
                // symbols.
                if(isVertical && symbolPosition.Symbol.SymbolType==SymbolType.BarCode)
                {
                    point.X += source.PixelWidth / 2;
                }

                drawingContext.DrawImage(source, new Rect(point.X, point.Y, source.PixelWidth, source.PixelHeight));
            }

            for (int i = 0; i < transCount; i++)
            {
                drawingContext.Pop();
            }
        }

        /// <summary>
        /// Hook for subclasses that controls the text size, the "A" line height in GetDesireSize
        /// and the underline metrics; image buckets use FontSize directly.
        /// </summary>
        public virtual double GetActualFontSize()
        {
            return FontSize;
        }
        /// <summary>
        /// In horizontal mode, height is the line height of "A" at the actual font size, whatever
        /// the symbol heights. Width is the right edge of the last symbol. Null, empty or
        /// whitespace-only Text gives width 1, and an explicit Width always wins.
        /// </summary>
        public Size GetDesireSize()
        {
            if (TextDirection == TextDirection.Horizontal)
            {
                double totalWidth = Width;
                double totalHeight = Height;
                int defaultWidth = 1;

                var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
                FormattedText formattedText = new FormattedText("A", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, GetActualFontSize(), Foreground);

                totalHeight = formattedText.Height;
                if (!string.IsNullOrWhiteSpace(Text))
                {
                    var symbols = GetSymbolPositions(typeface);
                    if (symbols.Count == 0)
                        totalWidth = defaultWidth;
                    else
                    {
                        var lastSymbol = symbols.Last();
                        // A trailing superscript or subscript counts as the width of "A" rather
                        // than its own, e.g. X = 50 and "A" width 11 give 61.
                        if (lastSymbol.Symbol.SymbolType == SymbolType.Subscript || lastSymbol.Symbol.SymbolType == SymbolType.Superscript)
                        {
                            totalWidth = lastSymbol.Position.X + formattedText.Width;
                        }
                        else
                        {
                            totalWidth = lastSymbol.Position.X + lastSymbol.Width;
                        }
                    }
                }
                else
                {
                    totalWidth = defaultWidth;
                }

                if (double.IsNaN(Width))
                {
                    return new Size(totalWidth, totalHeight);
                }
                else
                {
                    return new Size(Width, totalHeight);
                }
            }
            else
            {
                // In vertical mode, height is the tallest symbol and width is the last symbol's
                // right edge; with no symbols or blank text the size is 1 by 1.
                double totalWidth = Width;
                double totalHeight = Height;
                int defaultWidth = 1;
                int defaultHeight = 1;
                var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
                if (!string.IsNullOrWhiteSpace(Text))
                {
                    var symbols = GetSymbolPositions(typeface);
                    if (symbols.Count == 0)
                    {
                        totalWidth = defaultWidth;
                        totalHeight = defaultHeight;
                    }
                    else
                    {
                        var lastSymbol = symbols.Last();
                        totalWidth = lastSymbol.Position.X + lastSymbol.Width;
                        totalHeight = symbols.Max(s => s.Height);
                    }
                }
                else
                {
                    totalWidth = defaultWidth;
                    totalHeight = defaultHeight;
                }

                if (double.IsNaN(Width))
                {
                    return new Size(totalWidth, totalHeight);
                }
                else
                {
                    return new Size(Width, totalHeight);
                }
            }
        }

        /// <summary>
        /// Clamps the content size to the available space. Any exception from the size calculation
        /// is logged and Control's default measurement is used instead, so a layout pass still
        /// completes.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            try
            {
                var size = GetDesireSize();
                if (size.Width > constraint.Width)
                    size.Width = constraint.Width;
                if (size.Height > constraint.Height)
                    size.Height = constraint.Height;

                return size;
            }
            catch(Exception ex)
            {
                LogUtil.Log(ex, "");
            }

            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// Lays the row out once with zero spacing to get its natural width, then builds it again
        /// either centred (one symbol) or with the spare width shared between the gaps.
        /// </summary>
        public List<SymbolPositionInfo> GetSplitedSymbolPositions(Typeface typeface,double width)
        {
            List<SymbolPositionInfo> symbolPositions = GetSymbolPositions(typeface, space: 0);
            var lastSymbol = symbolPositions.LastOrDefault();
            if (lastSymbol == null)
                return new List<SymbolPositionInfo>();
            double totalWidth = lastSymbol.Position.X + lastSymbol.Width;
            int count = symbolPositions.Count;

            if (count <= 1)
            {
                // Example: width 100 and a symbol 30 wide gives offsetX 35.
                double offsetX = (width - totalWidth) / 2;
                return GetSymbolPositions(typeface, space: 0, offsetX: offsetX);
            }
            else
            {
                // Example: width 100, five symbols totalling 60 gives (100 - 60) / 4 = 10 per gap;
                // a space below 1, including a negative one, becomes 1, so the row then runs past
                // the width.
                double space = (width - totalWidth) / (count - 1);
                if (space < 1)
                    space = 1;

                return GetSymbolPositions(typeface, space: space);
            }
        }

        /// <summary>
        /// Walks the symbols in order with a running offset along X, starting at offsetX or 0,
        /// using CharacterSpacing when space is null. All Y positions stay 0. In vertical mode
        /// width and height swap, so each entry holds the rotated symbol's on-screen extents.
        /// </summary>
        public List<SymbolPositionInfo> GetSymbolPositions(Typeface typeface, double? space=null,double? offsetX=null)
        {
            if (space == null)
                space = CharacterSpacing;

            int imageSize = GetImageSize();
            var list = new List<SymbolPositionInfo>();
            if (string.IsNullOrEmpty(Text))
                return list;

            List<Symbol> symbols = null;
            if (ShowSerialNumber)
            {
                symbols = SymbolsManager.GetSymbolsWithSerialNumber(Text);
            }
            else
            {
                symbols = SymbolsManager.GetSymbols(Text);
            }

            bool isVertical = TextDirection == TextDirection.Vertical;
            double fontScale = FontScale;
            if (symbols != null)
            {
                double offset = 0;
                if(offsetX!=null)
                {
                    offset = offsetX.Value;
                }
                bool isFirstOne = true;
                foreach (var s in symbols)
                {
                    var position = new SymbolPositionInfo();
                    position.Symbol = s;
                    switch (s.SymbolType)
                    {
                        case SymbolType.Text:
                            if (!isFirstOne)
                            {
                                offset += space.Value;
                            }
                            var text = GetFormattedText(s.Data, typeface);
                            if (isVertical)
                            {
                                // Vertical text stores its advance width, scaled, as height and
                                // its ink extent as width; for "6", "9" and "0" the width is
                                // adjusted by the underline position times the actual font size.
                                position.Height = text.WidthIncludingTrailingWhitespace * fontScale;
                                if (Is690(text.Text))
                                {
                                    position.Width = text.Extent - typeface.UnderlinePosition * GetActualFontSize();
                                }
                                else
                                {
                                    position.Width = text.Extent;
                                }
                            }
                            else
                            {
                                position.Width = text.WidthIncludingTrailingWhitespace * fontScale;
                                position.Height = text.Height;
                            }
                            position.Position = new Point(offset, 0);
                            offset += position.Width;
                            break;
                        // Superscripts and subscripts skip CharacterSpacing and are padded by 0.3
                        // of their width before, and after as well in vertical mode, e.g. width 10
                        // at offset 40 is placed at 43 and leaves the offset at 53, or 56 when
                        // vertical.
                        case SymbolType.Superscript:
                        case SymbolType.Subscript:
                            var scriptImage = SymbolsManager.GetImageSource(s, imageSize);
                            if (isVertical)
                            {
                                position.Height = scriptImage.PixelWidth * fontScale;
                                position.Width = scriptImage.PixelHeight;
                            }
                            else
                            {
                                position.Width = scriptImage.PixelWidth * fontScale;
                                position.Height = scriptImage.PixelHeight;
                            }

                            offset += position.Width * 0.3;

                            position.Position = new Point(offset, 0);
                            offset += position.Width;

                            if (isVertical)
                            {
                                offset += position.Width * 0.3;
                            }
                            break;
                        case SymbolType.Image:
                            var image = SymbolsManager.GetImageSource(s, imageSize);
                            if (!isFirstOne)
                            {
                                offset += space.Value;
                            }
                            if (isVertical)
                            {
                                position.Height = image.PixelWidth * fontScale;
                                position.Width = image.PixelHeight;
                            }
                            else
                            {
                                position.Width = image.PixelWidth * fontScale;
                                position.Height = image.PixelHeight;
                            }

                            position.Position = new Point(offset, 0);
                            offset += position.Width;
                            break;
                        case SymbolType.BarCode:
                            // A bar code's width comes from the view model's length at
                            // GetBarCodeFontSize and its height is the image bucket; neither uses
                            // fontScale.
                            BarCodeViewModel vm = new BarCodeViewModel(s as BarCode);
                            vm.FontSize = GetBarCodeFontSize();

                            if (!isFirstOne)
                            {
                                offset += space.Value;
                            }
                            
                            position.Width = vm.GetLength();
                            position.Height = imageSize;

                            position.Position = new Point(offset, 0);
                            offset += position.Width;
                            break;
                        default:
                            if (!isFirstOne)
                            {
                                offset += space.Value;
                            }
                            // Any other symbol type takes a square box of imageSize, with the
                            // width, or the height when vertical, scaled by fontScale.
                            if (isVertical)
                            {
                                position.Height = imageSize * fontScale;
                                position.Width = imageSize;
                            }
                            else
                            {
                                position.Width = imageSize * fontScale;
                                position.Height = imageSize;
                            }
                            position.Position = new Point(offset, 0);
                            offset += position.Width;
                            break;
                    }
                    // Cleared after any symbol type, so the symbol following a leading superscript
                    // still gets the spacing.
                    isFirstOne = false;

                    list.Add(position);
                }
            }

            return list;
        }

        /// <summary>
        /// Exact one-character matches only; a longer string never qualifies.
        /// </summary>
        private bool Is690(string text)
        {
            return text == "6" || text == "9" || text == "0";
        }

        /// <summary>
        /// Base bar code text size is fixed at 6, independent of FontSize.
        /// </summary>
        protected virtual double GetBarCodeFontSize()
        {
            return 6;
        }
        /// <summary>
        /// Returns the largest bucket not above FontSize, or the smallest bucket when FontSize is
        /// below it, e.g. 12 gives 16, 50 gives 48 and 200 gives 112.
        /// </summary>
        protected virtual int GetImageSize()
        {
            double fontSize = FontSize;
            int imageSize = _imageSize.First();
            foreach (var s in _imageSize)
            {
                if (s <= fontSize)
                    imageSize = s;
                else
                    break;
            }

            return imageSize;
        }
    }
}
