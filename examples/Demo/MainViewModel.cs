using System.Windows.Input;
using Norlenex.Symbols;
using Utils.MVVM;

namespace Demo
{
    /// <summary>
    /// The editor's view model: the symbols tool's insert command raises OnInsertSymbol, which the
    /// editor handles.
    /// </summary>
    public class MainViewModel : ISymbolEditorVM
    {
        public event InsertSymbolHandler OnInsertSymbol;

        public MainViewModel()
        {
            this.InsertCommand = new RelayCommand<Symbol>(this.InsertSymbol);
        }

        public ICommand InsertCommand { get; private set; }

        private void InsertSymbol(Symbol symbol)
        {
            if (this.OnInsertSymbol != null)
            {
                this.OnInsertSymbol(this, symbol);
            }
        }
    }
}
