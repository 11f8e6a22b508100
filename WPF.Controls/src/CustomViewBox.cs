/*
 * Shows a child scaled inside a Canvas and sizes itself to the child's explicit Width and Height
 * times Scale times BaseScale. When loaded it centres itself in its parent, then recentres on each
 * parent resize and each DataContext change. UpdateScaleOnMouseWheel, called from outside, moves
 * Scale along a fixed ladder of zoom steps while Ctrl is held and keeps the point under the
 * pointer in place. Any Scale or BaseScale change resizes the box through OnScaleChanged and
 * UpdateSize, and dragging is handed to a helper built in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Utils;
using WPF.Controls.Helpers;

namespace WPF.Controls
{
    /// <summary>
    /// 自定义Viewbox控件
    /// 添加滚轮缩放功能
    /// </summary>
    public class CustomViewBox : System.Windows.Controls.Viewbox
    {
        public CustomViewBox()
        {
            this.Loaded += CustomViewBox_Loaded;
            _viewBoxDragMoveHelper = new ViewBoxDragMoveHelper(this);
        }

        /// <summary>
        /// 解决界面显示错误
        /// </summary>
        private void CustomViewBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Resetting DataContext to null and back makes the child's bindings re-evaluate
            // against the new context, with a layout pass after each step; the box size is then
            // recomputed from the child, and recentring is deferred through UIAction.DelayRun
            // instead of running at once.
            var ele = this.Child as FrameworkElement;
            ele.DataContext = null;
            this.Child.UpdateLayout();
            ele.DataContext = this.DataContext;
            this.Child.UpdateLayout();   
            this.OnChildDesiredSizeChanged(this.Child);
            this.UpdateLayout();
            UIAction.DelayRun(() => MoveToParentCenter(), 10);
        }

        /// <summary>
        /// 初始化控件加载位置
        /// </summary>
        private void CustomViewBox_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement parent = Parent as FrameworkElement;
            // Removing before adding keeps a single subscription when Loaded fires again, as it
            // does each time the box is re-attached to the tree; the same pattern guards the
            // DataContext handler.
            parent.SizeChanged -= Parent_SizeChanged;
            parent.SizeChanged += Parent_SizeChanged;
            MoveToParentCenter();
            this.DataContextChanged -= CustomViewBox_DataContextChanged;
			this.DataContextChanged += CustomViewBox_DataContextChanged;            
        }

        private void Parent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A canvas that the box has left is no longer followed.
            if (sender != Parent)
            {
                (sender as FrameworkElement).SizeChanged -= Parent_SizeChanged;
                return;
            }
            MoveToParentCenter();
        }

        public void MoveToParentCenter()
        {
            // Uses the Width and Height set by UpdateSize, not ActualWidth; e.g. a parent of
            // 800×600 and a box of 200×100 give Left 300 and Top 250, and a box larger than its
            // parent gets negative offsets. The attached Canvas values take effect only inside a
            // Canvas.
            FrameworkElement parent = Parent as FrameworkElement;
            double left = (parent.ActualWidth - this.Width) / 2;
            double top = (parent.ActualHeight - this.Height) / 2;
            //设置添加的控件位置
            Canvas.SetLeft(this, left);
            Canvas.SetTop(this, top);
        }

        /// <summary>
        /// 缩放程度          
        /// </summary>
        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            // SetCurrentValue leaves any binding on Scale in place, so a two-way binding still
            // sees changes made by the wheel.
            set { this.SetCurrentValue(ScaleProperty, value); }
        }

        /// <summary>
        /// 基本缩放程度   
        /// 根据初始控件大小计算
        /// </summary>
        public double BaseScale
        {
            get { return (double)GetValue(BaseScaleProperty); }
            set { SetCurrentValue(BaseScaleProperty, value); }
        }

        /// <summary>
        /// 值发生改变时引发
        /// </summary>  
        private static void OnScaleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            CustomViewBox viewBox = sender as CustomViewBox;
            viewBox.UpdateSize();
        }

        /// <summary>
        /// 实际缩放程度
        /// </summary>
        public double ActualScale
        {
            // E.g. Scale 2 with BaseScale 0.5 gives 1, which shows the child at its declared size.
            get { return this.Scale * this.BaseScale; }
        }

        /// <summary>
        /// 更新控件大小
        /// </summary>
        private void UpdateSize()
        {
            if (this.Child != null && this.Child is FrameworkElement)
            {
                var child = this.Child as FrameworkElement;
                // An auto-sized child (NaN Width or Height) leaves the box size untouched; a
                // 400×300 child at ActualScale 0.5 makes the box 200×150.
                if (double.IsNaN(child.Width) || double.IsNaN(child.Height)) return;
                this.Width = child.Width * this.ActualScale;
                this.Height = child.Height * this.ActualScale;
            }
        }

        /// <summary>
        /// 子控件大小修改时引发  
        /// </summary>
        protected override void OnChildDesiredSizeChanged(UIElement child)
        {
            // Applies UpdateSize's rule again whenever the child's desired size changes, so
            // resizing the child also resizes the box.
            base.OnChildDesiredSizeChanged(child);
            if (child != null && child is FrameworkElement)
            {
                var target = child as FrameworkElement;
                if (double.IsNaN(target.Width) || double.IsNaN(target.Height)) return;
                this.Width = target.Width * ActualScale;
                this.Height = target.Height * ActualScale;
            }
        }

        /// <summary>
        /// Must stay in ascending order, because the wheel search relies on it to find the step at
        /// or below the current Scale.
        /// </summary>
        private static List<double> _scales = new List<double>
        {
            0.0625,
            1d/12,
            0.125,
            1d/6d,
            0.25,
            1d/3,
            0.5,
            2d/3,
            1,
            1.5,
            2,
            3,
            4,
            6,
            8,
            12,
            16,
            24
        };

        /// <summary>
        /// 获取值缩放百分比数据
        /// </summary>
        public static List<double> DefalutScaleList
        {
            // Returns a copy, so callers cannot alter the ladder that the wheel logic indexes.
            get { return new List<double>(_scales); }
        }

        //依赖属性
        #region
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(
            "Scale", typeof(double), typeof(CustomViewBox), new PropertyMetadata((double)1, OnScaleChanged));

        public static readonly DependencyProperty BaseScaleProperty = DependencyProperty.Register(
            "BaseScale", typeof(double), typeof(CustomViewBox), new PropertyMetadata((double)1, OnScaleChanged));
        #endregion

        /// <summary>
        /// 拖动控件
        /// 处理控件拖动问题
        /// </summary>
        ViewBoxDragMoveHelper _viewBoxDragMoveHelper;

        public void StartDragMove()
        {
            _viewBoxDragMoveHelper.StartDragMove();
        }

        /// <summary>
        /// 获取viewbox
        /// </summary>
        public static CustomViewBox FindViewBox(FrameworkElement element)
        {
            // Returns the nearest CustomViewBox among the logical ancestors, never the element
            // itself, and returns null when the chain ends or reaches a parent that is not a
            // FrameworkElement.
            while (element != null)
            {
                if (element.Parent != null && element.Parent is CustomViewBox)
                {
                    return element.Parent as CustomViewBox;
                }

                element = element.Parent as FrameworkElement;
            }

            return null;
        }

        public void UpdateScaleOnMouseWheel(MouseWheelEventArgs e)
        {
            //实现滚轮控制缩放
            base.OnPreviewMouseWheel(e);

            // The size and the pointer positions are captured before Scale is assigned, because
            // that assignment resizes the box synchronously through OnScaleChanged.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                var oldScale = this.Scale;
                var oldWidth = this.Width;
                var oldHeight = this.Height;
                var mpOnScale = e.GetPosition(this);
                var mpOnCanvas = e.GetPosition(this.Parent as IInputElement);

                int index = 0;
                // E.g. Scale 1 matches index 8; Scale 1.2 stops at 1.5 with index 8, so wheel up
                // gives 1.5 and wheel down gives 2/3; Scale 0.05 gives index -1, which wheel up
                // turns into 0.0625; a Scale above 24 ends at index 17.
                for (int i = 0; i < _scales.Count; i++)
                {
                    if (_scales[i] == oldScale)
                    {
                        index = i;//找到当前scale在集合中的位置
                        break;
                    }
                    else if (_scales[i] > oldScale)
                    {
                        index = i - 1;//如果没找到 index直接赋集合中较小的数
                        break;
                    }
                    else
                    {
                        index = i;
                    }
                }

                //判断放大缩小
                if (e.Delta > 0)
                {
                    index++;  //向大于方向
                }
                else //向小于方向
                {
                    index--;
                }

                // When a wheel step starts from either end of the ladder, the index is clamped and
                // Scale stays the same.
                if (index < 0)
                    index = 0;
                if (index > _scales.Count - 1)
                    index = _scales.Count - 1;

                this.Scale = _scales[index];

                if (oldScale != this.Scale)
                {
                    //判断鼠标滚轮的时候光标是否是落在的image对象上
                    Rect imageBounds = new Rect(0, 0, oldWidth, oldHeight);
                    if (imageBounds.Contains(mpOnScale))
                    {
                        // Maps the pointer's fractional position in the old size onto the new
                        // size. E.g. a pointer at (50, 30) in a 200×100 box gives 0.25 and 0.3;
                        // after the box grows to 300×150 the offsets are 75 and 45, so Left
                        // becomes the pointer's X minus 75.
                        var mpOnControlX = mpOnScale.X / oldWidth;
                        var mpOnControlY = mpOnScale.Y / oldHeight;
                        // 计算当width之后实际的坐标偏置
                        var offsetX = this.Width * mpOnControlX;
                        var offsetY = this.Height * mpOnControlY;
                        //critical code
                        var left = mpOnCanvas.X - offsetX;
                        var top = mpOnCanvas.Y - offsetY;
                        Canvas.SetLeft(this, left);
                        Canvas.SetTop(this, top);
                        //end
                    }
                }
            }
        }
    }
}
