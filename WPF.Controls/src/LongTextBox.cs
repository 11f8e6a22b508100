/*
 * Keeps the end of long text in view by scrolling the internal ScrollViewer fully right after
 * every text change. The viewer is expected as the first child of the template's first visual
 * child; any other shape is skipped, and exceptions are logged through LogUtil instead of
 * propagating.
 */
using System.Windows.Controls;
using System.Windows.Media;
using Utils;

namespace WPF.Controls
{
    public class LongTextBox : TextBox
    {
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            try
            {
                if (VisualTreeHelper.GetChildrenCount(this) > 0)
                {
                    var child = VisualTreeHelper.GetChild(this, 0);
                    if (child != null)
                    {
                        if (VisualTreeHelper.GetChildrenCount(child) > 0)
                        {
                            var scroll = VisualTreeHelper.GetChild(child, 0) as ScrollViewer;
                            if (scroll != null)
                            {
                                scroll.ScrollToRightEnd();
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            { LogUtil.Log(ex, ""); }
        }
    }
}
