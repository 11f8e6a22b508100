/*
 * Text box that limits entry to one serial-number value under the current Format, such as "0-999",
 * "A-Z" or "0.00-99.00". Typed input is checked in OnPreviewTextInput, and every paste is
 * cancelled. Any text change that fails IsValid is reverted to the last accepted text kept in
 * _validText. Changing Format resets MaxLength to the length of its upper bound.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Norlenex.Symbols
{
    public class SerialNumberTextBox : TextBox
    {
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register(
            "Format", typeof(string), typeof(SerialNumberTextBox), new PropertyMetadata("0-999", OnFormatChanged));

        /// <summary>
        /// Last text that passed IsValid; TextChanged restores it when a change fails.
        /// </summary>
        private string _validText = string.Empty;

        public SerialNumberTextBox()
        {
            // Matches the default format, whose upper bound "999" has three characters.
            MaxLength = 3;

            DataObject.AddPastingHandler(this, OnPasting);

            TextChanged += SerialNumberTextBox_TextChanged;
        }

        private void SerialNumberTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsValid(Text))
            {
                // Setting Text raises TextChanged again; the restored text is valid, so that
                // second pass only stores it.
                Text = _validText;
            }
            else
            {
                _validText = Text;
            }
        }

        protected virtual void OnPasting(object sender, DataObjectPastingEventArgs args)
        {
            // Rejects the paste whatever the clipboard holds.
            args.Handled = true;
            args.CancelCommand();
        }

        public string Format
        {
            get => (string)GetValue(FormatProperty);
            set => SetCurrentValue(FormatProperty, value);
        }

        private static void OnFormatChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var textbox = sender as SerialNumberTextBox;
            // Takes the part after the first hyphen, so "0.00-99.00" gives "99.00" and a MaxLength
            // of 5; the format must contain a hyphen.
            string formatMax = textbox.Format.Split('-')[1];
            textbox.MaxLength = formatMax.Length;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            // If the current text is invalid, the composed input's range is cut from Text and the
            // input is marked handled.
            if (!IsValid(Text))
            {
                FrameworkTextComposition textComposition = e.TextComposition as FrameworkTextComposition;
                if (textComposition != null)
                    Text = Text.Remove(textComposition.ResultOffset, textComposition.ResultLength);
                e.Handled = true;
            }
        }

        public bool IsValid(string text)
        {
            // Empty or null text is accepted under every format.
            if (string.IsNullOrEmpty(text)) return true;
            if (Format == "000-999"
                || Format == "0-999")
            {
                int num = 0;
                // Both integer formats accept 0 to 999 with no padding rule, so "7" and "007" both
                // pass.
                if (int.TryParse(text, out num))
                {
                    if (num <= 999 && num >= 0)
                    {
                        return true;
                    }
                }
            }
            else if (Format == "A-Z")
            {
                if (text.Length == 1)
                {
                    return text[0] >= 'A' && text[0] <= 'Z';
                }
            }
            else if (Format == "0.0-99.0")
            {
                return IsValidDoubleText(text, 1);
            }
            else if (Format == "0.00-99.00")
            {
                return IsValidDoubleText(text, 2);
            }
            else // "a-z"
            {
                if (text.Length == 1)
                {
                    return text[0] >= 'a' && text[0] <= 'z';
                }
            }
            return false;
        }

        private bool IsValidDoubleText(string text, int decimalPartCount = 2)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            foreach (var c in text)
            {
                if ((c >= '0' && c <= '9') || c == '.')
                {
                    continue;
                }
                return false;
            }

            // A leading dot or a second dot fails; a trailing dot, as in "12.", passes and is
            // parsed as "12.0".
            if (text.StartsWith(".") || text.Count(c => c == '.') > 1) return false;

            string newText = text;
            if (newText.EndsWith("."))
            {
                newText += "0";
            }
            if (text.Contains("."))
            {
                int decimalPoint = text.IndexOf(".");
                // Counts the digits after the dot in the original text: "3.25" gives 2, which
                // fails when only one decimal place is allowed.
                int decimalPointCount = text.Length - decimalPoint - 1;
                if (decimalPointCount > decimalPartCount) return false;
            }

            double num = 0d;
            if (double.TryParse(newText, out num))
            {
                // The upper limit is exclusive: "99.99" passes and "100.0" fails.
                if (num >= 0d && num < 100d)
                {
                    return true;
                }
            }
            else
            {
                return false;
            }

            return false;
        }
    }
}
