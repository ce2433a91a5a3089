/*
 * Reads rows from an Excel workbook through Excel COM interop and hands them to the parsing engine
 * as tab-delimited records. Create splits an optional "!sheet" suffix off the path and builds the
 * reader. The constructor starts a hidden Excel instance, opens the workbook read-only, picks the
 * sheet, deletes empty columns and sets RowCount, which Read uses to pull a block of cells into a
 * two-dimensional array and yield Row objects. Dispose releases the sheet, then the workbook, then
 * the application, and ProcessException runs Dispose before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Text;
using System.Threading;
using Excel = Microsoft.Office.Interop.Excel;
using log4net;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;


namespace IxbeDor.Insight.DataFileProcessor.ParsingEngine
{
    public sealed class ExcelRecordReader : RecordReader
    {
        /// <summary>
        /// Tries each extension in turn. A path ending with it opens the first sheet; otherwise it
        /// looks for extension plus "!" and takes the rest as the sheet name, e.g.
        /// "data.xlsx!Sales" gives sheet "Sales" and path "data.xlsx" (".xls!" does not match
        /// there). Returns null when no extension matches, or when construction fails and
        /// raiseError is false.
        /// </summary>
        public static ExcelRecordReader Create(ref string path, out string sheet, ParsingTemplateDS template, bool preview, ParsingLogger parsingLogger, bool raiseError = false)
        {
            sheet = null;
            try
            {
                foreach (string ext in FileExtensions)
                {
                    if (path.EndsWith(ext, StringComparison.InvariantCultureIgnoreCase))
                        return new ExcelRecordReader(path, ref sheet, template, preview, parsingLogger);

                    string extSheet = ext + SheetNameSeparator;
                    int extIndex = path.IndexOf(extSheet, StringComparison.InvariantCultureIgnoreCase);

                    if (extIndex >= 0)
                    {
                        sheet = path.Substring(extIndex + extSheet.Length);
                        // Length minus the sheet name minus one for the separator: 15 - 5 - 1 = 9
                        // characters, "data.xlsx".
                        path = path.Substring(0, path.Length - sheet.Length - 1);
                        return new ExcelRecordReader(path, ref sheet, template, preview, parsingLogger);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(typeof(ExcelRecordReader)).DebugFormat("ExcelReader failed to create for {0}!{1}:\n{2}", path, sheet ?? "", ex);

                if (raiseError)
                    throw ex;
            }
            return null;
        }

        private const char SheetNameSeparator = '!';
        private static readonly char[] ExcelDelimiters = { '\t' };
        private static readonly string[] FileExtensions = { ".xls", ".xlsx" };

        private Excel._Application _app;
        private Excel._Workbook _book;
        private Excel._Worksheet _sheet;
        /// <summary>
        /// Path, sheet and creation time, used only to tag log messages.
        /// </summary>
        private readonly string _logref;

        private ExcelRecordReader(string path, ref string sheet, ParsingTemplateDS template, bool preview, ParsingLogger parsingLogger)
            : base(path, template, preview, parsingLogger)
        {
            try
            {
                // Kills every process whose name starts with EXCEL and that has run more than 30
                // minutes; any failure while enumerating or killing is ignored.
                var processes = Process.GetProcesses();
                foreach (var process in processes)
                {
                    if (process.ProcessName.StartsWith("EXCEL", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (DateTime.Now.Subtract(process.StartTime).TotalMinutes > 30)
                        {
                            process.Kill();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Set before the sheet is resolved so error logging has a reference; rebuilt once the
            // sheet name is known.
            _logref = Path + SheetNameSeparator + sheet + '?' + DateTime.Now;

            // Rows are handled as tab-delimited text, so every template record is switched to tab
            // delimiting.
            TextDelimiters = ExcelDelimiters;
            foreach (var field in Template.Records)
            {
                field.DelimiterTab = true;
            }

            try
            {
                // The calling thread keeps the en-US culture after the constructor returns.
                Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
                var excel = new Excel.Application();
                excel.DisplayAlerts = false;
                excel.EnableEvents = false;
                excel.ShowWindowsInTaskbar = false;
                excel.ShowStartupDialog = false;
                _app = excel;

                object openArgsMissing = Type.Missing;
                // The two positional false arguments are Editable and Notify.
                _book = _app.Workbooks.Open(path, openArgsMissing,
                                            true /* ReadOnly */, openArgsMissing, openArgsMissing, openArgsMissing,
                                            true /* IgnoreReadOnlyRecomended */, openArgsMissing, openArgsMissing,
                                            false, false, openArgsMissing, openArgsMissing, openArgsMissing, openArgsMissing);

                // A null sheet means the first worksheet (1-based index), and its name is returned
                // through the ref parameter. A name that matches no sheet leaves _sheet null, so
                // GetLastCell throws and the catch below handles it.
                if (sheet == null)
                {
                    _sheet = _book.Worksheets[1];
                    sheet = _sheet.Name;
                }
                else
                    foreach (Excel._Worksheet wsh in _book.Sheets)
                        if (wsh.Name.Equals(sheet, StringComparison.InvariantCultureIgnoreCase))
                        {
                            _sheet = wsh;
                            break;
                        }

                _logref = path + SheetNameSeparator + sheet + '?' + DateTime.Now;

                // Both bounds are found before any columns are deleted.
                var lastCell = GetLastCell();
                var lastColumnCell = GetLastColumnCell();
                var columnsCount = lastColumnCell == null ? 0 : lastColumnCell.Column;
                int currentColumn = 1;
                // Deleting a column shifts the next one into the same index, so currentColumn
                // advances only past kept columns. Example: A empty, B filled, C empty, D filled
                // gives delete A, keep, delete, keep, leaving two columns.
                for (int i = 0; i < columnsCount; i++)
                {
                    if (_app.WorksheetFunction.CountA(_sheet.Columns[currentColumn, Type.Missing]) <= 0)
                    {
                        _sheet.Columns[currentColumn, Type.Missing].Delete();
                    }
                    else
                        currentColumn = currentColumn + 1;
                }
                // The last non-empty row's number, so leading blank rows are counted.
                RowCount = lastCell == null ? 0 : lastCell.Row;
                LogManager.GetLogger(typeof(ExcelRecordReader)).DebugFormat("ExcelReader created ({0})", _logref);
            }
            catch (Exception ex)
            {
                parsingLogger.Error("Can't create Excel reader: " + ex.Message, ex);
                ProcessException(ex);
            }

            if (PreviewMode)
                AutoDetectHeaderAndFooterIfNecessaryAndPossible();
        }

        /// <summary>
        /// Retries on that specific COM error code, sleeping 1 s, 2 s, … up to ten attempts (55 s
        /// in all), then makes one final unguarded call.
        /// </summary>
        private Excel.Range GetUsedRange()
        {
            bool needToRetry;
            Excel.Range sheetUsedRange = null;
            int retryCount = 0;

            do
            {
                try
                {
                    sheetUsedRange = _sheet.UsedRange;
                    needToRetry = false;
                }
                catch (COMException e)
                {
                    if (e.ErrorCode == unchecked((int)0x800AC472))
                    {
                        needToRetry = true;
                        retryCount++;
                        Thread.Sleep(retryCount * 1000);
                    }
                    else
                        throw;
                }
            }
            while (needToRetry && retryCount <= 9);

            return sheetUsedRange ?? _sheet.UsedRange;
        }

        /// <summary>
        /// Searching "*" backwards from A1 by rows wraps to the bottom of the sheet, giving a cell
        /// in the last non-empty row; formulas count as content. Null when the sheet has no
        /// content.
        /// </summary>
        private Excel.Range GetLastCell()
        {
            return _sheet.Cells.Find("*", _sheet.Rows[1, Type.Missing].Cells[1, 1],
                                Excel.XlFindLookIn.xlFormulas, Excel.XlLookAt.xlPart, Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlPrevious, false);
        }

        /// <summary>
        /// Same search by columns, giving a cell in the rightmost non-empty column.
        /// </summary>
        private Excel.Range GetLastColumnCell()
        {
            return _sheet.Cells.Find("*", _sheet.Rows[1, Type.Missing].Cells[1, 1],
                                Excel.XlFindLookIn.xlFormulas, Excel.XlLookAt.xlPart, Excel.XlSearchOrder.xlByColumns, Excel.XlSearchDirection.xlPrevious, false);
        }

        /// <summary>
        /// from is a zero-based row. Negative count means all but the last |count| rows, less from:
        /// RowCount 100, from 5, count -2 gives 93 rows. Negative from takes the last count rows:
        /// from -1, count 10 gives from 90.
        /// </summary>
        public override IEnumerable<Row> Read(int from, int count)
        {
            if (count == 0 || RowCount == 0)
                yield break;

            if (count > RowCount)
                count = RowCount;

            if (count < 0)
            {
                count = RowCount + count;
                if (from > 0)
                    count = count - from;
            }
            if (from < 0)
                from = RowCount - count;

            var lastColCell = GetLastColumnCell();
            int fromColInd = 0;
            // Columns span from A to the rightmost used column.
            int toColInd = fromColInd + lastColCell.Column - 1;
            int fromRowInd = from;
            int toRowInd = fromRowInd + count - 1;
            string fromCellName = GetCellName(fromColInd, fromRowInd);
            string toCellName = GetCellName(toColInd, toRowInd);

            var rng = _sheet.Range[fromCellName, toCellName];

            // A one-cell range returns a scalar rather than an array, so it is wrapped; the bounds
            // are read from the array because COM arrays start at 1 while the wrapper starts at 0.
            Object[,] data = rng.Value as Object[,] ?? new[,] { { rng.Value } };
            var firstRowIndex = data.GetLowerBound(0);
            var lastRowIndex = data.GetUpperBound(0);
            var firstColIndex = data.GetLowerBound(1);
            var lastColIndex = data.GetUpperBound(1);

            for (int index = firstRowIndex, fileIndex = from; index <= lastRowIndex; index++)
            {
                // Equals from plus the number of array rows already visited.
                ReadRowCount = from - firstRowIndex + index;
                string[] strValues = new String[lastColIndex - firstColIndex + 1];
                bool allRowEmpty = true;
                for (int j = firstColIndex; j <= lastColIndex; j++)
                {
                    // Blank cells come back as null, which Convert.ToString turns into an empty
                    // string.
                    var cellValue = Convert.ToString(data[index, j]);
                    strValues[j - firstColIndex] = cellValue;
                    if (cellValue != String.Empty)
                        allRowEmpty = false;
                }
                if (allRowEmpty)
                {
                    // A sheet whose only row is blank is reported as having no rows.
                    if (RowCount == 1)
                        RowCount = 0;
                    if (Template.IgnoreEmptyLines)
                        continue;
                }
                // Numbers are 1-based sheet rows, but fileIndex advances only for yielded rows, so
                // skipped empty lines take no number.
                yield return new Row(++fileIndex, strValues);
            }
        }

        /// <summary>
        /// Names in workbook order; on failure the reader is disposed and the exception rethrown,
        /// so null is never returned.
        /// </summary>
        public string[] GetSheetNames()
        {
            try { return _book.Worksheets.OfType<Excel.Worksheet>().Select(sheet => sheet.Name).ToArray();}
            catch (Exception ex) { ProcessException(ex); return null; }
        }

        /// <summary>
        /// Each release is attempted separately and errors are ignored, so later objects are still
        /// released. Fields are nulled so a second call, for instance after ProcessException, skips
        /// them.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // Collecting first finalizes stray runtime callable wrappers created by interop calls.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            if (_sheet != null)
            {
                try { Marshal.FinalReleaseComObject(_sheet); }
                catch (Exception) { }
                _sheet = null;
            }

            if (_book != null)
            {
                try { _book.Close(Type.Missing, Type.Missing, Type.Missing); } catch (Exception) { }
                try { Marshal.FinalReleaseComObject(_book); } catch (Exception) { }
                _book = null;
            }

            if (_app != null)
            {
                try { _app.Quit(); } catch (Exception) { }
                try { Marshal.FinalReleaseComObject(_app); } catch (Exception) { }
                _app = null;
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();

            LogManager.GetLogger(typeof(ExcelRecordReader)).DebugFormat("ExcelReader disposed ({0})", _logref);
        }

        /// <summary>
        /// Used by the constructor and GetSheetNames: Excel is released before the exception
        /// propagates, and _logref ties the log entry to the file.
        /// </summary>
        private void ProcessException(Exception ex)
        {
            Dispose();

            string msg = string.Format("ExcelReader error ({0})", _logref);
            LogManager.GetLogger(typeof(ExcelRecordReader)).Debug(msg);

            throw ex;
        }

        /// <summary>
        /// Bijective base-26 with zero-based inputs: column 27, row 4 becomes 28, remainder 1 gives
        /// "B", then 1 gives "A", so "AB5".
        /// </summary>
        public static string GetCellName(int column, int row)
        {
            var name = new StringBuilder();
            //column starts with zero!
            int columnNumber = column + 1;
            while (columnNumber > 0)
            {
                int rem = (columnNumber - 1) % 26;
                name.Insert(0, (char)('A' + rem));
                columnNumber = (columnNumber - 1) / 26;
            }
            name.Append(row + 1);
            return name.ToString();
        }
    }
}
