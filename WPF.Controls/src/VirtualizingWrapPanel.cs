using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace WPF.Controls
{
    /// <summary>
    /// 虚拟化的换行面板
    /// 项按第一项的大小排成等大的单元格，只生成可见行的容器
    /// 由ScrollThumb设置VerticalOffset滚动
    /// </summary>
    public class VirtualizingWrapPanel : VirtualizingPanel
    {
        /// <summary>
        /// VerticalOffset、VirtualHeight或面板大小改变时引发
        /// </summary>
        public event EventHandler VirtualViewChanged;

        /// <summary>
        /// _cellSize is the first realized container's desired size, and every item is laid out in
        /// a cell of that size.
        /// </summary>
        private double _verticalOffset;
        private double _virtualHeight;
        private Size _cellSize;
        private int _columns = 1;

        public VirtualizingWrapPanel()
        {
            // Rows scrolled partly out are arranged at negative y and would otherwise draw outside
            // the panel.
            this.ClipToBounds = true;
        }

        /// <summary>
        /// 垂直偏移，在0到VirtualHeight - ActualHeight之间
        /// </summary>
        public double VerticalOffset
        {
            get { return _verticalOffset; }
            set { SetVerticalOffset(value, this.ActualHeight); }
        }

        /// <summary>
        /// 全部行的高度
        /// </summary>
        public double VirtualHeight
        {
            get { return _virtualHeight; }
        }

        private void SetVerticalOffset(double value, double viewHeight)
        {
            // Min is applied before Max, so an extent shorter than the view gives 0. With
            // VirtualHeight 400 and a view of 100, 350 becomes 300 and -10 becomes 0.
            double offset = Math.Max(0, Math.Min(value, _virtualHeight - viewHeight));
            if (offset == _verticalOffset)
                return;
            _verticalOffset = offset;
            InvalidateMeasure();
            OnVirtualViewChanged();
        }

        private void OnVirtualViewChanged()
        {
            if (VirtualViewChanged != null)
            {
                VirtualViewChanged(this, EventArgs.Empty);
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // 先取InternalChildren，ItemContainerGenerator才可用
            UIElementCollection children = this.InternalChildren;
            ItemsControl owner = ItemsControl.GetItemsOwner(this);
            int itemCount = owner == null ? 0 : owner.Items.Count;

            // With nothing realized, only item 0 is generated, so that its size can set the cell
            // size.
            if (itemCount > 0 && children.Count == 0)
            {
                RealizeItems(0, 0);
            }
            _cellSize = children.Count > 0 ? children[0].DesiredSize : new Size();

            _columns = 1;
            if (_cellSize.Width > 0)
            {
                // Unbounded width puts every item in one row. A width of 350 with cells 100 wide
                // gives 3 columns.
                _columns = double.IsInfinity(availableSize.Width) ? Math.Max(1, itemCount) : Math.Max(1, (int)(availableSize.Width / _cellSize.Width));
            }
            int rows = (itemCount + _columns - 1) / _columns;

            double virtualHeight = rows * _cellSize.Height;
            double viewHeight = double.IsInfinity(availableSize.Height) ? virtualHeight : availableSize.Height;
            if (virtualHeight != _virtualHeight)
            {
                _virtualHeight = virtualHeight;
                OnVirtualViewChanged();
            }
            // Re-clamps the offset after the extent or the view shrinks, for example when items
            // are removed.
            SetVerticalOffset(_verticalOffset, viewHeight);

            int firstRow = 0;
            int lastRow = rows - 1;
            if (_cellSize.Height > 0)
            {
                // Offset 250, cell height 100 and view 300 give rows 2 to 5, since row 5 is partly
                // visible.
                firstRow = (int)(_verticalOffset / _cellSize.Height);
                lastRow = Math.Min(lastRow, (int)Math.Ceiling((_verticalOffset + viewHeight) / _cellSize.Height) - 1);
            }
            int firstIndex = firstRow * _columns;
            // With no items lastIndex is -1, so nothing is realized and every container is
            // removed.
            int lastIndex = Math.Min(itemCount - 1, (lastRow + 1) * _columns - 1);

            RealizeItems(firstIndex, lastIndex);
            CleanUpItems(firstIndex, lastIndex);

            double width = double.IsInfinity(availableSize.Width) ? _columns * _cellSize.Width : availableSize.Width;
            // Asks only for the view height; the rest of the extent is reached through
            // VerticalOffset.
            return new Size(width, viewHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            IItemContainerGenerator generator = this.ItemContainerGenerator;
            for (int i = 0; i < this.InternalChildren.Count; i++)
            {
                int itemIndex = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
                double x = itemIndex % _columns * _cellSize.Width;
                double y = itemIndex / _columns * _cellSize.Height - _verticalOffset;
                this.InternalChildren[i].Arrange(new Rect(new Point(x, y), _cellSize));
            }
            return finalSize;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            OnVirtualViewChanged();
        }

        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                    break;
            }
        }

        /// <summary>
        /// 生成并测量firstIndex到lastIndex的容器
        /// </summary>
        private void RealizeItems(int firstIndex, int lastIndex)
        {
            if (firstIndex > lastIndex)
                return;

            IItemContainerGenerator generator = this.ItemContainerGenerator;
            GeneratorPosition position = generator.GeneratorPositionFromIndex(firstIndex);
            // Offset 0 means the item already has a container at Index. Otherwise the new
            // container goes after child Index.
            int childIndex = position.Offset == 0 ? position.Index : position.Index + 1;

            using (generator.StartAt(position, GeneratorDirection.Forward, true))
            {
                for (int itemIndex = firstIndex; itemIndex <= lastIndex; itemIndex++, childIndex++)
                {
                    bool newlyRealized;
                    UIElement child = generator.GenerateNext(out newlyRealized) as UIElement;
                    if (newlyRealized)
                    {
                        if (childIndex >= this.InternalChildren.Count)
                        {
                            AddInternalChild(child);
                        }
                        else
                        {
                            InsertInternalChild(childIndex, child);
                        }
                        generator.PrepareItemContainer(child);
                    }
                    // Measured unbounded, so DesiredSize is the item's natural size, which the
                    // first child turns into the cell size.
                    child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                }
            }
        }

        /// <summary>
        /// 移除firstIndex到lastIndex以外的容器
        /// </summary>
        private void CleanUpItems(int firstIndex, int lastIndex)
        {
            IItemContainerGenerator generator = this.ItemContainerGenerator;
            // Walks backwards so that a removal does not shift children not yet visited.
            for (int i = this.InternalChildren.Count - 1; i >= 0; i--)
            {
                GeneratorPosition position = new GeneratorPosition(i, 0);
                int itemIndex = generator.IndexFromGeneratorPosition(position);
                if (itemIndex < firstIndex || itemIndex > lastIndex)
                {
                    generator.Remove(position, 1);
                    RemoveInternalChildRange(i, 1);
                }
            }
        }
    }
}
