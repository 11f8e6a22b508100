/*
 * Main window: uses a new MainViewModel as data context and sets SymbolsTool's IsOpen when the
 * symbols button is clicked.
 */
using System.Windows;

namespace Demo
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainViewModel();
        }

        private void SymbolsButton_Click(object sender, RoutedEventArgs e)
        {
            SymbolsTool.IsOpen = true;
        }
    }
}
