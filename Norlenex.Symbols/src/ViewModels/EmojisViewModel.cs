/*
 * Builds the emoji palette once from a text resource embedded in the assembly and caches it for
 * every later read of Emojis.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Norlenex.Symbols.ViewModels
{
    public class EmojisViewModel
    {
        static List<Symbol> _emojis;
        public static List<Symbol> Emojis
        {
            get
            {
                if (_emojis == null)
                {
                    // Loaded on first access; later reads return the same list instance.
                    _emojis = GetEmojisFromResourceFile();
                }

                return _emojis;
            }
        }

        private static List<Symbol> GetEmojisFromResourceFile()
        {
            var assembly = typeof(EmojisViewModel).Assembly;
            var stream = assembly.GetManifestResourceStream("Norlenex.Symbols.Emojis.txt");

            using var sr = new StreamReader(stream);

            var emojis = new List<Symbol>();
            var line = sr.ReadLine();
            while (line != null)
            {
                line = line.Trim();
                // Spaces are removed from each trimmed line before it is split with
                // Utils.StringUtil.Split.
                line = line.Replace(" ", "");

                var codes = Utils.StringUtil.Split(line);

                foreach (var code in codes)
                {
                    // Pieces that are blank or only one char long are skipped.
                    if (!string.IsNullOrWhiteSpace(code) && code.Length > 1)
                    {
                        emojis.Add(new Symbol() { SymbolType = SymbolType.Emoji, Data = code });
                    }
                }

                line = sr.ReadLine();
            }

            return emojis;
        }


    }
}
