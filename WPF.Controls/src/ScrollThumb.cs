/*
 * Sizes and places a thumb inside its parent to show which part of a VirtualizingWrapPanel's
 * virtual height is in view, and turns dragging the thumb back into a vertical offset for that
 * panel. The panel's VirtualViewChanged event calls RefreshVisual, which scales the viewport
 * against VirtualHeight to fit the parent. A mouse press starts ViewBoxDragMoveHelper, and
 * OnDragMove reads the thumb's Canvas.Top back into Target.VerticalOffset. The
 * _isUpdateByScrollThumb flag keeps the two directions from feeding into each other during a drag.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPF.Controls.Helpers;

namespace WPF.Controls
{
    public class ScrollThumb : Border, IDragMoveTarget
    {
        public static DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(VirtualizingWrapPanel), typeof(ScrollThumb), new PropertyMetadata(null, OnTargetChanged));

        public VirtualizingWrapPanel Target
        {
            get { return (VirtualizingWrapPanel)GetValue(TargetProperty); }
            set { SetCurrentValue(TargetProperty, value); }
        }

        public System.Windows.Controls.Orientation Orientation { get; set; }

        /// <summary>
        /// True only while OnDragMove writes VerticalOffset; in that window RefreshVisual returns
        /// early and does not move the thumb being dragged.
        /// </summary>
        private bool _isUpdateByScrollThumb = false;
        private static void OnTargetChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            ScrollThumb thumb = sender as ScrollThumb;
            if (args.OldValue != null)
            {
                VirtualizingWrapPanel oldTarget = args.OldValue as VirtualizingWrapPanel;
                oldTarget.VirtualViewChanged -= thumb.Target_VirtualViewChanged;
            }
            if (args.NewValue != null)
            {
                VirtualizingWrapPanel newTarget = args.NewValue as VirtualizingWrapPanel;

                // Removing before adding leaves the handler attached once.
                newTarget.VirtualViewChanged -= thumb.Target_VirtualViewChanged;
                newTarget.VirtualViewChanged += thumb.Target_VirtualViewChanged;
            }
        }

        private void Target_VirtualViewChanged(object sender, EventArgs e)
        {
            RefreshVisual();
        }

        private void Parent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshVisual();
        }

        private void NewTarget_LayoutUpdated(object sender, EventArgs e)
        {
            RefreshVisual();
        }

        private void NewTarget_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshVisual();
        }

        public virtual void RefreshVisual()
        {
            // A target that is not in a tree, or a VirtualHeight that is negative, NaN or zero,
            // leaves the thumb as it is.
            if (Target == null || Target.Parent == null)
                return;

            if (_isUpdateByScrollThumb)
                return;

            Rect viewport = new Rect(0, Target.VerticalOffset, Target.ActualWidth, Target.ActualHeight);
            if (Target.VirtualHeight < 0 || Double.IsNaN(Target.VirtualHeight))
                return;
            Rect child = new Rect(0, 0, Target.ActualWidth, Target.VirtualHeight);

            if (child.Width <= 0.0 || child.Height <= 0.0)
                return;

            // The thumb is positioned with Canvas attached properties, which take effect only when
            // the parent is a Canvas; the parent's actual size is the track length.
            var parent = Parent as FrameworkElement;
            if (Orientation == Orientation.Horizontal)
            {
                if (viewport.IsEmpty)
                {
                    Width = 0;
                }
                else
                {
                    double w = parent.ActualWidth * viewport.Width / child.Width;
                    if (Width != w)
                    {
                        Width = w;
                    }
                    double x = viewport.Left * parent.ActualWidth / child.Width;
                    if (Canvas.GetLeft(this) != x)
                    {
                        Canvas.SetLeft(this, x);
                    }
                }
            }
            else
            {
                if (viewport.IsEmpty)
                {
                    Height = 0;
                }
                else
                {
                    // Length and position are the viewport's share of the virtual height, scaled
                    // to the parent. For a 200 px parent, a 100 px viewport and VirtualHeight 400,
                    // the height is 50; a VerticalOffset of 200 puts the top at 100.
                    Height = parent.ActualHeight * viewport.Height / child.Height;
                    Canvas.SetTop(this, viewport.Top * parent.ActualHeight / child.Height);
                }
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Dragging is handed to ViewBoxDragMoveHelper, which is built around this thumb.
            new ViewBoxDragMoveHelper(this).StartDragMove();
        }

        public void OnDragMove()
        {
            var parent = this.Parent as FrameworkElement;

            _isUpdateByScrollThumb = true;

            if (Orientation == Orientation.Horizontal)
            {
                double x = Canvas.GetLeft(this);
            }
            else
            {
                double y = Canvas.GetTop(this);
                double parentHeight = parent.ActualHeight;
                // Reverses RefreshVisual's mapping: a top of 100 in a 200 px parent with
                // VirtualHeight 400 gives an offset of 200.
                double newVerticalOffset = y * Target.VirtualHeight / parentHeight;

                Target.VerticalOffset = newVerticalOffset;
            }

            // Cleared after the write so later view changes move the thumb again.
            _isUpdateByScrollThumb = false;
        }
    }
}
