/*
 * Moves tabular data between spreadsheets and DataTables. Export writes every cell of a table as
 * text into a new .xls sheet. Import and ImportByNPOI read a sheet with NPOI: Open picks the .xlsx
 * or .xls reader by extension, with the other as fallback, and each cell becomes its displayed
 * text. ImportByOffice and Read instead start Excel through interop, have it save the sheet as a
 * temporary CSV and parse that file. Both import paths name columns A, B, C and so on, treat the
 * first row as data, and report the sheet's real column and row counts beside the capped table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Reflection;
using NPOI.HSSF.UserModel;
using System.IO;
using NPOI.SS.UserModel;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using NPOI.XSSF.UserModel;
using System.Globalization;
using NPOI.SS.Util;
using Microsoft.VisualBasic.FileIO;

namespace Utils
{
    public class ExcelUtil
    {
        /// <summary>
        /// 获取DataTable的数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="colName">列名</param>
        /// <param name="row">列数（从1开始）</param>
        /// <returns></returns>
        public static string GetData(DataTable dt, string colName, int row)
        {
            // A null table, a row outside 1..Rows.Count or an empty name returns an empty string;
            // otherwise the row becomes a 0-based index.
            if (dt == null || row < 1 || dt.Rows.Count < row || string.IsNullOrEmpty(colName)) return string.Empty;
            row--;

            for (int i = 0; i < dt.Columns.Count; i++)
            {
                // Names must match exactly, case included; a missing column also ends in an empty
                // string, and a DBNull cell reads as empty.
                if(dt.Columns[i].ColumnName.Equals(colName))
                {
                    return dt.Rows[row][i].ToString();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// 获取数据列
        /// </summary>
        /// <returns></returns>
        public static List<string> GetColumns(DataTable dt)
        {
            // Null for a null table; otherwise the names come in column order.
            if (dt == null) return null;
            List<string> list  = new List<string>(dt.Columns.Count);
            foreach (DataColumn c in dt.Columns)
                list.Add(c.ColumnName);
            return list;
        }

        /// <summary>
        /// 获取数据行
        /// </summary>
        /// <returns></returns>
        public static int GetRowCount(DataTable dt, string columnName = "")
        {
            if (dt == null) return 0;
            // With a column named, rows at the end whose value in that column is null or empty are
            // not counted: values "a", "", "b", "", "" give 3. Empty values before the last
            // non-empty one still count.
            if (string.IsNullOrEmpty(columnName)) return dt.Rows.Count;

            int rCount = dt.Rows.Count;
            // Field<string> needs the column to exist and to hold strings, otherwise it throws.
            var cSource = dt.AsEnumerable().Select(d => d.Field<string>(columnName)).ToList();

            for (int i = cSource.Count - 1; i >= 0; i--)
            {
                if (string.IsNullOrEmpty(cSource[i])) rCount--;
                else break;
            }
            return rCount;
        }


        /// <summary>
        /// Writes only the rows, with no header of column names, into an .xls (HSSF) workbook; an
        /// existing file at fullFileName is replaced.
        /// </summary>
        public static bool Export(DataTable dt, string fullFileName, string sheetName = "Sheet1")
        {
            if (string.IsNullOrEmpty(fullFileName))
            {
                return false;
            }

            HSSFWorkbook hssfworkbook = null;
            FileStream file = null;
            try
            {
                file = new FileStream(fullFileName, FileMode.Create);
                //创建workbook
                hssfworkbook = new HSSFWorkbook();

                //创建sheet
                ISheet sheet = hssfworkbook.CreateSheet(sheetName);

                //循环填充数据
                IRow row;
                ICell cell;
                for (int r = 0; r < dt.Rows.Count; r++)
                {
                    row = sheet.CreateRow(r);
                    for (int c = 0; c < dt.Columns.Count; c++)
                    {
                        cell = row.CreateCell(c);
                        // Every value is stored as its ToString text, so numbers and dates become
                        // strings and DBNull becomes an empty cell.
                        cell.SetCellValue(dt.Rows[r].ItemArray[c].ToString());
                    }
                }

                hssfworkbook.Write(file);
                return true;
            }
            catch (Exception ex)
            {
                // Only the message goes into the new exception; the original type and stack trace
                // are not kept.
                throw new Exception(ex.Message);
            }
            finally
            {
                if (file != null)
                {
                    file.Dispose();
                    file.Close();
                }
            }
        }

      
        /// <summary>
        /// 获取sheet表名称
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static List<string> GetSheets(string filePath)
        {
            try
            {
                var list = new List<string>();
                // Open returns null for extensions other than .xlsx and .xls, which then fails on
                // NumberOfSheets and lands in the catch, as an unreadable file does.
                var workbook = Open(filePath);
                var sheetsCount = workbook.NumberOfSheets;
                for (var i = 0; i < sheetsCount; i++)
                {
                    list.Add(workbook.GetSheetName(i));
                }
                return list;
            }
            catch (Exception e)
            {
                LogUtil.Log(e);
                return null;
            }
        }

        /// <summary>
        /// 打开文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static IWorkbook OpenAsXSSF(string filePath)
        {
            // FileShare.ReadWrite allows opening a file that another process holds open for
            // writing; the workbook is built in the constructor, before the using block closes the
            // stream.
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return new XSSFWorkbook(fs);
            }

        }

        /// <summary>
        /// 打开文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static IWorkbook OpenAsHSSF(string filePath)
        {
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return new HSSFWorkbook(fs);
            }
        }

        private static IWorkbook Open(string filePath)
        {
            var fileInfo = new FileInfo(filePath);
            // The extension decides which reader is tried first, and if it fails the other format
            // is tried, so a file whose content does not match its extension still opens. An error
            // from the second attempt propagates, and any other extension returns null.
            string ext = fileInfo.Extension.ToLower();
            IWorkbook book = null;
            if (ext == ".xlsx")
            {
                try
                {
                    book = OpenAsXSSF(filePath);
                }
                catch (Exception)
                {
                    book = OpenAsHSSF(filePath);
                }
            }
            else if (ext == ".xls")
            {
                try
                {
                    book = OpenAsHSSF(filePath);
                }
                catch (Exception)
                {
                    book = OpenAsXSSF(filePath);
                }
            }
            return book;
        }

        /// <summary>
        /// Fallback text for a cell when DataFormatter throws: gives the raw value by cell type,
        /// without display formatting, and an empty string for a null cell or any error.
        /// </summary>
        private static string GetValue(ICell cell)
        {
            try
            {
                if (cell == null)
                {
                    return string.Empty;
                }

               
                switch (cell.CellType)
                {
                    case CellType.Unknown:
                        try
                        {
                            return cell.StringCellValue;
                        }
                        catch(Exception e)
                        {
                            LogUtil.Log(e);
                        }
                        break;
                    case CellType.Numeric://Numeric 数值类型  
                        // Uses the raw double and the current culture, so a date cell comes out as
                        // its serial number.
                        return cell.NumericCellValue.ToString();
                    case CellType.String://String 字符串类型  
                        return cell.StringCellValue;
                    case CellType.Formula://公式类型  
                        // A formula with a cached numeric result returns that number; any other
                        // result is read as text, and a failure there falls through to the empty
                        // string.
                        if (cell.CachedFormulaResultType == CellType.Numeric) return cell.NumericCellValue.ToString();
                        try
                        {
                            return cell.StringCellValue;
                        }
                        catch (Exception e)
                        {
                            LogUtil.Log(e);
                        } 
                        break;
                    case CellType.Blank://空数据类型处理  
                        return string.Empty;
                    case CellType.Boolean:
                        return cell.BooleanCellValue.ToString();
                    case CellType.Error:
                        // ErrorCellValue is the numeric error code, so this gives digits rather
                        // than an error name.
                        return cell.ErrorCellValue.ToString();
                }
            }
            catch (Exception e)
            {
                LogUtil.Log(e);
            }

            return string.Empty; 
        }
      
        /// <summary>
        /// 导入
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="sheetsIndex"></param>
        /// <returns></returns>
        public static DataTable Import(string filePath, int sheetsIndex,int maxColumnCount, int maxRowCount, out int actualColumnCount, out int actualRowCount)
        {
            DataTable dt = null;
            LogUtil.Debug("开始导入");
            try
            {
                dt = ImportByNPOI(filePath, sheetsIndex, maxColumnCount, maxRowCount, out actualColumnCount, out actualRowCount);
                LogUtil.Debug("成功导入");
            }
            catch (Exception e)
            {
                LogUtil.Debug(e.ToString());
                LogUtil.Debug("导入失败");
                // The out parameters must be assigned on every path, so a failed import reports
                // zero counts and returns null.
                actualColumnCount = 0;
                actualRowCount = 0;
            }

            return dt;
        }

        public static DataTable ImportByNPOI(string filePath, int sheetsIndex, int maxColumnCount, int maxRowCount, out int actualColumnCount, out int actualRowCount)
        {
            DataTable dt = null;

            DataRow dr = null;
            ISheet sheet = null;
            IRow row = null;
            ICell cell = null;
            int startRow = 0;
            actualColumnCount = 0;
            actualRowCount = 0;


            var book = Open(filePath);
            if (book != null)
            {
                // sheetsIndex is 0-based. The evaluator lets FormatCellValue show formula results,
                // and the formatter renders values as displayed, in the current UI culture.
                sheet = book.GetSheetAt(sheetsIndex);
                IFormulaEvaluator formulaEvaluator = book.GetCreationHelper().CreateFormulaEvaluator();
                DataFormatter dataFormatter = new DataFormatter(CultureInfo.CurrentUICulture, true);

                dt = new DataTable(sheet.SheetName);
                if (sheet != null)
                {
                    // LastRowNum is 0-based, so one is added; actualRowCount is taken before the
                    // cap at maxRowCount, so it reports the sheet's full count.
                    int rowCount = sheet.LastRowNum + 1;

                    if (rowCount > 0)
                    {
                        actualRowCount = rowCount;
                        rowCount = Math.Min(rowCount, maxRowCount);

                        IRow firstRow = sheet.GetRow(0);
                        // The first row alone sets the column count; a sheet with no row 0 gives
                        // null.
                        if (firstRow == null) return null;
                        // LastCellNum is one past the last cell index, so it is already a count.
                        int cellCount = firstRow.LastCellNum;
                        actualColumnCount = cellCount;

                        cellCount = Math.Min(cellCount, maxColumnCount);

                        // Names come from incrementing a char, so 28 columns give A to Z followed
                        // by '[' and a backslash.
                        char c = 'A';
                        for (int j = 0; j < cellCount; j++)
                        {
                            dt.Columns.Add(new DataColumn(c.ToString()));
                            c++;
                        }

                        // Row 0 is read as data too. A missing row, or one with no cells, is
                        // skipped rather than added blank, so later rows move up.
                        for (int i = startRow; i < rowCount; ++i)
                        {
                            row = sheet.GetRow(i);

                            if (row != null)
                            {
                                if (row.Cells == null || row.Cells.Count  == 0)
                                {
                                    continue;
                                }

                                dr = dt.NewRow();
                                // Only the table's columns are filled, so cells past the first
                                // row's width are dropped; cells before FirstCellNum stay DBNull.
                                for (short j = row.FirstCellNum; j < dt.Columns.Count; ++j)
                                {
                                    if (j < 0) continue;

                                    cell = row.GetCell(j);
                                    if (cell == null)
                                    {
                                        dr[j] = string.Empty;
                                        continue;
                                    }
                                    try
                                    {
                                        // Formulas are evaluated and the value is formatted as
                                        // shown in the sheet; if that throws, GetValue supplies
                                        // the raw value instead.
                                        dr[j] = dataFormatter.FormatCellValue(cell, formulaEvaluator);
                                    }
                                    catch(Exception e)
                                    {
                                        LogUtil.Log(e);
                                        dr[j] = GetValue(cell);
                                    }
                   
                                }
                                dt.Rows.Add(dr);
                            }
                        }
                    }

                }
            }

            if (dt == null) return null;

            //从最后一行开始，删除末尾的空行
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                // A row counts as empty when the text of every column, DBNull included, is empty.
                // Removal stops at the first non-empty row from the end, so empty rows in between
                // are kept.
                int emptyColumnCount = 0;
                var dataRow = dt.Rows[i];
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    if (string.IsNullOrEmpty(dataRow[j].ToString())) emptyColumnCount++;
                }

                if (emptyColumnCount >= dt.Columns.Count)
                {
                    dt.Rows.Remove(dataRow);
                }
                else
                {
                    //找到
                    break;
                }
            }

            return dt;
        }

        public static DataTable ImportByOffice(string filePath, int sheetsIndex, int maxColumnCount, int maxRowCount,out int actualColumnCount, out int actualRowCount)
        {
            return Read(filePath, sheetsIndex, maxColumnCount, maxRowCount, out actualColumnCount, out actualRowCount);
        }


        public static DataTable Read(string filePath, int sheetIndex, int maxColumnCount, int maxRowCount, out int actualColumnCount, out int actualRowCount)
        {
            // The sheet's real counts come from Excel; the temporary CSV is deleted in finally
            // even if parsing fails.
            string csvFilePath = GetCSVFile(filePath, sheetIndex, out actualColumnCount, out actualRowCount);
            DataTable dt;
            try
            {
                dt = GetDataTableFromCSVFile(csvFilePath, maxColumnCount, maxRowCount);
            }
            finally
            {
                File.Delete(csvFilePath);
            }

            return dt;
        }

        private static string GetCSVFile(string excelFilePath, int sheetIndex, out int actualColumnCount, out int actualRowCount)
        {
            var app = GetApplication(3000);

            try
            {
                // Turning alerts off keeps Excel from waiting on dialog prompts during SaveAs and
                // Close.
                app.DisplayAlerts = false;
                // Interop worksheet indexes start at 1, unlike the 0-based sheetIndex.
                int index = sheetIndex + 1;
                Microsoft.Office.Interop.Excel.Workbook openBook = app.Workbooks.Open(excelFilePath);
                Microsoft.Office.Interop.Excel.Workbook newBook = app.Workbooks.Add(1);
                Microsoft.Office.Interop.Excel.Worksheet sheet = openBook.Worksheets[index];

                // The counts are those of UsedRange, which starts at the first used cell rather
                // than at A1.
                actualColumnCount = sheet.UsedRange.Columns.Count;
                actualRowCount = sheet.UsedRange.Rows.Count;
                // The sheet is copied into a fresh workbook and every other sheet is removed, so
                // the CSV, which holds a single sheet, contains just this one.
                sheet.Copy(newBook.Sheets[1]);

                while (newBook.Sheets.Count > 1)
                {
                    newBook.Sheets[2].Delete();
                }
                Object missing = System.Reflection.Missing.Value;  //省略的参数
                // A GUID file name in the temp folder keeps concurrent calls from colliding.
                string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString() + ".csv");
                newBook.SaveAs(path, Microsoft.Office.Interop.Excel.XlFileFormat.xlCSV, missing, missing, false, false, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, missing, false, missing, missing, true);
                newBook.Close(Type.Missing, Type.Missing, Type.Missing);
                openBook.Close(Type.Missing, Type.Missing, Type.Missing); //关闭Workbook
                app.Quit();
                return path;
            }
            catch (Exception e)
            {
                // Excel is quit on failure too, before the error is rethrown.
                app.Quit();
                throw e;
            }
        }

     

        private static Microsoft.Office.Interop.Excel.Application GetApplication(int timeOut = 3000)
        {
            DateTime start = DateTime.Now;
            Microsoft.Office.Interop.Excel.Application excelApp = null;
            bool isInitialize = false; //初始化标记
            // Excel is created on a worker task so a slow or hung start cannot block this thread
            // past timeOut; the loop checks the flag every 10 ms.
            Task task = Task.Factory.StartNew(() =>
            {
                //加载Excel
                try
                {
                    excelApp = new Microsoft.Office.Interop.Excel.Application();
                }
                catch (Exception e)
                {
                    LogUtil.Log(e);
                }
                // Set even when creation failed, so the wait ends early with excelApp still null.
                isInitialize = true;
            });
            while (!isInitialize)
            {
                if ((DateTime.Now - start).TotalMilliseconds >= timeOut)
                {
                    break;
                }
                Thread.Sleep(10);
            }
            if (excelApp == null)
            {
                // If Excel appears after the timeout, this continuation quits it so no instance is
                // left running.
                task.ContinueWith(t => { if (excelApp != null) excelApp.Quit(); });
                throw new Exception("未能启动excel程序");
            }
            return excelApp;


        }



        private static DataTable GetDataTableFromCSVFile(string csvFilePath, int maxColumnCount, int maxRowCount)
        {
            DataTable dt = new DataTable();
            using (TextFieldParser textFieldParser = new TextFieldParser(csvFilePath, System.Text.Encoding.Default))
            {


                // Fields are split on commas and may be quoted, so values holding commas or line
                // breaks survive.
                textFieldParser.SetDelimiters(new string[] { "," });
                textFieldParser.HasFieldsEnclosedInQuotes = true;

                // The first record sets the column count, capped at maxColumnCount, and is also
                // added as the first data row; an empty file gives an empty table.
                string[] columns = textFieldParser.ReadFields();
                if (columns == null) return dt;

                char c = 'A';
                int columnCount = 0;
                foreach (string columnName in columns)
                {
                    // Column names are letters counted up from 'A', as in ImportByNPOI.
                    DataColumn dataColumn = new DataColumn(((char)(c + columnCount)).ToString());
                    dataColumn.AllowDBNull = true;
                    dt.Columns.Add(dataColumn);
                    columnCount++;
                    if (columnCount >= maxColumnCount)
                    {
                        break;
                    }
                }

                DataRow dataRow = dt.NewRow();
                AddRow(dt, columnCount, dataRow, columns);

                // rowCount already counts the first record, so with maxRowCount 3 the table gets
                // that record plus two more.
                int rowCount = 1;
                while (!textFieldParser.EndOfData)
                {
                    dataRow = dt.NewRow();
                    string[] fieldData = textFieldParser.ReadFields();
                    AddRow(dt, columnCount, dataRow, fieldData);
                    rowCount++;
                    if (rowCount >= maxRowCount)
                    {
                        break;
                    }
                }
            }
            return dt;
        }

        private static void AddRow(DataTable dataTable, int columnCount, DataRow dataRow, string[] fieldData)
        {
            // Fields beyond the column count are dropped, and missing ones leave the cell DBNull,
            // which AllowDBNull permits.
            for (int i = 0; i < fieldData.Length && i < columnCount; i++)
            {
                dataRow[i] = fieldData[i];
            }
            dataTable.Rows.Add(dataRow);
        }
    }
}
