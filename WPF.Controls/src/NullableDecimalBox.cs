/*
 * A templated numeric input whose value may be null. Text holds what the user types, Value holds
 * the last accepted number, and each keeps the other in step. A Text change is parsed and, when it
 * is a number inside MinValue and MaxValue, written to Value; a Value change is formatted back
 * into Text and revalidated, and a MinValue or MaxValue change revalidates the current Value and
 * refreshes the range tooltip. IsValidValue records whether the current Text was accepted. Losing
 * focus settles the text, falling back to DefaultValue when allowed, and IncreaseCommand steps
 * Value by Increment within the bounds.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace WPF.Controls
{
    /// <summary>
    /// 可编辑空值的numericUpdown  
    /// </summary>
    [ContentProperty("Value")]
    public class NullableDecimalBox : Control
    {
        static NullableDecimalBox()
        {
            // Makes WPF look up a style keyed to NullableDecimalBox; the handlers below look for a
            // TextBox named "_textBox" in its template and skip their work when none is found.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NullableDecimalBox), new FrameworkPropertyMetadata(typeof(NullableDecimalBox)));
        }
        public NullableDecimalBox()
        {
            // LostFocus is a bubbling routed event, so this handler also runs when the inner
            // TextBox loses focus to another element inside the control.
            this.LostFocus += NullableDecimalBox_LostFocus;
            this.PreviewMouseLeftButtonUp += NullableDecimalBox_PreviewMouseLeftButtonUp;
        }

        private void NullableDecimalBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Selecting all on mouse-up lets the next keystroke replace the whole number instead
            // of inserting into it.
            TextBox tb = this.Template.FindName("_textBox", this) as TextBox;
            if (tb != null)
            {
                tb.SelectAll();
            }

        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Focus that lands on the control itself is passed to the inner TextBox, with its text
            // selected.
            TextBox tb = this.Template.FindName("_textBox", this) as TextBox;
            if (tb != null)
            {
                tb.Focus();
                tb.SelectAll();
            }
        }

        private void NullableDecimalBox_LostFocus(object sender, RoutedEventArgs e)
        {      
            // Settles the text when focus leaves. E.g. with MaxValue 100, a typed "150" is invalid
            // and Value keeps its last accepted value; if DefaultValue is set and AllowNullValue
            // is false, Value becomes DefaultValue, and empty text is treated the same way.
            if (!this.IsValidValue || string.IsNullOrEmpty(this.Text))
            {
                if (this.DefaultValue.HasValue)
                {
                    if (!this.AllowNullValue)
                        this.Value = this.DefaultValue.Value;
                }
            }
            // Text is then rewritten from Value, which discards rejected input; a null Value gives
            // an empty string.
            this.Text = this.Value.ToString();
        }
        #region DependencyProperties
        /// <summary>
        /// 取值
        /// </summary>
        [Description("取值后的结果")]
        public static DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double?), typeof(NullableDecimalBox), new PropertyMetadata(null, OnValueChanged), CheckValue);

        /// <summary>
        /// 默认值属性
        /// </summary>
        [Description("无值时的默认值")]
        public static DependencyProperty DefaultValueProperty = DependencyProperty.Register(
            "DefaultValue", typeof(double?), typeof(NullableDecimalBox), new PropertyMetadata(null));

        /// <summary>
        /// 最小值
        /// </summary>
        [Description("最小值")]
        public static DependencyProperty MinValueProperty = DependencyProperty.Register(
            "MinValue", typeof(double?), typeof(NullableDecimalBox), new PropertyMetadata(null, OnMinValueChanged));

        /// <summary>
        /// 最大值
        /// </summary>
        [Description("最大值")]
        public static DependencyProperty MaxValueProperty = DependencyProperty.Register(
            "MaxValue", typeof(double?), typeof(NullableDecimalBox), new PropertyMetadata(null, OnMaxValueChanged));

        /// <summary>
        /// 是否是有效值
        /// </summary>
        [Description("取值是否有效")]
        public static DependencyProperty IsValidValueProperty = DependencyProperty.Register(
           "IsValidValue", typeof(bool), typeof(NullableDecimalBox));

        /// <summary>
        /// 增量属性
        /// Text编辑时是没用的
        /// Up、Down箭头时点击一下的增量     
        /// </summary>
        [Description("增量")]
        public static DependencyProperty IncrementProperty = DependencyProperty.Register(
           "Increment", typeof(double), typeof(NullableDecimalBox), new PropertyMetadata(1d));

        /// <summary>
        /// 最大长度属性
        /// </summary>
        [Description("输入文本最大长度")]
        public static DependencyProperty MaxLengthProperty = DependencyProperty.Register(
           "MaxLength", typeof(int), typeof(NullableDecimalBox), new PropertyMetadata(20));

        /// <summary>
        /// 文本属性 -- 该值为当编辑时的临时值
        /// 
        /// </summary>
        [Description("当无效时保留的临时文本,Text变化时VM层同步")]
        public static DependencyProperty TextProperty = DependencyProperty.Register(
          "Text", typeof(string), typeof(NullableDecimalBox), new PropertyMetadata(null, OnTextChanged));

        /// <summary>
        /// 最大位数
        /// </summary>
        [Description("最大小数位数")]
        public static DependencyProperty MaxDigitsCountProperty = DependencyProperty.Register(
         "MaxDigitsCount", typeof(int), typeof(NullableDecimalBox), new PropertyMetadata(10));


        /// <summary>
        /// OnValueChanged overwrites this value each time it runs, setting it to true exactly when
        /// MinValue or MaxValue has a value.
        /// </summary>
        [Description("输入超出范围时是否显示错误提示，仅指Up、Down箭头显示")]
        /// <summary>
        /// 输入错误提示
        /// </summary>
        public static DependencyProperty ShowErrorTipProperty = DependencyProperty.Register(
           "ShowErrorTip", typeof(bool), typeof(NullableDecimalBox), new PropertyMetadata(true));

        [Description("在输入值后面的单位名称")]
        /// <summary>
        /// 单位名称
        /// </summary>
        public static DependencyProperty UnitNameProperty = DependencyProperty.Register(
             "UnitName", typeof(string), typeof(NullableDecimalBox));

        [Description("无值时显示的提示值")]
        public static DependencyProperty NullValueTipProperty = DependencyProperty.Register(
            "NullValueTip", typeof(string), typeof(NullableDecimalBox), new PropertyMetadata(string.Empty));

        [Description("取消焦点时是否显示值为空的提示值")]
        public static DependencyProperty ShowNullValueTipProperty = DependencyProperty.Register(
            "ShowNullValueTip", typeof(bool), typeof(NullableDecimalBox), new PropertyMetadata(false));

        /// <summary>
        /// Read only when focus is lost: true keeps an empty or invalid entry from being replaced
        /// by DefaultValue.
        /// </summary>
        [Description("是否允许值为空，值为空时不应用DefaultValue")]
        public static DependencyProperty AllowNullValueProperty = DependencyProperty.Register(
            "AllowNullValue", typeof(bool), typeof(NullableDecimalBox), new PropertyMetadata(false));

        /// <summary>
        /// When true, setting both MinValue and MaxValue replaces ToolTip with the range text.
        /// </summary>
        [Description("是否使用默认值作为ToolTip")]
        public static DependencyProperty UseDefaultToolTipProperty = DependencyProperty.Register(
            "UseDefaultToolTip", typeof(bool), typeof(NullableDecimalBox), new PropertyMetadata(true));
        #endregion

        #region Properties

        [Description("是否使用默认值作为ToolTip")]
        public bool UseDefaultToolTip
        {
            get { return (bool)GetValue(UseDefaultToolTipProperty); }
            set { SetCurrentValue(UseDefaultToolTipProperty, value); }
        }

        [Description("是否允许值为空，值为空时不应用DefaultValue")]
        public bool AllowNullValue
        {
            get { return (bool)GetValue(AllowNullValueProperty); }
            set { SetCurrentValue(AllowNullValueProperty, value); }
        }

        public bool ShowNullValueTip
        {
            get { return (bool)GetValue(ShowNullValueTipProperty); }
            set
            {
                SetCurrentValue(ShowNullValueTipProperty, value);
            }
        }

        public string NullValueTip
        {
            get { return (string)GetValue(NullValueTipProperty); }
            set
            {
                SetCurrentValue(NullValueTipProperty, value);
            }
        }

        /// <summary>
        /// 单位名称
        /// </summary>
        public string UnitName
        {
            get { return (string)GetValue(UnitNameProperty); }
            set
            {
                SetCurrentValue(UnitNameProperty, value);
            }
        }

        public bool ShowErrorTip
        {
            get { return (bool)GetValue(ShowErrorTipProperty); }
            set { SetCurrentValue(ShowErrorTipProperty, value); }
        }

        /// <summary>
        /// 最大位数
        /// </summary>
        public int MaxDigitsCount
        {
            get { return (int)GetValue(MaxDigitsCountProperty); }
            set { SetCurrentValue(MaxDigitsCountProperty, value); }
        }

        /// <summary>
        /// 用户输入的值 (当value为空时获取text)
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetCurrentValue(TextProperty, value); }
        }

        /// <summary>
        /// 默认值
        /// </summary>
        public double? DefaultValue
        {
            get { return (double?)GetValue(DefaultValueProperty); }
            set { SetCurrentValue(DefaultValueProperty, value); }
        }

        /// <summary>
        /// 最小值
        /// </summary>
        public double? MinValue
        {
            get { return (double?)GetValue(MinValueProperty); }
            set { SetCurrentValue(MinValueProperty, value); }
        }

        /// <summary>
        /// 最大值
        /// </summary>
        public double? MaxValue
        {
            get { return (double?)GetValue(MaxValueProperty); }
            set { SetCurrentValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// 是否是有效值
        /// </summary>
        public bool IsValidValue
        {
            get { return (bool)GetValue(IsValidValueProperty); }
            set { SetCurrentValue(IsValidValueProperty, value); }
        }


        /// <summary>
        /// 最大输入长度
        /// </summary>
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetCurrentValue(MaxLengthProperty, value); }
        }
        #endregion

        private static void OnMaxValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            NullableDecimalBox numeric = sender as NullableDecimalBox;

            // Builds the range tooltip: Min -5 and Max 10 give "-5 - +10"; Min -10 and Max -1 give
            // "-10 - -1"; Min 0 and Max 100 give "0-100". The tooltip is not touched until both
            // bounds are set.
            if (numeric.MinValue.HasValue && numeric.MaxValue.HasValue && numeric.UseDefaultToolTip)
            {
                if (numeric.MinValue.Value < 0)
                {
                    if (numeric.MaxValue.Value > 0)
                    {
                        numeric.ToolTip = string.Format("{0} - +{1}", numeric.MinValue.Value, numeric.MaxValue.Value);
                    }
                    else
                    {
                        numeric.ToolTip = string.Format("{0} - {1}", numeric.MinValue.Value, numeric.MaxValue.Value);
                    }
                }
                else
                {
                    numeric.ToolTip = string.Format("{0}-{1}", numeric.MinValue.Value, numeric.MaxValue.Value);
                }
            }

            // Revalidates the current Value against the new bound and rewrites Text; the instance
            // OnValueChanged reads this.Value, not the bound's event args passed here.
            OnValueChanged(sender, args);
        }

        private static void OnMinValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            NullableDecimalBox numeric = sender as NullableDecimalBox;

            // Mirrors OnMaxValueChanged, so the tooltip and the validity refresh whichever bound
            // changes.
            if (numeric.MinValue.HasValue && numeric.MaxValue.HasValue && numeric.UseDefaultToolTip)
            {
                if (numeric.MinValue.Value < 0)
                {
                    if (numeric.MaxValue.Value > 0)
                    {
                        numeric.ToolTip = string.Format("{0} - +{1}", numeric.MinValue.Value, numeric.MaxValue.Value);
                    }
                    else
                    {
                        numeric.ToolTip = string.Format("{0} - {1}", numeric.MinValue.Value, numeric.MaxValue.Value);
                    }
                }
                else
                {
                    numeric.ToolTip = string.Format("{0}-{1}", numeric.MinValue.Value, numeric.MaxValue.Value);
                }
            }

            OnValueChanged(sender, args);
        }

        private static bool CheckValue(object value)
        {
            // Validation callback for Value: null is accepted, and any other value must have a
            // string form that double.TryParse accepts.
            if (value == null || string.IsNullOrEmpty(value.ToString()))
                return true;
            double newValue;
            if (Double.TryParse(value.ToString(), out newValue))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 值属性
        /// TextBox文本值为空时当前值就为空
        /// TextBox文本值有效时当前值就为有效值
        /// </summary>
        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set
            {
                // The CLR setter raises ValueChanged on every assignment, even when Value stays
                // the same, while changes made through bindings or SetValue skip this setter and
                // raise no event. OnTextChanged assigns through here, so each accepted edit raises
                // it.
                SetCurrentValue(ValueProperty, value);
                if (ValueChanged != null)
                {
                    ValueChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// 增量属性   
        /// </summary>
        public double Increment
        {
            get { return (double)GetValue(IncrementProperty); }
            set { SetCurrentValue(IncrementProperty, value); }
        }

        /// <summary>
        /// 增加命令
        /// </summary>
        public ICommand IncreaseCommand
        {
            get
            {
                // Each read creates a new command; a parameter of "-" decrements, and any other
                // string increments.
                return new Utils.MVVM.RelayCommand<string>(Increase);
            }
        }

        private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            NullableDecimalBox numeric = sender as NullableDecimalBox;
            numeric.OnTextChanged(args);
        }

        protected virtual void OnTextChanged(DependencyPropertyChangedEventArgs args)
        {
            try
            {
                double newValue = 0;

                // Empty text is valid and clears Value.
                if (String.IsNullOrEmpty(this.Text))
                {
                    this.IsValidValue = true;      //合法
                    this.Value = null;       //值为空
                }
                else if (this.Text == "-0" || this.Text.EndsWith("."))
                {
                    // Partial entries such as "-0" and "3." are marked invalid without touching
                    // Value, so they are not reformatted while the user types; "3." would
                    // otherwise parse to 3 and, if Value changed, come back as "3".
                    this.IsValidValue = false;
                }
                else if (Double.TryParse(this.Text, out newValue))
                {
                    // A parseable number outside the bounds, e.g. "150" with MaxValue 100, is
                    // marked invalid, and Value keeps its previous content.
                    this.IsValidValue = ValidValue(newValue); //最大值  比较
                    if (this.IsValidValue)
                    {
                        this.Value = newValue;
                    }
                }
                else
                {
                    this.IsValidValue = false; //不合法
                }
            }
            catch (Exception ex) { Utils.LogUtil.Log(ex, ""); }
        }

        public event EventHandler ValueChanged;

        /// <summary>
        /// 当值发生改变时
        /// </summary>
        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var numeric = sender as NullableDecimalBox;
            try
            {
                // A change raised off the UI thread is logged and marshalled with a blocking
                // Dispatcher.Invoke, because the handler writes other dependency properties on the
                // control.
                if (numeric.CheckAccess())
                {                    
                    numeric.OnValueChanged(args);
                }
                else
                {
                    Utils.LogUtil.Info("跨线程改变控件属性");
                    numeric.Dispatcher.Invoke(new Action(() =>
                    {
                        numeric.OnValueChanged(args);
                    }));         
                }
            }
            catch (Exception ex) { Utils.LogUtil.Log(ex, ""); }
        }

        protected virtual void OnValueChanged(DependencyPropertyChangedEventArgs args)
        {
            try
            {
                this.ShowErrorTip = this.MaxValue.HasValue || this.MinValue.HasValue;
                double? newValue = this.Value;

                if (newValue.HasValue)
                {
                    string change = newValue.Value.ToString();
                    // Double formatting switches to exponent notation for very small or very large
                    // values, while the decimal conversion gives plain digits; e.g. 0.00001
                    // formats as "1E-05" but as "0.00001" through decimal. A value beyond
                    // decimal's range throws here, and the exception is caught and logged, so Text
                    // is left unchanged.
                    if (change.Contains("E"))
                    {
                        change = ((decimal)newValue.Value).ToString();
                    }
                    // Writing Text re-enters OnTextChanged, which parses the text back into Value;
                    // the exchange settles once the formatted text parses to the same number.
                    this.Text = change;
                    this.IsValidValue = ValidValue(newValue.Value);
                }
                else
                {                   
                    // A null Value shows empty text and always counts as valid.
                    this.Text = string.Empty;
                    this.IsValidValue = true;
                }
            }
            catch (Exception ex) { Utils.LogUtil.Log(ex, ""); }
        }

        /// <summary>
        /// 验证赋值时是否是有效值
        /// </summary>  
        private bool ValidValue(double value)
        {
            // A null bound sets no limit, and both bounds are inclusive; e.g. MinValue 0 accepts 0
            // and rejects -0.01.
            if (this.MinValue != null && value < this.MinValue)
            {
                return false;
            }

            if (this.MaxValue != null && value > this.MaxValue)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 增加方法 增量值
        /// </summary>
        private void Increase(string type)
        {
            // When the text contains a decimal point, the step is computed in decimal to avoid
            // binary rounding: in double 0.1 + 0.2 is 0.30000000000000004, while in decimal it is
            // 0.3.
            if (!string.IsNullOrWhiteSpace(this.Text) && this.Text.Contains("."))
            {
                decimal newValue = 0.0m;
                if (this.Value != null && this.IsValidValue)
                {
                    newValue = (decimal)this.Value.Value;
                }
                else
                {
                    // The starting value is a valid Value, else the parsed Text, else
                    // DefaultValue; a failed TryParse leaves 0, and that 0 is used when no
                    // DefaultValue is set.
                    if (!(!string.IsNullOrWhiteSpace(this.Text) && decimal.TryParse(this.Text, out newValue)))
                    {
                        if (this.DefaultValue.HasValue)
                        {
                            newValue = (decimal)this.DefaultValue.Value;
                        }
                    }
                }

                if (type == "-")
                {
                    newValue -= (decimal)Increment;
                }
                else
                {
                    newValue += (decimal)Increment;
                }

                // The result is clamped to MaxValue and then to MinValue. E.g. invalid text
                // "150.5" with MaxValue 100 and Increment 1 parses to 150.5, steps to 151.5 and is
                // clamped to 100.
                if (MaxValue.HasValue && newValue > (decimal)MaxValue)
                {
                    newValue = (decimal)MaxValue.Value;
                }

                if (MinValue.HasValue && newValue < (decimal)MinValue.Value)
                {
                    newValue = (decimal)MinValue.Value;
                }

                Value = (double)newValue;
            }
            else
            {
                // Same steps in double when the text has no decimal point: e.g. Value 9 with
                // Increment 1 and MaxValue 9.5 steps to 10, which is clamped to 9.5.
                double newValue = 0.0;
                if (this.Value != null && this.IsValidValue)
                {
                    newValue = this.Value.Value;
                }
                else
                {
                    if (!(!string.IsNullOrWhiteSpace(this.Text) && double.TryParse(this.Text, out newValue)))
                    {
                        if (this.DefaultValue.HasValue)
                        {
                            newValue = this.DefaultValue.Value;
                        }
                    }
                }

                if (type == "-")
                {
                    newValue -= Increment;
                }
                else
                {
                    newValue += Increment;
                }

                if (MaxValue.HasValue && newValue > MaxValue)
                {
                    newValue = MaxValue.Value;
                }

                if (MinValue.HasValue && newValue < MinValue.Value)
                {
                    newValue = MinValue.Value;
                }

                // Assigning through the CLR setter updates Text through OnValueChanged and raises
                // ValueChanged.
                Value = newValue;
            }           
        }
    }
}
