using Norlenex.Symbols;

namespace Norlenex.Symbols
{
    /// <summary>
    /// 插入符号的委托
    /// </summary>
    public delegate void InsertSymbolHandler(object sender, Symbol symbol);
}
