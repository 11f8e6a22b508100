/*
 * Shows a popup for picking a symbol and passes the choice to the command bound to InsertCommand.
 * The popup's grid is bound to a SymbolsToolViewModel, which is refreshed every time the popup
 * opens; the second constructor passes a list of symbol types to it. A symbol is inserted from the
 * Insert button or by double-clicking its image, and each inserted symbol is also recorded in the
 * shared list of latest symbols.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Norlenex.Symbols.ViewModels;
using Norlenex.Symbols.Converters;

namespace Norlenex.Symbols
{
    /// <summary>
    /// Interaction logic for SymbolsTool.xaml
    /// </summary>
    public partial class SymbolsTool : Popup
    {
        public SymbolsTool()
        {
            InitializeComponent();

            VM = new SymbolsToolViewModel();
            LayoutGrid.DataContext = VM;
        }
        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            VM.Refresh();
        }
        public SymbolsToolViewModel VM { get; private set; }

        public SymbolsTool(List<SymbolType> types)
        {
            InitializeComponent();
            VM = new SymbolsToolViewModel(types);
            LayoutGrid.DataContext = VM;
        }

        public static readonly DependencyProperty InsertCommandProperty =
            DependencyProperty.Register("InsertCommand", typeof(ICommand), typeof(SymbolsTool));

        public ICommand InsertCommand
        {
            get
            {
                return (ICommand)GetValue(InsertCommandProperty);
            }
            set
            {
                SetCurrentValue(InsertCommandProperty, value);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
        }

        private void InsertButton_Click(object sender, RoutedEventArgs e)
        {
            var symbolVM = SymbolsListBox.SelectedItem as SymbolViewModel;
            InsertSymbol(symbolVM);
           
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double click inserts.
            if (e.ClickCount == 2)
            {
                var element = sender as FrameworkElement;
                var symbolVM = element.DataContext as SymbolViewModel;
                InsertSymbol(symbolVM);
            }
        }

        /// <summary>
        /// Does nothing without a selected symbol or a bound command. Emoji are sent as Text
        /// symbols carrying the same Data, and the converted symbol is the one recorded as recent.
        /// </summary>
        private void InsertSymbol(SymbolViewModel symbolVM)
        {
            if (symbolVM != null && InsertCommand != null)
            {
                var symbol = symbolVM.Model;
                if(symbol.SymbolType == SymbolType.Emoji)
                {
                    symbol = new Symbol()
                    {
                        SymbolType = SymbolType.Text,
                        Data = symbol.Data
                    };
                }
                InsertCommand.Execute(symbol);
                CommonSymbolListViewModel.Instance.AddLatestSymbol(symbol);
            }
        }
    }
}
