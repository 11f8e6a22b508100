/*
 * Flow document whose text runs containing the "[/norlenex|f|" tag are replaced by rendered
 * symbols. RfreshSymbolsLayout takes the symbols SymbolsManager.GetSymbols returns for each such
 * run. It inserts a Run for Text symbols, or a 24-size image for the others, before the original
 * run, tags each new inline with its Symbol, and then removes the run.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Norlenex.Symbols
{
    public class SymbolsDocument : FlowDocument
    {
        public void AddText(string text)
        { 
            Blocks.Add(new Paragraph(new Run(text)));
        }

        public void RfreshSymbolsLayout()
        {
            foreach (Paragraph block in Blocks)
            {
                // Iterates a copy because inlines are inserted and removed inside the loop.
                foreach (Inline inline in block.Inlines.ToList())
                {
                    Run run = inline as Run;
                    if (run == null || !run.Text.Contains(Symbol.SymbolStartSting))
                        continue;
                    foreach (var symbol in SymbolsManager.GetSymbols(run.Text))
                    {
                        Inline newInline;
                        if (symbol.SymbolType == SymbolType.Text)
                        {
                            newInline = new Run(symbol.Data);
                        }
                        else
                        {
                            newInline = new InlineUIContainer(new Image() { Source = SymbolsManager.GetImageSource(symbol, 24) });
                        }
                        newInline.Tag = symbol;
                        block.Inlines.InsertBefore(run, newInline);
                    }
                    block.Inlines.Remove(run);
                }
            }
        }
    }
}
