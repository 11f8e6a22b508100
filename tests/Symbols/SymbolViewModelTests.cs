/*
 * Checks symbol storage and the serial number view model. Recent symbols saved as JSON in a data
 * folder under the documents folder must come back as the Common category. A serial number's start
 * and end must be shown in the width of its format.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Norlenex.Symbols;
using Norlenex.Symbols.ViewModels;
using Utils;
using Xunit;

namespace Tests.Symbols
{
    public class SymbolViewModelTests
    {
        [Fact]
        public void RecentSymbolsAreReadBackFromTheirFileAsTheCommonCategory()
        {
            var home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // HOME points at a fresh temporary folder so the data folder is built under it, and
            // the StartsWith assertion stops the test before writing if the documents folder does
            // not follow HOME.
            Environment.SetEnvironmentVariable("HOME", home);
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "Norlenex", Process.GetCurrentProcess().ProcessName, "Data");
            Assert.StartsWith(home, directory);
            Directory.CreateDirectory(directory);
            var saved = new List<Symbol>()
            {
                new Symbol() { SymbolType = SymbolType.Text, Data = "\U0001F600" },
                new Symbol() { SymbolType = SymbolType.Units, Data = "07" },
            };
            File.WriteAllText(Path.Combine(directory, "CommonSymbols.json"), JsonUtil.ToJsonString(saved));

            var symbols = SymbolsManager.GetSymbols(SymbolType.Common).ToList();

            Assert.Equal(new[] { SymbolType.Text, SymbolType.Units }, symbols.Select(s => s.SymbolType));
            Assert.Equal(new[] { "\U0001F600", "07" }, symbols.Select(s => s.Data));
            // Malformed JSON gives null rather than an exception.
            Assert.Null(JsonUtil.Deserialize<List<Symbol>>("[{"));
            Directory.Delete(home, true);
        }

        [Fact]
        public void SerialNumberInputIsShownInTheWidthOfItsFormat()
        {
            // Data is start=end=format: 7 in the width of 000 is shown as 007, and the end 20 as
            // 020.
            var viewModel = new SerialNumberViewModel(new Symbol() { SymbolType = SymbolType.SerialNumber, Data = "7=20=000-999" });
            Assert.Equal("7", viewModel.Start);
            Assert.Equal("007", viewModel.DisplayStart);
            Assert.Equal("020", viewModel.DisplayEnd);

            viewModel.Format = "0-999";
            // Changing the format empties Start, and under 0-999 a start typed as 007 is shown as
            // 7.
            Assert.Equal("", viewModel.Start);
            viewModel.Start = "007";
            Assert.Equal("7", viewModel.DisplayStart);

            viewModel.Format = "0.0-99.0";
            viewModel.End = "07.5";
            Assert.Equal("07.5", viewModel.DisplayEnd);
        }
    }
}
