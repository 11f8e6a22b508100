/*
 * Wraps an image-based symbol with a bindable bitmap, loaded once at size 24 when the view model
 * is created.
 */
namespace Norlenex.Symbols.ViewModels
{
	using Utils.MVVM;
    using System.Windows.Media.Imaging;
    using System.Windows.Media;

    public class ImageSymbolViewModel : SymbolViewModel
    {
        BitmapImage _imageSource;
        public ImageSymbolViewModel(Symbol symbol)
            : base(symbol)
        {
            ImageSource = SymbolsManager.GetImageSource(symbol, 24);
        }

        public BitmapImage ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                if (_imageSource != value)
                {
                    _imageSource = value;
                    // Raises a change only when a different image instance is assigned.
                    OnPropertyChanged(() => ImageSource);
                }
            }
        }
    }
}
