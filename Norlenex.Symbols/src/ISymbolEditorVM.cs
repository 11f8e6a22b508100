/*
 * Defines a symbol-editor contract whose only event hands a chosen Symbol to listeners.
 */
using Norlenex.Symbols.ViewModels;
using Utils.MVVM;
using System.Windows.Threading;
using System.Timers;

namespace Norlenex.Symbols
{
    /// <summary>
    /// 特殊字符编辑器接口
    /// </summary>
    public interface ISymbolEditorVM
    {
        event InsertSymbolHandler OnInsertSymbol;
    }
}
