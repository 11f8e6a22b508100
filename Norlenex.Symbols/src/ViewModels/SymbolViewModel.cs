/*
 * Abstract observable base that holds the Symbol a derived view model presents.
 */
using Utils.MVVM;

namespace Norlenex.Symbols.ViewModels
{
    /// <summary>
    /// 符号基类
    /// </summary>
    public abstract class SymbolViewModel : ObservableObject
    {
        public SymbolViewModel(Symbol symbol)
        {
            Model = symbol;
        }

        /// <summary>
        /// Assigned only by the constructor.
        /// </summary>
        public Symbol Model { get; private set; }
    }
}
