/*
 * Backs a symbol picker with a category list, a selected category and a collection of symbol view
 * models for that category. Changing the selection raises a property change and calls Refresh.
 * Refresh reloads the collection from SymbolsManager, wrapping Emoji and Text symbols as string
 * view models and all other types as image view models.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Utils;
using Utils.MVVM;

namespace Norlenex.Symbols.ViewModels
{
    /// <summary>
    /// 符号工具类的ViewModel
    /// </summary>
    public class SymbolsToolViewModel : ObservableObject
    {
        private List<SymbolType> _symbolTypes;
        private SymbolType _selectedSymbolType;

        public SymbolsToolViewModel()
        {
            // Must exist before the selection is set, because the setter refreshes into this
            // collection.
            Symbols = new ThreadSafeObservableCollection<SymbolViewModel>();
            // Common (-3) differs from the field's default Text (0), so the setter runs and
            // performs the first Refresh.
            SelectedSymbolType = SymbolType.Common;
        }

        public SymbolsToolViewModel(List<SymbolType> types)
        {
            _symbolTypes = types;
            Symbols = new ThreadSafeObservableCollection<SymbolViewModel>();
            // An empty list, or one starting with Text, leaves the selection unchanged, so no
            // initial Refresh runs; a null list throws here.
            SelectedSymbolType = _symbolTypes.FirstOrDefault();
        }

        public List<SymbolType> SymbolTypes
        {
            get
            {
                if (_symbolTypes == null)
                {
                    // Built lazily when no list was given: every enum value except the categories
                    // removed below.
                    _symbolTypes = EnumHelper.GetValueList<SymbolType>();
                    _symbolTypes.Remove(SymbolType.Text);
                    _symbolTypes.Remove(SymbolType.SerialNumber);
                    _symbolTypes.Remove(SymbolType.Superscript);
                    _symbolTypes.Remove(SymbolType.Subscript);
                    _symbolTypes.Remove(SymbolType.Image);
                    _symbolTypes.Remove(SymbolType.BarCode);
                }
                return _symbolTypes;
            }
        }

        public SymbolType SelectedSymbolType
        {
            get { return _selectedSymbolType; }
            set
            {
                if(_selectedSymbolType != value)
                {
                    _selectedSymbolType = value;
                    OnPropertyChanged(() => SelectedSymbolType);
                    Refresh();
                }
            }
        }

        /// <summary>
        /// 刷新数据
        /// </summary>
        public void Refresh()
        {
            // Clearing first makes each refresh replace the contents rather than append to them.
            Symbols.Clear();
            var symbols = SymbolsManager.GetSymbols(_selectedSymbolType);
            foreach (var symbol in symbols)
            {
                if(symbol.SymbolType == SymbolType.Emoji || symbol.SymbolType == SymbolType.Text)
                {
                    Symbols.Add(new StringSymbolViewModel(symbol));
                }
                else
                {
                    Symbols.Add(new ImageSymbolViewModel(symbol));
                }
            }
        }


        /// <summary>
        /// 符号集合
        /// </summary>
        public ThreadSafeObservableCollection<SymbolViewModel> Symbols { get; private set; }
    }
}
