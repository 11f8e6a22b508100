/*
 * Provides the attached property AllowSpace. When it is set to false on a UIElement, the user
 * cannot enter spaces: the Space key is swallowed in PreviewKeyDown, and any paste of text that
 * contains a space character is cancelled. The change callback first removes both handlers and
 * adds them back only for false, so repeated toggling never stacks handlers, and setting true
 * removes them. The default is true and the callback runs only on a change, so nothing is attached
 * until the property is first set to false.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPF.Controls
{
    public class InputExtend : DependencyObject
    {
        public static readonly DependencyProperty AllowSpaceProperty =
             DependencyProperty.RegisterAttached("AllowSpace", typeof(bool), typeof(InputExtend),
             new PropertyMetadata(true, OnAllowSpaceChanged));

        private static void OnAllowSpaceChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            UIElement element = dependencyObject as UIElement;
            if (element != null)
            {
                element.PreviewKeyDown -= Element_PreviewKeyDown;
                DataObject.RemovePastingHandler(element, PastingHandler);

                if (!(bool)args.NewValue)
                {                   
                    element.PreviewKeyDown += Element_PreviewKeyDown;
                    DataObject.AddPastingHandler(element, PastingHandler); 
                }
            }
        }

        /// <summary>
        /// One shared delegate instance serves both AddPastingHandler and RemovePastingHandler.
        /// </summary>
        private static DataObjectPastingEventHandler PastingHandler = new DataObjectPastingEventHandler(OnPasting);

        protected static void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var msg = (string)e.DataObject.GetData(typeof(string));
                if (msg != null && msg.Contains(" "))
                {
                    e.CancelCommand();
                }
            }
        }

        public static void SetAllowSpace(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetCurrentValue(AllowSpaceProperty, value);
        }
        public static bool GetAllowSpace(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(AllowSpaceProperty);
        }

        private static void Element_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
    }
}
