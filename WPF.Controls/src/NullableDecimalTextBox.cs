/*
 * Provides a WPF text box that edits an optional double and keeps its Text and the Value
 * dependency property in step. Each text change runs through OnTextChanged. There, IsValidText
 * rejects malformed or out-of-range text and restores the last accepted text, and CheckDigitsCount
 * trims extra decimal places. A parsable, in-range result is then written to Value, and empty text
 * clears it. Setting Value works the other way: OnValueChanged formats the number into Text on the
 * UI thread. The fields _oldText and _oldCaretIndex hold the last accepted text and caret, and the
 * key and mouse handlers record the caret before edits so a rejection can put it back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPF.Controls
{
    /// <summary>
    /// 输入null的小数文本框
    /// </summary>
    public class NullableDecimalTextBox : TextBox
    {
        /// <summary>
        /// Value is nullable, and null shows as empty text. CheckValue validates every assignment,
        /// and OnValueChanged pushes the new number into Text.
        /// </summary>
        public static DependencyProperty ValueProperty
            = DependencyProperty.Register("Value", typeof(double?), typeof(NullableDecimalTextBox)
                , new PropertyMetadata(new PropertyChangedCallback(OnValueChanged)), new ValidateValueCallback(CheckValue));
        /// <summary>
        /// Bounds apply in two places: IsValidText blocks text above MaxValue, or below a negative
        /// MinValue, while typing, and ValidValue keeps Value from being set outside either bound.
        /// </summary>
        public static DependencyProperty MinValueProperty
            = DependencyProperty.Register("MinValue", typeof(double?), typeof(NullableDecimalTextBox), new PropertyMetadata(null));

        public static DependencyProperty MaxValueProperty
            = DependencyProperty.Register("MaxValue", typeof(double?), typeof(NullableDecimalTextBox), new PropertyMetadata(null));

        /// <summary>
        /// When set, LostFocus replaces blank or invalid text with this value.
        /// </summary>
        public static DependencyProperty DefaultValueProperty
            = DependencyProperty.Register("DefaultValue", typeof(double?), typeof(NullableDecimalTextBox), new PropertyMetadata(null));

        /// <summary>
        /// Maximum number of digits after the decimal point, default 10. Zero or less drops the
        /// fractional part entirely (see CheckDigitsCount).
        /// </summary>
        public static DependencyProperty MaxDigitsCountProperty
            = DependencyProperty.Register("MaxDigitsCount", typeof(int), typeof(NullableDecimalTextBox), new PropertyMetadata(10));

        /// <summary>
        /// Overwritten on each Value change with whether either bound is set.
        /// </summary>
        public static DependencyProperty ShowErrorTipProperty
            = DependencyProperty.Register("ShowErrorTip", typeof(bool), typeof(NullableDecimalTextBox), new PropertyMetadata(true));
        /// <summary>
        /// The input method is turned off so characters arrive as plain text input, and pastes are
        /// filtered by OnPasting. Every text change, including those this class makes itself,
        /// reaches OnTextChanged.
        /// </summary>
        public NullableDecimalTextBox()
        {
            LostFocus += NullableDecimalTextBox_LostFocus;
            UndoLimit = 0;
            InputMethod.SetIsInputMethodEnabled(this, false);
            Loaded += NullableDecimalTextBox_Loaded;
            AcceptsReturn = false;
            AcceptsTab = false;
            DataObject.AddPastingHandler(this, OnPasting);
            PreviewMouseLeftButtonUp += NullableDecimalTextBox_PreviewMouseLeftButtonUp;
            TextChanged += NullableDecimalTextBox_TextChanged;
        }

        private void NullableDecimalTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            OnTextChanged();
        }

        private void NullableDecimalTextBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A left click ends with the whole text selected, through SelectAll passed to DelayRun
            // with 10 rather than called directly.
            Utils.UIAction.DelayRun(SelectAll, 10);
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Non-string data is refused outright, and string data must pass the same IsValidText
            // check as typed text. If an exception is thrown before CancelCommand, it is swallowed
            // and the paste goes ahead.
            try
            {
                // 判断是否为字符串类型
                if (e.DataObject.GetDataPresent(typeof(string)))
                {
                    string clipboard = (string)e.DataObject.GetData(typeof(string));
                    // 判断字符串是否包含非浮点格式
                    if (!IsValidText(clipboard))
                        e.CancelCommand();
                }
                else
                {
                    e.CancelCommand();
                }
            }
            catch (Exception)
            {
            }
        }

        private void NullableDecimalTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Refreshes Text from its binding source once the control is loaded.
                var be = GetBindingExpression(TextProperty);
                if (be != null)
                {
                    be.UpdateTarget();
                }
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
        }

        private void NullableDecimalTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Example: with DefaultValue 0 and blank text on leaving, Text becomes "0". Setting
            // Text here runs OnTextChanged again, which writes Value.
            if (DefaultValue.HasValue)
            {
                if (!IsValidText(Text) || string.IsNullOrWhiteSpace(Text))
                {
                    Text = DefaultValue.Value.ToString();
                }
            }
            // OnTextChanged skips value updates while the text ends in '.', so trimming it here
            // lets "12." be committed as 12.
            if (Text != null && Text.EndsWith("."))//失去焦点时删除末尾的小数点
            {
                Text = Text.Substring(0, Text.Length - 1);
            }
        }

        /// <summary>
        /// The setters use SetCurrentValue, which keeps any binding on the property in place
        /// instead of replacing it with a local value.
        /// </summary>
        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set
            {
                SetCurrentValue(ValueProperty, value);
            }
        }

        public int MaxDigitsCount
        {
            get { return (int)GetValue(MaxDigitsCountProperty); }
            set { SetCurrentValue(MaxDigitsCountProperty, value); }
        }

        public double? DefaultValue
        {
            get { return (double?)GetValue(DefaultValueProperty); }
            set { SetCurrentValue(DefaultValueProperty, value); }
        }

        public double? MinValue
        {
            get { return (double?)GetValue(MinValueProperty); }
            set
            {
                SetCurrentValue(MinValueProperty, value);
            }
        }

        public double? MaxValue
        {
            get { return (double?)GetValue(MaxValueProperty); }
            set
            {
                SetCurrentValue(MaxValueProperty, value);
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Space is swallowed before it reaches the text. Other keys record the caret first, so
            // a rejected edit can be rolled back with the caret where it was.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
            else
            {
                _oldCaretIndex = CaretIndex;
            }
            base.OnPreviewKeyDown(e);
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _oldCaretIndex = CaretIndex;
            base.OnMouseLeftButtonDown(e);
        }

        public bool ShowErrorTip { get { return (bool)GetValue(ShowErrorTipProperty); } set { SetCurrentValue(ShowErrorTipProperty, value); } }
        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // Routes the change to the instance method. When called from another thread, it
            // marshals through the dispatcher, because Text may only be set on the thread that
            // owns the control.
            var textBox = sender as NullableDecimalTextBox;
            try
            {
                if (textBox.CheckAccess())
                {
                    textBox.OnValueChanged(args);
                }
                else
                {
                    Utils.LogUtil.Info("跨线程改变控件属性");
                    textBox.Dispatcher.Invoke(new Action(() =>
                    {
                        textBox.OnValueChanged(args);
                    }));
                }
            }
            catch (Exception e)
            {
                Utils.LogUtil.Log(e, "");
            }
        }

        protected virtual void OnValueChanged(DependencyPropertyChangedEventArgs args)
        {
            try
            {
                ShowErrorTip = MaxValue.HasValue || MinValue.HasValue;
                var newValue = Value;
                if (newValue != null)
                {
                    //避免+5E-7
                    string str = newValue.Value.ToString();
                    // ToString can give scientific notation such as 5E-07, and the decimal cast
                    // writes it positionally as 0.0000005. Magnitudes beyond decimal's range make
                    // the cast throw; the catch below logs this and leaves Text unchanged.
                    if (str.Contains("E"))
                    {
                        str = ((decimal)newValue.Value).ToString();
                    }
                    // Setting Text raises TextChanged and re-enters OnTextChanged. Writing back an
                    // equal Value there raises no new change callback, which ends the round trip.
                    Text = str;
                }
                else
                {
                    Text = string.Empty;
                }
            }
            catch (Exception e)
            {
                Utils.LogUtil.Log(e, "");
            }
        }

        private static bool CheckValue(object value)
        {
            // Accepts null and anything whose text form parses as a double. Returning false makes
            // WPF reject the assignment with an exception.
            if (value == null || (string.IsNullOrEmpty(value.ToString()))) return true;

            double valueResult;
            if (double.TryParse(value.ToString(), out valueResult))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inclusive check against both bounds. A null bound is not applied.
        /// </summary>
        private bool ValidValue(double value)
        {
            // 判断最小值
            if (MinValue != null && value < MinValue)
                return false;

            // 判断最大值
            if (MaxValue != null && value > MaxValue)
                return false;

            return true;
        }

        /// <summary>
        /// _oldText is the last text that passed validation, and rejected edits are rolled back to
        /// it. _oldCaretIndex is the caret position to restore with it.
        /// </summary>
        string _oldText = string.Empty;
        int _oldCaretIndex = 0;
        protected void OnTextChanged()
        {
            try
            {
                string newText = Text;
                // 判断字符串是否包含非浮点格式
                if (!IsValidText(newText))
                {
                    // Example: with MaxValue 100, when "15" becomes "150", IsValidText fails and
                    // the box reverts to "15".
                    UpdateText(_oldText);
                }
                else if (CheckDigitsCount(newText))
                {
                    // Only text that passes both checks is remembered here. When CheckDigitsCount
                    // trims, its own Text assignment re-enters this method and records the trimmed
                    // text.
                    _oldText = newText;
                    _oldCaretIndex = CaretIndex;
                }

                //末尾是小数点时不更新值
                if (Text != null && Text.EndsWith("."))
                {
                    return;
                }
                //最小值是负的开始要输入的'-'，不操作;
                if (MinValue < 0 && Text == "-0")
                    return;

                double doubleValue = 0;
                // Text that parses but lies outside the bounds leaves Value as it was, e.g. "3"
                // with MinValue 5, typed on the way to "35". Text that cannot parse yet, such as
                // "-", also leaves Value alone.
                if (double.TryParse(Text, out doubleValue))
                {
                    // 校验当前文本所表示的数值范围是否合法
                    bool isValid = ValidValue(doubleValue);
                    if (isValid)
                    {
                        Value = doubleValue;
                    }
                }
                else if (string.IsNullOrEmpty(Text))
                {
                    Value = null;
                }

                // Pushes Text to its binding source on each pass that reaches this point, rather
                // than waiting for the binding's own update trigger.
                var be = GetBindingExpression(TextProperty);
                if (be != null)
                {
                    be.UpdateSource();
                }
            }
            catch (Exception e)
            {
                Utils.LogUtil.Log(e, "");
            }
        }

        private void UpdateText(string newText)
        {
            // The caret index is copied first because assigning Text re-enters OnTextChanged,
            // which overwrites _oldCaretIndex with the caret position after the reset.
            var oldCaretIndex = _oldCaretIndex;
            this.Text = newText;
            _oldText = newText;
            this.CaretIndex = oldCaretIndex;
            _oldCaretIndex = oldCaretIndex;
        }

        /// <summary>
        /// Example: with MaxDigitsCount 2, "3.14159" has its point at index 1 followed by five
        /// digits. It is cut to Substring(0, 4) = "3.14", and false is returned. With
        /// MaxDigitsCount 0, "3.1" becomes "3".
        /// </summary>
        private bool CheckDigitsCount(string text)
        {
            if (text == null) return true;
            //小数点精度
            var pointIndex = text.IndexOf(".");
            if (pointIndex > 0)
            {
                if (MaxDigitsCount <= 0)
                {
                    var newText = text.Substring(0, pointIndex);
                    UpdateText(newText);
                    return false;
                }
                var count = text.Length - pointIndex - 1;
                if (count > MaxDigitsCount)
                {
                    var newText = text.Substring(0, pointIndex + MaxDigitsCount + 1);
                    UpdateText(newText);
                    return false;
                }
            }
            return true;
        }

        private bool IsValidText(string text)
        {
            // Empty text is allowed so the box can be cleared, which sets Value to null.
            if (string.IsNullOrEmpty(text)) return true;

            //字符串开头不能有空格
            if (text.StartsWith(" ") || text.StartsWith("00") || text.StartsWith("."))
            {
                return false;
            }

            // Appending "0" lets partial input such as "-" or "5e" pass the parse while still
            // being typed; value stays 0 in that case, so the range checks below treat such text
            // as zero.
            string paddedText = text + "0";
            double paddedValue = 0, value = 0;
            //判断小数点是否正确
            if (!double.TryParse(text, out value) && !double.TryParse(paddedText, out paddedValue))
            {
                return false;
            }

            //判断值的大小
            if (MaxValue != null && value > MaxValue.Value)
                return false;

            // With a positive MinValue only the sign is checked, so "3" passes with MinValue 5
            // while digits are still being typed. With a negative MinValue, text below it is
            // blocked at once. A leading '-' is refused whenever MinValue is zero or positive.
            if (MinValue != null && MinValue.Value > 0 && value < 0)
                return false;
            if (MinValue != null && MinValue.Value < 0 && value < MinValue.Value)
                return false;
            if (MinValue != null && MinValue.Value == 0 && value < 0)
                return false;
            if (MinValue != null && MinValue.Value >= 0 && text.StartsWith("-"))
                return false;
            return true;
        }
    }
}
