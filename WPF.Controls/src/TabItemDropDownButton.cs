/*
 * Hides TabItems that extend past the width of their panel's templated parent and collects their
 * DataContexts in DropDownList, which a popup below this button shows. After each layout pass of
 * TargetPanel, every child is checked, and the button stays visible only while at least one tab is
 * hidden. Clicking opens the popup, whose style is looked up by resource key on first use.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace WPF.Controls
{
    public class TabItemDropDownButton : Button
    {
        public static DependencyProperty TargetPanelProperty = DependencyProperty.Register("TargetPanel", typeof(Panel), typeof(TabItemDropDownButton),new PropertyMetadata(null, OnTargetPanelChanged));
        public TabItemDropDownButton()
            :base()
        {            
            Click += TabItemDropDownButton_Click;

            DropDownList = new ObservableCollection<object>();
            Popup = new Popup();
            // StaysOpen false closes the popup on a click outside it. Its DataContext is the
            // overflow list, so the popup's style can bind to the items.
            Popup.StaysOpen = false;
            Popup.PlacementTarget = this;
            Popup.Placement = PlacementMode.Bottom;
            Popup.DataContext = DropDownList;
        }

        public Popup Popup { get; private set; }

        void TabItemDropDownButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The style lookup waits until the first click and is retried on later clicks while it
            // is still null.
            if (Popup.Style == null)
                Popup.Style = (Style)TryFindResource("TabItemDropDownListPopupStyle");
            Popup.IsOpen = true;
        }

        public void ClosePopup()
        {
            Popup.IsOpen = false;
        }

        public Panel TargetPanel
        {
            get { return (Panel)GetValue(TargetPanelProperty); }
            set { SetCurrentValue(TargetPanelProperty, value); }
        }


        private static void OnTargetPanelChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as TabItemDropDownButton).OnTargetPanelChanged(args);
        }

        protected virtual void OnTargetPanelChanged(DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue != null)
            {
                Panel oldTarget = args.OldValue as Panel;
                oldTarget.LayoutUpdated -= TargetPanel_LayoutUpdated;
            }
            if (args.NewValue != null)
            {
                Panel newTarget = args.NewValue as Panel;
                // Removing before adding keeps a single subscription.
                newTarget.LayoutUpdated -= TargetPanel_LayoutUpdated;
                newTarget.LayoutUpdated += TargetPanel_LayoutUpdated;
            }
        }

        public ObservableCollection<object> DropDownList { get; private set; }

        private void TargetPanel_LayoutUpdated(object sender, System.EventArgs e)
        {
            bool overParentWidth = false;
            if (TargetPanel.Children != null)
            {
                FrameworkElement parent = TargetPanel.TemplatedParent as FrameworkElement;
                // Each child is cast to TabItem, so the panel must hold only TabItems.
                foreach (TabItem tabItem in TargetPanel.Children)
                {
                    Point p = tabItem.TranslatePoint(new Point(), TargetPanel);
                    // The tab's right edge in panel coordinates is compared with the templated
                    // parent's width. A tab at 250 that is 80 wide ends at 330 and is hidden when
                    // that width is 300.
                    double x = p.X + tabItem.ActualWidth;
                    if(x > parent.ActualWidth)
                    {
                        overParentWidth = true;
                        // Hidden, not Collapsed, keeps the tab's slot, so positions measured in
                        // the next pass stay the same. The Contains checks keep each DataContext
                        // in the list at most once.
                        tabItem.Visibility = Visibility.Hidden;
                        if(!DropDownList.Contains(tabItem.DataContext))
                        {
                            DropDownList.Add(tabItem.DataContext);
                        }
                    }
                    else
                    {
                        tabItem.Visibility = Visibility.Visible;
                        if (DropDownList.Contains(tabItem.DataContext))
                        {
                            DropDownList.Remove(tabItem.DataContext);
                        }
                    }
                }
            }

            // The button is collapsed when every tab fits, so it takes no space.
            if(overParentWidth)
            {
                Visibility = Visibility.Visible;
            }
            else
            {
                Visibility = Visibility.Collapsed;
            }
        }
    }
}
