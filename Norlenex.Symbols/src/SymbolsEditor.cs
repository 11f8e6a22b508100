/*
 * Edits a one-line sequence of symbols in a RichTextBox and keeps the bound Text string and the
 * document in step in both directions. Setting Text or Show690Line calls Render, which parses the
 * string into Symbol objects and rebuilds a single paragraph of tagged runs and inline containers
 * through InsertSymbol. User edits go the other way. Typing and pasting are intercepted, parsed by
 * InputText and inserted with a pixel-width check. OnUpdateText then rebuilds Text from the
 * document's tags through GetActualText, while _isUpdating stops Render from running. A static
 * list of live editors lets each editor see whether another row already holds a serial number, and
 * that answer changes both parsing and width measurement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;
using System.ComponentModel;
using Utils;
using TubeMarking.Models;
using System.Windows.Input;
using System.Threading;
using WPF.Windows;
using System.Windows.Media;

namespace Norlenex.Symbols
{
    public class SymbolsEditor : RichTextBox
    {
        /// <summary>
        /// Set while the editor writes Text from its own document, and while Render runs.
        /// OnTextChanged's Render then returns at once instead of rebuilding the document under the
        /// caret or re-entering itself.
        /// </summary>
        bool _isUpdating = false;
        /// <summary>
        /// When true, every length-limit message box is suppressed; the checks and refusals
        /// themselves still happen.
        /// </summary>
        bool _isImport = false;

        /// <summary>
        /// Runs the parameterless CheckTextLength after any change to the limit or to a measuring
        /// setting.
        /// </summary>
        LazyBackgroundWorker _checkTextLengthWorker;

        #region Controls Layout
        /// <summary>
        /// Editors are kept here from construction and while loaded, so the single serial number
        /// per job can be enforced across rows. An unloaded editor leaves the list, so a closed row
        /// no longer blocks the serial number in others.
        /// </summary>
        static List<SymbolsEditor> _editors = new List<SymbolsEditor>();
        #endregion

        /// <summary>
        /// Clipboard format name under which OnCopying stores the symbol encoding; OnPasting
        /// prefers it over plain text, so symbols copied from an editor are rebuilt on paste.
        /// </summary>
        private static readonly string NorlenexTubeTextFormat = "NorlenexTubeText";

        #region Dependency Properties
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(SymbolsEditor)
            , new PropertyMetadata(false, new PropertyChangedCallback(OnIsSelectedChanged)));

        /// <summary>
        /// Symbol-encoded content: Symbol.GetText for containers and raw text for runs. Binds
        /// two-way and pushes to the source on each change; OnTextChanged re-renders unless the
        /// editor itself is writing the value.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(SymbolsEditor)
            , new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                new PropertyChangedCallback(OnTextChanged),null,true,System.Windows.Data.UpdateSourceTrigger.PropertyChanged));

        /// <summary>
        /// Maximum width as returned by SymbolsViewer.GetDesireSize; null turns off every length
        /// check.
        /// </summary>
        public static readonly DependencyProperty MaxContentLengthProperty =
            DependencyProperty.Register("MaxContentLength", typeof(double?), typeof(SymbolsEditor)
            , new PropertyMetadata(null, new PropertyChangedCallback(OnMaxContentLengthChanged)));

        /// <summary>
        /// Re-renders on change, because this flag decides whether the digits 6, 9 and 0 are drawn
        /// as underlined blocks.
        /// </summary>
        public static readonly DependencyProperty Show690LineProperty =
            DependencyProperty.Register("Show690Line", typeof(bool), typeof(SymbolsEditor)
            , new PropertyMetadata(false, new PropertyChangedCallback(OnTextChanged)));

        /// <summary>
        /// UseSmallFontSize and the Virtual* properties only feed the width measurement, so a
        /// change re-runs the length check rather than re-rendering.
        /// </summary>
        public static readonly DependencyProperty UseSmallFontSizeProperty =
            DependencyProperty.Register("UseSmallFontSize", typeof(bool), typeof(SymbolsEditor)
            , new PropertyMetadata(true, new PropertyChangedCallback(OnMaxContentLengthChanged)));

        public static readonly DependencyProperty VirtualFontSizeProperty =
            DependencyProperty.Register("VirtualFontSize", typeof(double), typeof(SymbolsEditor)
            , new PropertyMetadata(12.0, new PropertyChangedCallback(OnMaxContentLengthChanged)));

        public static readonly DependencyProperty VirtualFontScaleProperty =
            DependencyProperty.Register("VirtualFontScale", typeof(double), typeof(SymbolsEditor)
            , new PropertyMetadata(1.0, new PropertyChangedCallback(OnMaxContentLengthChanged)));

        public static readonly DependencyProperty VirtualTextDirectionProperty =
            DependencyProperty.Register("VirtualTextDirection", typeof(TextDirection), typeof(SymbolsEditor)
            , new PropertyMetadata(TextDirection.LeftToRight, new PropertyChangedCallback(OnMaxContentLengthChanged)));

        public static readonly DependencyProperty VirtualCharspacingProperty =
            DependencyProperty.Register("VirtualCharspacing", typeof(double), typeof(SymbolsEditor)
            , new PropertyMetadata(1.0, new PropertyChangedCallback(OnMaxContentLengthChanged)));
        #endregion

        #region Constructor
        public SymbolsEditor()
        {
            // Takes UseSmallFontSize from two levels up the editor's own logical tree, read again
            // each time the editor is loaded, so the editor must sit inside a parent whose parent
            // exposes that property; otherwise the default true stays.
            System.Windows.Data.Binding useSmallFontSizeBinding = new System.Windows.Data.Binding()
            {
                Path = new System.Windows.PropertyPath("Parent.Parent.UseSmallFontSize"),
                RelativeSource = System.Windows.Data.RelativeSource.Self,
                Mode = System.Windows.Data.BindingMode.OneWay
            };
            this.SetBinding(UseSmallFontSizeProperty, useSmallFontSizeBinding);
            _checkTextLengthWorker = new LazyBackgroundWorker(CheckTextLength);
            IsTabStop = true;
            AcceptsReturn = false;
            AutoWordSelection = false;
            // A very wide page lets content up to that width stay on one line instead of wrapping.
            Document.PageWidth = 10240;
            IsDocumentEnabled = true;
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;          
            // Copy and paste go through OnCopying and OnPasting, so symbol containers are carried
            // as their encoded text.
            System.Windows.DataObject.AddPastingHandler(this, OnPasting);
            System.Windows.DataObject.AddCopyingHandler(this, OnCopying);

            PreviewTextInput += new TextCompositionEventHandler(SymbolsEditor_PreviewTextInput);
            PreviewKeyDown += new KeyEventHandler(SymbolsEditor_PreviewKeyDown);
            DataContextChanged += new DependencyPropertyChangedEventHandler(SymbolsEditor_DataContextChanged);
            KeyUp += new KeyEventHandler(SymbolsEditor_KeyUp);
            PreviewMouseUp += new MouseButtonEventHandler(SymbolsEditor_PreviewMouseUp);
            // Registered here as well as in Loaded, so an editor counts in serial-number checks
            // before its first load.
            _editors.Add(this);
            GotFocus += new RoutedEventHandler(SymbolsEditor_GotFocus);
            Loaded += new RoutedEventHandler(SymbolsEditor_Loaded);
            Unloaded += new RoutedEventHandler(SymbolsEditor_Unloaded);
        }

        void SymbolsEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // Re-adds an editor that was unloaded and loaded again; the Contains check keeps the
            // constructor's entry from being duplicated.
            if (!_editors.Contains(this))
            {
                _editors.Add(this);
            }
            GetBindingExpression(UseSmallFontSizeProperty).UpdateTarget();
        }

        void SymbolsEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            _editors.Remove(this);
        }

        void SymbolsEditor_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Puts the caret after the last symbol on focus; any exception is swallowed.
                Selection.Select(Document.ContentEnd, Document.ContentEnd);
            }
            catch (Exception)
            {

                
            }
        }

        /// <summary>
        /// Editor whose length-limit messages are suppressed through _isImport; everything else
        /// matches the default constructor.
        /// </summary>
        public SymbolsEditor(bool isImport)
            : this()
        {
            _isImport = isImport;
        }

        void SymbolsEditor_KeyUp(object sender, KeyEventArgs e)
        {
            // Deletions are synced at once rather than through OnUpdateText. Text is rebuilt from
            // the document and HasSerialNumber is re-derived, so deleting the SN container frees
            // the serial number for other rows immediately. _isUpdating keeps the Text change from
            // re-rendering.
            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                _isUpdating = true;
                Text = GetActualText();
                HasSerialNumber = GetSymbols().Exists(s => s.SymbolType == SymbolType.SerialNumber);
                _isUpdating = false;
            }
            else if (e.Key == Key.Z || e.Key == Key.Y || e.Key == Key.V || e.Key == Key.X)
            {
                OnUpdateText(Text);
            }
        }

        void SymbolsEditor_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        #region Properties

        public double VirtualCharspacing
        {
            get
            {
                return (double)GetValue(VirtualCharspacingProperty);
            }
            set
            {
                SetCurrentValue(VirtualCharspacingProperty, value);
            }
        }

        public TextDirection VirtualTextDirection
        {
            get
            {
                return (TextDirection)GetValue(VirtualTextDirectionProperty);
            }
            set
            {
                SetCurrentValue(VirtualTextDirectionProperty, value);
            }
        }

        public double VirtualFontScale
        {
            get
            {
                return (double)GetValue(VirtualFontScaleProperty);
            }
            set
            {
                SetCurrentValue(VirtualFontScaleProperty, value);
            }
        }

        public double VirtualFontSize
        {
            get
            {
                return (double)GetValue(VirtualFontSizeProperty);
            }
            set
            {
                SetCurrentValue(VirtualFontSizeProperty, value);
            }
        }

        public double? MaxContentLength
        {
            get
            {
                return (double?)GetValue(MaxContentLengthProperty);
            }
            set
            {
                SetCurrentValue(MaxContentLengthProperty, value);
            }
        }

        public bool Show690Line
        {
            get
            {
                return (bool)GetValue(Show690LineProperty);
            }
            set
            {
                SetCurrentValue(Show690LineProperty, value);
            }
        }


        public bool UseSmallFontSize
        {
            get
            {
                return (bool)GetValue(UseSmallFontSizeProperty);
            }
            set
            {
                SetCurrentValue(UseSmallFontSizeProperty, value);
            }
        }

        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                SetCurrentValue(IsSelectedProperty, value);
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetCurrentValue(TextProperty, value);
               
            }
        }

        /// <summary>
        /// Shared callback for MaxContentLength, UseSmallFontSize and the Virtual* settings; the
        /// measurement itself runs through the worker.
        /// </summary>
        private static void OnMaxContentLengthChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var editor = sender as SymbolsEditor;
            editor._checkTextLengthWorker.Run();
        }

        /// <summary>
        /// Worker body: waits 100 ms, then runs the check through the Dispatcher, because Text is a
        /// dependency property of this element and the measuring viewer is a UI element. A message
        /// is shown if the current Text is too wide.
        /// </summary>
        void CheckTextLength()
        {
            Thread.Sleep(100);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                    if (!CheckTextLength(Text))
                    {
                        if (!_isImport)
                            CustomMessageBox.ShowSingleMessageBox("Paragraph.Length", ResourceUtil.GetString("Paragraph.Tip.LengthOutOfLimit"));
                    }
            }));

        }

        /// <summary>
        /// Returns true when there is no DataContext, no limit or no text; otherwise it measures
        /// the text and compares it with MaxContentLength. Serial-number markup is measured as a
        /// serial number only when no other row holds one, matching how GetSymbols parses it.
        /// </summary>
        public bool CheckTextLength(string text)
        {
            if (DataContext != null && MaxContentLength != null && !String.IsNullOrEmpty(text))
            {
                var length = GetTextPixLength(text, !SerialNumberExistedInOtherRow());
                return length <= MaxContentLength.Value;
            }
            return true;
        }

        /// <summary>
        /// Concatenates each symbol's GetMaxLengthText, lays the result out in a detached
        /// SymbolsViewer set up with the Virtual* settings, and returns its desired width. A null
        /// or empty list yields 0.
        /// </summary>
        double GetTextPixLength(List<Symbol> symbols)
        {
            if (symbols == null || symbols.Count <= 0)
                return 0;
            String originText = "";
            foreach (var symbol in symbols)
            {
                originText += symbol.GetMaxLengthText();
            }
            var viewer = new SymbolsViewer()
            {         
                Text = originText,
                CharacterSpacing = VirtualCharspacing,
                FontScale = VirtualFontScale,
                FontSize = VirtualFontSize,
                FontFamily = FontFamily,
                TextDirection = VirtualTextDirection,
                UseSmallFontSize = UseSmallFontSize

            };
            viewer.RefreshLayout();
            return viewer.GetDesireSize().Width;
        }

        /// <summary>
        /// Parses text the way GetSymbols does, but with the serial-number choice passed in, then
        /// measures the result.
        /// </summary>
        double GetTextPixLength(string text,bool isSerialNumberEnabled)
        {
            List<Symbol> symbols = null;
            if (isSerialNumberEnabled)
            {
                symbols = SymbolsManager.GetSymbolsWithSerialNumber(text);
            }
            else
            {
                symbols = SymbolsManager.GetSymbols(text);
            }
            return GetTextPixLength(symbols);
        }

        /// <summary>
        /// Measures one symbol on its own for InsertSymbol's projected width.
        /// </summary>
        double GetTextPixLength(Symbol symbol)
        {
            var originText = symbol.GetMaxLengthText();
            var viewer = new SymbolsViewer()
            {
                Text = originText,
                CharacterSpacing = VirtualCharspacing,
                FontScale = VirtualFontScale,
                FontSize = VirtualFontSize,
                FontFamily = FontFamily,
                TextDirection = VirtualTextDirection
            };
            viewer.RefreshLayout();
            return viewer.GetDesireSize().Width;
        }

        private static void OnIsSelectedChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Whether this editor's document contains a serial-number symbol; other editors read it
        /// through SerialNumberExistedInOtherRow. InsertSymbol sets it, Render clears it first, and
        /// it is re-derived after edits.
        /// </summary>
        protected bool HasSerialNumber { get; set; }
        #endregion

        #region
        private static void OnTextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            SymbolsEditor editor = sender as SymbolsEditor;
            editor.Render();
        }

        /// <summary>
        /// Moves the OnInsertSymbol subscription from the old view model to the new one; removing
        /// before adding keeps a repeated assignment from subscribing twice.
        /// </summary>
        void SymbolsEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ISymbolEditorVM editorVM = e.OldValue as ISymbolEditorVM;
            if (editorVM != null)
                editorVM.OnInsertSymbol -= OnInsertSymbol;
            ISymbolEditorVM vm = e.NewValue as ISymbolEditorVM;
            if (vm != null)
            {
                vm.OnInsertSymbol -= OnInsertSymbol;
                vm.OnInsertSymbol += OnInsertSymbol;
                // After a short delay, warns if the Text brought in with the new context already
                // exceeds the limit.
                UIAction.DelayRun(() =>
                    {
                        if (DataContext != null && !String.IsNullOrEmpty(Text)
                        && !CheckTextLength(Text))
                        {
                            if (!_isImport)
                                CustomMessageBox.ShowSingleMessageBox("Paragraph.Length", ResourceUtil.GetString("Paragraph.Tip.LengthOutOfLimit"));
                        }
                    }, 10);
            }
        }

        /// <summary>
        /// Inserts a symbol requested by the view model at the selection end, with the length
        /// check. A refused symbol leaves the document and Text unchanged; otherwise the caret
        /// moves past the symbol and Text is resynced.
        /// </summary>
        void OnInsertSymbol(object sender, Symbol symbol)
        {
            var oldText = Text;
            var newPointer = InsertSymbol(GetSymbols(), symbol, Selection.End,true);
            if (newPointer == null)
                return;
            CaretPosition = newPointer;
            OnUpdateText(oldText);
        }

        /// <summary>
        /// Creates the inline for one symbol at textPointer and returns the pointer just after it,
        /// or null when checkLength is set and the symbol would not fit. Each inline carries the
        /// Symbol in its Tag, which GetActualText and OnCopying read back.
        /// </summary>
        protected virtual TextPointer InsertSymbol(List<Symbol> currentSymbols, Symbol symbol, TextPointer textPointer,bool checkLength = false)
        {
            if (checkLength && MaxContentLength != null)
            {
                // Projected width is current width plus symbol width plus one character spacing,
                // for example 100 + 12 + 1 = 113, which a MaxContentLength of 110 refuses.
                var expectLength = GetTextPixLength(currentSymbols) + GetTextPixLength(symbol) + VirtualCharspacing;

                if (expectLength > MaxContentLength)
                {
                    UIAction.DelayRun(() =>
                    {
                        if (!_isImport)
                            CustomMessageBox.ShowSingleMessageBox("Paragraph.Length", ResourceUtil.GetString("Paragraph.Tip.LengthOutOfLimit"));
                    }, 10);
                    // Null tells InputText to stop inserting the rest of a typed or pasted string.
                    return null;
                }
            }
            var imageSize = GetImageSize();
            if (symbol.SymbolType == SymbolType.Text)
            {
                // With Show690Line, the digits 6, 9 and 0 become underlined TextBlocks with 2-unit
                // side margins. Any other text goes into a Run, whose Text GetActualText reads
                // directly.
                if (Show690Line && (symbol.Data == "6" || symbol.Data == "9" || symbol.Data == "0"))
                {
                    var textBlock = new TextBlock() { Text = symbol.Data, Margin = new Thickness(2, 0, 2, 0) };
                    textBlock.FontSize = FontSize;
                    textBlock.FontFamily = FontFamily;
                    textBlock.TextDecorations.Add(TextDecorations.Underline);
                    var container = new InlineUIContainer(textBlock, textPointer);
                    container.Tag = symbol;
                    textPointer = container.ContentEnd;
                }
                else
                {
                    var run = new Run(symbol.Data, textPointer);
                    run.Tag = symbol;
                    textPointer = run.ContentEnd;
                }
              
            }
            else if (symbol.SymbolType == SymbolType.SerialNumber)
            {
                // Shows the serial number as an underlined "SN" placeholder. Data needs at least
                // three '='-separated parts, and the first three form the tooltip joined by '|';
                // for example, "a=b=c" gives "a|b|c".
                HasSerialNumber = true;
                var block = new TextBlock() { Text = "SN"};
                block.TextDecorations.Add(TextDecorations.Underline);
                
                var container = new InlineUIContainer(block, textPointer);
                var rawData = symbol.Data.Split('=');
                container.ToolTip = String.Format("{0}|{1}|{2}", rawData[0], rawData[1], rawData[2]);
                container.Tag = symbol;
                textPointer = container.ContentEnd;
            }
            else if (symbol.SymbolType == SymbolType.Subscript || symbol.SymbolType == SymbolType.Superscript)
            {
                // Sub- and superscripts use a size-24 image inside a border 20 high and two units
                // wider than the image. The image aligns to the border's bottom for a subscript,
                // or to its top with a 2-unit top margin for a superscript.
                var supScriptImageSize = 24;
                var imageSource = SymbolsManager.GetImageSource(symbol, supScriptImageSize);
                var image = new System.Windows.Controls.Image() { Source = imageSource,Stretch = Stretch.None };
                var border = new Border() { Width = imageSource.PixelWidth + 2, Height = 20 };
                border.Child = image;
                if (symbol.SymbolType == SymbolType.Subscript)
                {
                    image.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                }
                else
                {
                    image.Margin = new Thickness(0, 2, 0, 0);
                    image.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                }
                var container = new InlineUIContainer(border, textPointer);
                container.Tag = symbol;
                textPointer = container.ContentEnd;
            }
            else
            {
                // Other symbols become images of height GetImageSize, with width taken from the
                // source and a -4 bottom margin.
                var image = new System.Windows.Controls.Image()
                {
                    Source = SymbolsManager.GetImageSource(symbol, imageSize),
                    Height = imageSize
                };
                image.Width = image.Source.Width;
                var container = new InlineUIContainer(image, textPointer);
                container.Tag = symbol;
                image.Margin = new Thickness(0, 0, 0, -4);
                textPointer = container.ContentEnd;
            }
            return textPointer;
        }


        void SymbolsEditor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return is swallowed, keeping content on one line; a space is refused when appending
            // it to Text would exceed the limit.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
            else if (e.Key == Key.Space)
            {
                var text = Text + " ";
                if (!CheckTextLength(text))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Takes over all typed text. The text is inserted symbol by symbol through InputText, and
        /// the event is marked handled so the RichTextBox never inserts it itself.
        /// </summary>
        void SymbolsEditor_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Handled)
                return;
            var oldText = Text;
            var composition = e.TextComposition as FrameworkRichTextComposition;
            if (composition != null)
            {
                // For a composition, the result text already placed in the run is deleted first,
                // so it is not inserted twice.
                composition.ResultStart.DeleteTextInRun(composition.ResultLength);
                InputText(e.Text, composition.ResultStart);
            }
            else
            {
                if (Selection != null)
                {
                    // Typed text replaces any current selection.
                    Selection.Text = string.Empty;
                    InputText(e.Text, Selection.End);
                }
                else
                {
                    InputText(e.Text, Document.ContentEnd);
                }
            }
            OnUpdateText(oldText);
            e.Handled = true;
        }

        /// <summary>
        /// Rebuilds Text from the document after a short delay and writes nothing when the result
        /// equals oldText. _isUpdating blocks the Render that the write would trigger, so the
        /// document built by the edit is kept.
        /// </summary>
        void OnUpdateText(string oldText)
        {
            UIAction.DelayRun(() =>
                {
                    var actualText = GetActualText();
                    if (actualText == oldText)
                        return;
                    _isUpdating = true;
                    Text = actualText;
                    HasSerialNumber = GetSymbols(Text).Exists(s => s.SymbolType == SymbolType.SerialNumber);
                    _isUpdating = false;
                }, 1);
        }

        /// <summary>
        /// Serializes the document back to the Text encoding in paragraph order: tagged containers
        /// give Symbol.GetText() and runs give their raw text. Untagged containers and
        /// non-paragraph blocks add nothing.
        /// </summary>
        protected string GetActualText()
        {
            var sb = new StringBuilder();
            var blocks = Document.Blocks.ToList();
            foreach (var block in blocks)
            {
                if (block is Paragraph)
                {
                    var paragraph = block as Paragraph;
                    var inlines = paragraph.Inlines.ToList();
                    foreach (var inline in inlines)
                    {
                        if (inline is InlineUIContainer)
                        {
                            var ic = inline as InlineUIContainer;
                            var symbol = ic.Tag as Symbol;
                            if (symbol == null)
                                continue;

                            sb.Append(symbol.GetText());
                        }
                        else if (inline is Run)
                        {
                            var run = inline as Run;
                            sb.Append(run.Text);
                        }
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Copies selected inlines of the first paragraph only. Inlines are skipped until one
        /// starts inside the selection, and after that the first inline whose end falls outside the
        /// selection stops the copy.
        /// </summary>
        protected virtual void OnCopying(object sender, DataObjectCopyingEventArgs args)
        {
            var symbolText = new StringBuilder();
            var plainText = new StringBuilder();
            var paragraph = Document.Blocks.FirstBlock as Paragraph;
            if (paragraph == null)
                return;
            var inlines = paragraph.Inlines.ToList();
            bool isFirst = true;
            for (int i = 0; i < inlines.Count; i++)
            {
                var inline = inlines[i];
                if (isFirst)
                {
                    if (!Selection.Contains(inline.ContentStart))
                        continue;
                }
                else
                {
                    if (!Selection.Contains(inline.ContentEnd))
                        break;
                }
                isFirst = false;
                if (inline is InlineUIContainer)
                {
                    var ic = inline as InlineUIContainer;
                    var symbol = ic.Tag as Symbol;
                    symbolText.Append(symbol.GetText());
                    if (symbol.SymbolType == SymbolType.Text)
                    {
                        plainText.Append(symbol.Data);
                    }
                }
                else if (inline is Run)
                {
                    var run = inline as Run;
                    symbolText.Append(run.Text);
                    plainText.Append(run.Text);
                }
            }
            // Two formats are written: the symbol encoding for pasting into an editor, and plain
            // text made only of runs and Text symbols' data.
            args.DataObject.SetData(NorlenexTubeTextFormat, symbolText.ToString());
            args.DataObject.SetData(DataFormats.UnicodeText, plainText.ToString());
            args.Handled = true;
        }

        /// <summary>
        /// Replaces the default paste. It takes the symbol format if present, otherwise Unicode
        /// text, otherwise plain text, and inserts it through InputText at the selection. The
        /// built-in command is cancelled in every case, and empty or whitespace-only data inserts
        /// nothing.
        /// </summary>
        protected virtual void OnPasting(object sender, DataObjectPastingEventArgs args)
        {
            var oldText = Text;
            var formats = args.DataObject.GetFormats();

            string text = "";
            if (formats.Contains(NorlenexTubeTextFormat))
                text = args.DataObject.GetData(NorlenexTubeTextFormat) as string;
            else if (formats.Contains(DataFormats.UnicodeText))
            {
                text = args.DataObject.GetData(DataFormats.UnicodeText) as string;
            }
            else if (formats.Contains(DataFormats.Text))
                text = args.DataObject.GetData(DataFormats.Text) as string;
            if (!String.IsNullOrWhiteSpace(text))
            {
                if (Selection != null)
                {
                    Selection.Text = "";
                }
                InputText(text, Selection.End);
            }
            args.Handled = true;
            args.CancelCommand();
            OnUpdateText(oldText);
        }



        protected static void OnVisualChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            SymbolsEditor editor = sender as SymbolsEditor;
            editor.Render();
        }

        /// <summary>
        /// Fixed height used for ordinary symbol images in InsertSymbol.
        /// </summary>
        public int GetImageSize()
        {
            return 24;
        }
        #endregion

        /// <summary>
        /// True when any other registered editor holds a serial number; the editor itself is
        /// skipped, so its own serial number never counts against it.
        /// </summary>
        private bool SerialNumberExistedInOtherRow()
        {
            foreach (var editor in _editors)
            {
                if (editor == this)
                    continue;
                if (editor.HasSerialNumber)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when this editor or any other already holds a serial number; InputText uses it to
        /// drop an incoming one.
        /// </summary>
        private bool IsSerialNumberExisted()
        {
            return SerialNumberExistedInOtherRow() || HasSerialNumber;
        }

        /// <summary>
        /// GetSymbolsWithSerialNumber is used only while no other live editor holds a serial
        /// number. This editor's own serial number does not count, so re-parsing its own Text keeps
        /// it.
        /// </summary>
        public List<Symbol> GetSymbols(String text)
        {
            List<Symbol> newSymbols;
            if (!SerialNumberExistedInOtherRow())
            {
                newSymbols = SymbolsManager.GetSymbolsWithSerialNumber(text);
            }
            else
            {
                newSymbols = SymbolsManager.GetSymbols(text);
            }
            return newSymbols;
        }

        public List<Symbol> GetSymbols()
        {
            return GetSymbols(GetActualText());
        }

        /// <summary>
        /// Inserts parsed text at textPointer with the length check, advancing after each symbol
        /// and stopping at the first refused one, then puts the caret at the last insertion point.
        /// If this or another row already has a serial number, the first serial number in the new
        /// text is dropped.
        /// </summary>
        void InputText(String text, TextPointer textPointer)
        {
            var newSymbols = SymbolsManager.GetSymbolsWithSerialNumber(text);
            if (IsSerialNumberExisted())
            {
                var first = newSymbols.FirstOrDefault(s => s.SymbolType == SymbolType.SerialNumber);
                if (first != null)
                {
                    newSymbols.Remove(first);
                }
            }

            List<Symbol> currentSymbols = GetSymbols();

            foreach (var symbol in newSymbols)
            {
                var newPointer = InsertSymbol(currentSymbols, symbol, textPointer, true);
                // Keeps the running list in step, so the next symbol is measured against
                // everything inserted before it.
                currentSymbols.Add(symbol);
                if (newPointer == null)
                {
                    break;
                }
                textPointer = newPointer;
            }
            CaretPosition = textPointer;
        }

        /// <summary>
        /// Rebuilds the document from Text: clears it, adds a single paragraph and inserts every
        /// parsed symbol. HasSerialNumber is reset first, so only a serial number present in Text
        /// sets it again. Exceptions are logged, and _isUpdating is released in every case.
        /// </summary>
        void Render()
        {
            // Skips rebuilding when the editor set Text itself or when Render is already running.
            if (_isUpdating)
                return;
            _isUpdating = true;
            try
            {
                var text = Text;
                List<Symbol> symbols = GetSymbols(text);
                Document.Blocks.Clear();
                var paragraph = new Paragraph();
                Document.Blocks.Add(paragraph);
                // Null Text ends here with the document holding only an empty paragraph.
                if (text == null)
                    return;
                TextPointer textPointer = Document.ContentEnd;
                List<Symbol> currentSymbols = new List<Symbol>();
                HasSerialNumber = false;
                foreach (var symbol in symbols)
                {
                    // Without checkLength, InsertSymbol does not refuse, so Text over the limit is
                    // still shown in full.
                    var newPointer = InsertSymbol(currentSymbols, symbol, textPointer);
                    currentSymbols.Add(symbol);
                    if (newPointer == null)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
            finally
            {
                _isUpdating = false;
            }
        }
    }
}
