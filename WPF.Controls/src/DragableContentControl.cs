/*
 * A ContentControl made draggable by Utils.DragMoveHelper; the transparent background lets mouse
 * input reach empty areas too.
 */
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace WPF.Controls
{
    public class DragableContentControl : ContentControl
    {
        private Utils.DragMoveHelper _dragMoveHelper;

        public DragableContentControl()
        {
            this.Background = Brushes.Transparent;

            _dragMoveHelper = new Utils.DragMoveHelper(this);
        }
    }
}
