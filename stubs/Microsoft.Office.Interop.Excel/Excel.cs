// Stand-in for the Excel program, which ExcelUtil.ImportByOffice drives through its interop
// assembly. It holds only the members ExcelUtil calls and does the work with NPOI: Open reads an
// .xls or .xlsx file, sheets hold the displayed text of their cells, and SaveAs with xlCSV writes
// the first sheet as comma-separated text with every field quoted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat
    {
        xlCSV = 6
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }

    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks();
        }

        public bool DisplayAlerts { get; set; }

        public Workbooks Workbooks { get; private set; }

        /// <summary>
        /// Quit does nothing in this stub, while Excel's Quit ends the application.
        /// </summary>
        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        public Workbook Open(string fileName)
        {
            var workbook = new Workbook();
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                IWorkbook book = WorkbookFactory.Create(stream);
                IFormulaEvaluator evaluator = book.GetCreationHelper().CreateFormulaEvaluator();
                var formatter = new DataFormatter(CultureInfo.CurrentCulture);
                for (int i = 0; i < book.NumberOfSheets; i++)
                {
                    ISheet sheet = book.GetSheetAt(i);
                    var rows = new List<List<string>>();
                    for (int r = 0; r <= sheet.LastRowNum; r++)
                    {
                        var values = new List<string>();
                        IRow row = sheet.GetRow(r);
                        for (int c = 0; row != null && c < row.LastCellNum; c++)
                        {
                            ICell cell = row.GetCell(c);
                            values.Add(cell == null ? string.Empty : formatter.FormatCellValue(cell, evaluator));
                        }
                        rows.Add(values);
                    }
                    workbook.Sheets.Insert(workbook.Sheets.Count, new Worksheet(workbook, rows));
                }
            }
            return workbook;
        }

        /// <summary>
        /// A new workbook with one empty sheet, whatever the template.
        /// </summary>
        public Workbook Add(object template)
        {
            // The template argument is ignored here and the workbook always gets one empty sheet,
            // while Excel builds the new workbook from the template.
            var workbook = new Workbook();
            workbook.Sheets.Insert(0, new Worksheet(workbook, new List<List<string>>()));
            return workbook;
        }
    }

    public class Workbook
    {
        internal Workbook()
        {
            Sheets = new Sheets();
        }

        public Sheets Sheets { get; private set; }

        public Sheets Worksheets
        {
            get { return Sheets; }
        }

        public void SaveAs(object fileName, object fileFormat, object password, object writeResPassword, object readOnlyRecommended, object createBackup,
            XlSaveAsAccessMode accessMode, object conflictResolution, object addToMru, object textCodepage, object textVisualLayout, object local)
        {
            // Only xlCSV is accepted here and the password and other arguments are ignored, while
            // Excel's SaveAs writes many formats.
            if (!(fileFormat is XlFileFormat) || (XlFileFormat)fileFormat != XlFileFormat.xlCSV)
            {
                throw new NotSupportedException("Only xlCSV is written.");
            }

            Worksheet sheet = Sheets[1];
            int columnCount = sheet.UsedRange.Columns.Count;
            var text = new StringBuilder();
            foreach (var row in sheet.Values)
            {
                var fields = Enumerable.Range(0, columnCount).Select(c => c < row.Count ? row[c] : string.Empty);
                // Every field is quoted here, while Excel's CSV quotes only the fields that need
                // it.
                text.Append(string.Join(",", fields.Select(f => "\"" + f.Replace("\"", "\"\"") + "\"")));
                text.Append("\r\n");
            }
            File.WriteAllText((string)fileName, text.ToString(), new UTF8Encoding(false));
        }

        public void Close(object saveChanges, object fileName, object routeWorkbook)
        {
        }
    }

    /// <summary>
    /// The sheets of a workbook, numbered from 1 as in Excel.
    /// </summary>
    public class Sheets
    {
        private readonly List<Worksheet> _sheets = new List<Worksheet>();

        public int Count
        {
            get { return _sheets.Count; }
        }

        public Worksheet this[object index]
        {
            // Only a 1-based number works as the index here, while Excel also takes a sheet name.
            get { return _sheets[Convert.ToInt32(index) - 1]; }
        }

        internal int IndexOf(Worksheet sheet)
        {
            return _sheets.IndexOf(sheet);
        }

        internal void Insert(int position, Worksheet sheet)
        {
            _sheets.Insert(position, sheet);
        }

        internal void Remove(Worksheet sheet)
        {
            _sheets.Remove(sheet);
        }
    }

    public class Worksheet
    {
        private readonly Workbook _workbook;

        internal Worksheet(Workbook workbook, List<List<string>> rows)
        {
            _workbook = workbook;
            Values = rows;
        }

        internal List<List<string>> Values { get; private set; }

        public Range UsedRange
        {
            get { return new Range(Values.Count, Values.Count == 0 ? 0 : Values.Max(r => r.Count)); }
        }

        /// <summary>
        /// Places a copy of this sheet's values before the given sheet, in that sheet's workbook.
        /// </summary>
        public void Copy(object before)
        {
            var target = (Worksheet)before;
            var copy = new Worksheet(target._workbook, Values);
            target._workbook.Sheets.Insert(target._workbook.Sheets.IndexOf(target), copy);
        }

        public void Delete()
        {
            _workbook.Sheets.Remove(this);
        }
    }

    public class Range
    {
        private readonly int _rowCount;
        private readonly int _columnCount;

        internal Range(int rowCount, int columnCount)
        {
            _rowCount = rowCount;
            _columnCount = columnCount;
        }

        public int Count
        {
            get { return _rowCount * _columnCount; }
        }

        public Range Rows
        {
            get { return new Range(_rowCount, 1); }
        }

        public Range Columns
        {
            get { return new Range(1, _columnCount); }
        }
    }
}
