/*
 * Keeps the list of recently used symbols in memory and on disk in step. The private constructor
 * loads the file and only then subscribes to CollectionChanged, so loading does not write the file
 * back. From then on, every insert or removal rewrites the whole file. AddLatestSymbol runs its
 * update through UIAction.Run, moving or inserting the symbol at the front and trimming the last
 * entry past the cap.
 */
namespace Norlenex.Symbols.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Norlenex.Symbols.Properties;
    using Utils;
    using Utils.MVVM;
    using System.Windows;

    /// <summary>
    /// Singleton list of recently used symbols, newest first, capped at 30. It is kept as JSON
    /// under Documents\Norlenex\{process name}\Data.
    /// </summary>
    public class CommonSymbolListViewModel : ObservableObject
    {
        private static readonly string SymbolsFileName = "CommonSymbols.json";
        public const int MaxSymbolsCount = 30;

        static CommonSymbolListViewModel()
        {
            Instance = new CommonSymbolListViewModel();
        }

        private CommonSymbolListViewModel()
        {
            this.Symbols = new ObservableCollection<Symbol>();
            this.LoadSymbols();
            this.Symbols.CollectionChanged += this.Symbols_CollectionChanged;
        }

        private void Symbols_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.SaveLatestSymbols();
        }

        public static CommonSymbolListViewModel Instance { get; private set; }

        public ObservableCollection<Symbol> Symbols { get; private set; }

        private void LoadSymbols()
        {
            var filePath = this.GetSymbolsFilePath();

            this.Symbols.Clear();

            // No file yet means an empty list; the cap is applied only when adding, not when
            // loading.
            if (File.Exists(filePath))
            {
                var json = File.ReadAllText(filePath, Encoding.UTF8);

                var symbols = JsonUtil.Deserialize<List<Symbol>>(json);
                // A file that deserializes to null leaves the list empty.
                if (symbols == null) return;
                foreach (var symbol in symbols)
                {
                    this.Symbols.Add(symbol);
                }
            }
        }

        private void SaveLatestSymbols()
        {
            var filePath = this.GetSymbolsFilePath();

            var json = JsonUtil.ToJsonString(this.Symbols);
			var dir = Path.GetDirectoryName(filePath);

			// Creates the data folder on the first save.
			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}

			File.WriteAllText(filePath, json, Encoding.UTF8);
        }

        public void AddLatestSymbol(Symbol symbol)
        {
            UIAction.Run(() =>
            {
                // A symbol counts as already present when both type and Data match; that entry is
                // removed so the new one moves to the front instead of appearing twice.
                var existingSymbol = this.Symbols.FirstOrDefault<Symbol>((s) => s.SymbolType == symbol.SymbolType && s.Data == symbol.Data);
                if (existingSymbol != null)
                {
                    this.Symbols.Remove(existingSymbol);
                }

                this.Symbols.Insert(0, symbol);
                // Each Remove, Insert and RemoveAt raises CollectionChanged, so one call can save
                // the file up to three times; only the last entry is dropped.
                if (this.Symbols.Count > MaxSymbolsCount)
                {
                    this.Symbols.RemoveAt(this.Symbols.Count - 1);
                }
            });
        }

        private string GetSymbolsFilePath()
        {
            // The process name is part of the path, so each executable keeps its own list.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                 "Norlenex",
                 Process.GetCurrentProcess().ProcessName,
                 "Data",
                 SymbolsFileName);
        }
    }
}
