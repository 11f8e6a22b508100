/*
 * Restricts a WPF text box to the characters 0–9, checking typed text in OnPreviewTextInput and
 * pasted text in OnPasting with the same IsValidText rule.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPF.Controls
{
    /// <summary>
    /// 只能输入正整数
    /// </summary>
    public class NumberOnlyTextBox : TextBox
    {
        public NumberOnlyTextBox()
            : base()
        {
            UndoLimit = 0;
            DataObject.AddPastingHandler(this, new DataObjectPastingEventHandler(OnPasting));
            InputMethod.SetIsInputMethodEnabled(this, false);
            // Space comes as a key press, not as text input, so it is blocked on key down.
            InputExtend.SetAllowSpace(this, false);
        }

        /// <summary>
        /// Non-string clipboard data is refused. A string with any non-digit is refused as a whole
        /// rather than filtered.
        /// </summary>
        protected void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            // 判断是否为字符串类型
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                // 判断字符串是否为整数格式
                string clipboard = (string)e.DataObject.GetData(typeof(string));
                if (!IsValidText(clipboard))
                    e.CancelCommand();
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Marking the event handled stops the characters from being inserted, and the base call
        /// still runs afterwards.
        /// </summary>
        protected override void OnPreviewTextInput(System.Windows.Input.TextCompositionEventArgs e)
        {
            //reject non-numeric characters
            e.Handled = !IsValidText(e.Text);

            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Null or empty text counts as valid. Any other character, including '-' or '.', fails, so
        /// "12a" is rejected at 'a'.
        /// </summary>
        private bool IsValidText(string text)
        {
            if (text == null || text == "") return true;
            foreach (var c in text)
            {
                if (c < '0' || c > '9')
                    return false;
            }
            return true;
        }
    }
}
