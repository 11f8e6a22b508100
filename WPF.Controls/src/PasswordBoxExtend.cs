/*
 * Attached properties that let a PasswordBox's Password, which is not a dependency property, take
 * part in data binding. When IsPasswordBindingEnabled is true, the box's PasswordChanged event
 * copies each new password into the BindingPassword attached property. A change to BindingPassword
 * from a binding is written back into Password by OnBindingPasswordChanged. The equality checks on
 * both sides stop this two-way copy from looping. IsPasswordVisible is only stored here, with no
 * callback.
 */
using System.Windows;
using System.Windows.Controls;

namespace WPF.Controls
{
    public class PasswordBoxExtend : DependencyObject
    {
        public static readonly DependencyProperty IsPasswordVisibleProperty
        = DependencyProperty.RegisterAttached("IsPasswordVisible", typeof(bool), typeof(PasswordBoxExtend), new PropertyMetadata(false));

        public static bool GetIsPasswordVisible(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(IsPasswordVisibleProperty);
        }

        public static void SetIsPasswordVisible(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetCurrentValue(IsPasswordVisibleProperty, value);
        }

        /// <summary>
        /// Default is the empty string. A null new value is written to the box as the empty string.
        /// </summary>
        public static readonly DependencyProperty BindingPasswordProperty
        = DependencyProperty.RegisterAttached("BindingPassword", typeof(string), typeof(PasswordBoxExtend), new PropertyMetadata(string.Empty, OnBindingPasswordChanged));

        /// <summary>
        /// For a PasswordBox, the live Password is returned instead of the stored attached value.
        /// </summary>
        public static string GetBindingPassword(DependencyObject dependencyObject)
        {
            PasswordBox passwordBox = dependencyObject as PasswordBox;
            if (passwordBox != null)
            {
                return passwordBox.Password;
            }

            return (string)dependencyObject.GetValue(BindingPasswordProperty);
        }

        private static void OnBindingPasswordChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            PasswordBox passwordBox = dependencyObject as PasswordBox;
            string password = string.Empty;
            if (args.NewValue != null)
            {
                password = args.NewValue.ToString();
            }
            // Skipping the write when the text already matches avoids raising PasswordChanged
            // again, which would call SetBindingPassword with the same value.
            if (passwordBox != null && passwordBox.Password != password)
            {
                passwordBox.Password = password;
            }
        }

        public static void SetBindingPassword(DependencyObject dependencyObject, string value)
        {
            PasswordBox passwordBox = dependencyObject as PasswordBox;
            if (passwordBox != null && passwordBox.Password != value)
            {
                passwordBox.Password = value;
            }
            // SetCurrentValue changes the value without removing a binding set on BindingPassword,
            // so the new password still flows to the source.
            dependencyObject.SetCurrentValue(BindingPasswordProperty, value);
        }

        public static readonly DependencyProperty IsPasswordBindingEnabledProperty
        = DependencyProperty.RegisterAttached("IsPasswordBindingEnabled", typeof(bool), typeof(PasswordBoxExtend), new PropertyMetadata(false, OnIsPasswordBindingEnabledChanged));

        private static void OnIsPasswordBindingEnabledChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            PasswordBox passwordBox = dependencyObject as PasswordBox;
            if (passwordBox != null)
            {
                // Removing the handler before adding it keeps at most one subscription, even if
                // the flag is set to true repeatedly.
                passwordBox.PasswordChanged -= PasswordBox_PasswordChanged;
                if ((bool)args.NewValue)
                {
                    passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
                }
            }
        }

        /// <summary>
        /// Subscribes directly as well as through the change callback. The remove-then-add in both
        /// places keeps the handler attached only once.
        /// </summary>
        public static void SetIsPasswordBindingEnabled(DependencyObject dependencyObject, bool value)
        {
            PasswordBox passwordBox = dependencyObject as PasswordBox;
            if (passwordBox != null)
            {
                passwordBox.PasswordChanged -= PasswordBox_PasswordChanged;
                if (value)
                {
                    passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
                }
            }
            dependencyObject.SetCurrentValue(IsPasswordBindingEnabledProperty, value);
        }

        public static bool GetIsPasswordBindingEnabled(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(IsPasswordBindingEnabledProperty);
        }

        private static void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            // Copies what the user typed into the attached property, which a binding can then
            // carry to its source.
            SetBindingPassword(passwordBox, passwordBox.Password);
        }
    }
}
