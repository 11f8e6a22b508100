using System.Windows;
using System.Windows.Documents;

namespace Norlenex.Symbols
{
    public class SymbolsDocument : FlowDocument
    {
        public void AddText(string text)
        { 
        }

        public void RfreshSymbolsLayout()
        {
            // Every block must be a Paragraph. The typed foreach casts each block and throws on
            // any other kind.
            foreach (Paragraph block in Blocks)
            {
                foreach (Inline inline in block.Inlines)
                {
                    Run run = inline as Run;
                    InlineUIContainer s = new InlineUIContainer();
                }
            }
        }
    }
}
