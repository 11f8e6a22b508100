/*
 * Exposes a text symbol's Data as an editable Content property for binding.
 */
namespace Norlenex.Symbols.ViewModels
{
	using Utils.MVVM;
    using System.Windows.Controls;
    using Norlenex.Symbols.Properties;

    public class StringSymbolViewModel : SymbolViewModel
    {
        public StringSymbolViewModel(Symbol symbol)
            : base(symbol)
        {
        }

        public string Content
        {
            get
            {
                return Model.Data;
            }
            set
            {
                // Writes straight into the model passed to the base and notifies only when the
                // text actually changes.
                if (Model.Data != value)
                {
                    Model.Data = value;
                    OnPropertyChanged(() => Content);
                }
            }
        }
    }
}
