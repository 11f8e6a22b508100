/*
 * A Button that adds an image source and an image width and height as dependency properties. The
 * static constructor overrides DefaultStyleKey, so WPF looks up a style keyed to ImageButton
 * instead of reusing Button's. Image defaults to null, and both size properties default to NaN.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPF.Controls
{
    public class ImageButton : Button
    {
        static ImageButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
        }
        #region DependencyProperties

        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
            "Image", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null));

        /// <summary>
        /// NaN is WPF's value for an unset size; assigned to an element's Width or Height, it
        /// leaves that element sized automatically.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register(
            "ImageWidth", typeof(double), typeof(ImageButton), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register(
            "ImageHeight", typeof(double), typeof(ImageButton), new PropertyMetadata(double.NaN));

        #endregion

        public ImageSource Image
        {
            get { return GetValue(ImageProperty) as ImageSource; }
            set { SetValue(ImageProperty, value); }
        }

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }
        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }
    }
}
