/*
 * Writes a small table to a temporary .xls file before each test and deletes it afterwards, then
 * checks the NPOI import and export helpers against it. The checks cover sheet listing, the sizes
 * reported apart from the trimmed table, lookups by column letter and 1-based row, column and row
 * limits, and null for missing files. Further checks cover overwriting a larger file, a first row
 * that begins with empty cells, and the Excel-based import.
 */
using System;
using System.Data;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Utils;
using Xunit;

namespace Tests.Utils
{
    public class ExcelUtilTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own file name.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xls");

        public ExcelUtilTests()
        {
            var table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Count");
            table.Rows.Add("a", "1");
            table.Rows.Add("b, \"quoted\"", "2");
            table.Rows.Add("", "3");
            // These two all-empty rows trail the data, and the import is expected to drop them.
            table.Rows.Add("", "");
            table.Rows.Add("", "");
            Assert.True(ExcelUtil.Export(table, _path, "Data"));
        }

        public void Dispose()
        {
            File.Delete(_path);
        }

        [Fact]
        public void ExportedSheetIsListedAndImportedWithoutTrailingEmptyRows()
        {
            Assert.Equal(new[] { "Data" }, ExcelUtil.GetSheets(_path));

            int columnCount, rowCount;
            // The arguments are sheet index 0, at most 10 columns and at most 100 rows.
            DataTable table = ExcelUtil.Import(_path, 0, 10, 100, out columnCount, out rowCount);

            Assert.Equal(2, columnCount);
            // rowCount reports all five written rows, including the empty ones, while the returned
            // table keeps only the three rows up to the last non-empty one.
            Assert.Equal(5, rowCount);
            Assert.Equal(new[] { "A", "B" }, ExcelUtil.GetColumns(table));
            Assert.Equal(3, ExcelUtil.GetRowCount(table));
            // The third row's A cell is empty, so column A counts only rows 1 and 2.
            Assert.Equal(2, ExcelUtil.GetRowCount(table, "A"));
            Assert.Equal("b, \"quoted\"", ExcelUtil.GetData(table, "A", 2));
            Assert.Equal("3", ExcelUtil.GetData(table, "B", 3));
            // An unknown column (C) or a row past the table (4) gives an empty string, not an
            // exception.
            Assert.Equal(string.Empty, ExcelUtil.GetData(table, "C", 1));
            Assert.Equal(string.Empty, ExcelUtil.GetData(table, "A", 4));
        }

        [Fact]
        public void ExportOverALargerFileLeavesOnlyTheNewWorkbook()
        {
            var table = new DataTable();
            table.Columns.Add("Name");
            table.Rows.Add("new");
            string freshPath = _path + ".fresh.xls";
            try
            {
                Assert.True(ExcelUtil.Export(table, freshPath));
                using (var stream = new FileStream(_path, FileMode.Append))
                {
                    // Appending 200000 zero bytes makes the old file far larger than any new
                    // workbook. Equal lengths afterwards show that Export replaces the file
                    // instead of writing over its start and leaving the old tail.
                    stream.Write(new byte[200000], 0, 200000);
                }
                Assert.True(ExcelUtil.Export(table, _path));

                Assert.Equal(new FileInfo(freshPath).Length, new FileInfo(_path).Length);
            }
            finally
            {
                File.Delete(freshPath);
            }
        }

        [Fact]
        public void ImportKeepsTheColumnsOfAFirstRowStartingWithEmptyCells()
        {
            var book = new HSSFWorkbook();
            ISheet sheet = book.CreateSheet("Data");
            // The first row holds a cell only at index 2. Columns A to C must still come back, and
            // a2 from the next row must not be lost.
            sheet.CreateRow(0).CreateCell(2).SetCellValue("c1");
            IRow row = sheet.CreateRow(1);
            row.CreateCell(0).SetCellValue("a2");
            row.CreateCell(2).SetCellValue("c2");
            using (var stream = new FileStream(_path, FileMode.Create))
            {
                book.Write(stream);
            }

            int columnCount, rowCount;
            DataTable table = ExcelUtil.Import(_path, 0, 10, 100, out columnCount, out rowCount);

            Assert.Equal(new[] { "A", "B", "C" }, ExcelUtil.GetColumns(table));
            Assert.Equal("c1", ExcelUtil.GetData(table, "C", 1));
            Assert.Equal("a2", ExcelUtil.GetData(table, "A", 2));
            Assert.Equal("c2", ExcelUtil.GetData(table, "C", 2));
        }

        [Fact]
        public void ImportStopsAtTheGivenColumnAndRowCounts()
        {
            int columnCount, rowCount;
            // With limits of one column and two rows, only column A and the first two rows are
            // read.
            DataTable table = ExcelUtil.Import(_path, 0, 1, 2, out columnCount, out rowCount);

            Assert.Equal(new[] { "A" }, ExcelUtil.GetColumns(table));
            Assert.Equal(2, table.Rows.Count);
        }

        [Fact]
        public void ImportOfAMissingFileGivesNull()
        {
            int columnCount, rowCount;
            Assert.Null(ExcelUtil.Import(_path + ".missing.xls", 0, 10, 100, out columnCount, out rowCount));
            Assert.Null(ExcelUtil.GetSheets(_path + ".missing.xls"));
        }

        [Fact]
        public void ImportByOfficeReadsTheSheetThroughExcel()
        {
            int columnCount, rowCount;
            // Here the row limit of 3 caps the table at three rows, while rowCount still reports
            // the sheet's five.
            DataTable table = ExcelUtil.ImportByOffice(_path, 0, 10, 3, out columnCount, out rowCount);

            Assert.Equal(2, columnCount);
            Assert.Equal(5, rowCount);
            Assert.Equal(new[] { "A", "B" }, ExcelUtil.GetColumns(table));
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal("b, \"quoted\"", ExcelUtil.GetData(table, "A", 2));
            Assert.Equal("3", ExcelUtil.GetData(table, "B", 3));
        }
    }
}
