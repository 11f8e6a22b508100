/*
 * Extends TextBox with a caret drawn by a template element named CustomCaret, which is moved to
 * the text caret position and blinked by a background thread. OnApplyTemplate finds the element
 * and applies CaretStyle to it. Gaining focus, or loading while focused, starts a new blink
 * thread. Losing focus or unloading clears the flag and the thread reference so the running loop
 * exits. The thread does its work on the UI thread through Dispatcher.Invoke every 100
 * milliseconds.
 */
namespace WPF.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Threading;

    /// <summary>
    /// TextBox的重构，加入一些新特性。plus!
    /// </summary>
    public class CustomTextBox : TextBox
    {
        /// <summary>
        /// 插入符号的样式
        /// </summary>
        public static readonly DependencyProperty CaretStyleProperty =
            DependencyProperty.Register("CaretStyle", typeof(Style), typeof(CustomTextBox), new PropertyMetadata(null, OnCaretStyleChanged));


       
        static CustomTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomTextBox), new FrameworkPropertyMetadata(typeof(CustomTextBox)));
        }

        /// <summary>
        /// 插入符号的样式
        /// </summary>
        public Style CaretStyle
        {
            get { return (Style)GetValue(CaretStyleProperty); }
            set { SetCurrentValue(CaretStyleProperty, value); }
        }
       
        /// <summary>
        /// Applies the new style directly to the caret element once the template has supplied it;
        /// before that, OnApplyTemplate picks up the current CaretStyle.
        /// </summary>
        private static void OnCaretStyleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var d = sender as CustomTextBox;
            if (d._customCaret != null)
            {
                d._customCaret.Style = args.NewValue as Style;
            }
        }

        private bool _showCaret = false;

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public CustomTextBox():base()
        {
            //获得焦点后显示插入符号
            this.LostFocus += new RoutedEventHandler(this.CustomTextBox_LostFocus);
            this.GotFocus += new RoutedEventHandler(this.CustomTextBox_GotFocus);
            // Leaving the tree stops the blinking; coming back with focus starts it again.
            this.Unloaded += new RoutedEventHandler(this.CustomTextBox_LostFocus);
            this.Loaded += new RoutedEventHandler(this.CustomTextBox_Loaded);

        }


        /// <summary>
        /// Does nothing when the template has no CustomCaret. Each call starts a fresh thread and
        /// stores it in _caretThread, so any earlier loop sees it is no longer current and stops.
        /// </summary>
        private void CustomTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (_customCaret != null)
            {
                _customCaret.Visibility = Visibility.Visible;
                _showCaret = true;
                MoveCustomCaret();
                _caretThread = new Thread(UpdateCaret);
                // As a background thread, it does not keep the process alive at shutdown.
                _caretThread.IsBackground = true;
                _caretThread.Start();
            }
        }

        private void CustomTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus can arrive before loading, when _customCaret may still be null; this starts
            // blinking in that case.
            if (this.IsFocused)
            {
                CustomTextBox_GotFocus(sender, e);
            }
        }

        /// <summary>
        /// 控制闪烁
        /// </summary>
        private void UpdateCaret()
        {
            int i = 1;
            // Runs until focus is lost or a newer thread replaces this one. Invoke blocks this
            // thread until the UI thread has run the tick.
            while (_showCaret && _caretThread == Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            // Visibility toggles every fifth 100 ms tick. Starting from 1, the
                            // first toggle comes on the fifth pass; i then resets to 0 and the
                            // increment makes it 1, so later toggles come five ticks, about half a
                            // second, apart.
                            if (i >= 5)
                            {
                                i = 0;
                                if (_customCaret.Visibility == Visibility.Visible)
                                {
                                    _customCaret.Visibility = Visibility.Hidden;
                                }
                                else
                                {
                                    _customCaret.Visibility = Visibility.Visible;
                                   

                                }
                            }
                            // While visible, the caret is repositioned on every tick, so it
                            // follows typing and caret moves.
                            if (_customCaret.Visibility == Visibility.Visible)
                            {
                                MoveCustomCaret();
                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.LogUtil.Log(ex);
                        }
                        

                    }), null);
                Thread.Sleep(100);
                i++;
            }
        }
        private Thread _caretThread;

        private FrameworkElement _customCaret;
        private void CustomTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_customCaret != null)
            {
                try
                {
                    // Clearing the flag and the thread lets the loop stop.
                    _showCaret = false;
                    _customCaret.Visibility = Visibility.Hidden;
                    if (_caretThread != null)
                    {
                        _caretThread = null;

                    }
                }
                catch (Exception ex)
                {
                   Utils.LogUtil.Log(ex);
                }
            }
        }

        /// <summary>
        /// 移动插入符号
        /// </summary>
        private void MoveCustomCaret()
        {
            // Canvas.Left and Canvas.Top position the element only when its parent is a Canvas.
            // Infinite values, as in an empty Rect, are skipped so the last position stays.
            var rect = GetRectFromCharacterIndex(this.CaretIndex);
            var point = rect.Location;
            if (!double.IsInfinity(point.X))
            {
                Canvas.SetLeft(_customCaret, point.X);
            }
            if (!double.IsInfinity(point.Y))
            {
                Canvas.SetTop(_customCaret, point.Y);
            }
            var height = rect.Height;
            if (!double.IsInfinity(height))
            {
                _customCaret.Height = height;
            }

        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Looks up the caret by name in the template; if there is no such element, all caret
            // handling is skipped.
            _customCaret = Template.FindName("CustomCaret", this) as FrameworkElement;
            if (_customCaret != null)
            {
                _customCaret.Style = CaretStyle;
            }

        }

    }
}
