/*
 * Hosts a bar code editor view whose bindings read from the BarCodeViewModel passed to the
 * constructor.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using Norlenex.Symbols.ViewModels;

namespace Norlenex.Symbols
{
    /// <summary>
    /// Interaction logic for BarCodeView.xaml
    /// </summary>
    public partial class BarCodeView : UserControl, IComponentConnector
    {
        public BarCodeView(BarCodeViewModel barCodeViewModel)
        {
            // The view model is assigned before the XAML content loads.
            DataContext = barCodeViewModel;
            InitializeComponent();
        }
    }
}
