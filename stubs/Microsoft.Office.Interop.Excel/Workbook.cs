// Stand-in for Microsoft.Office.Interop.Excel.Workbook (Excel COM interop, not here): every sheet
// of the file, read once into memory with ExcelDataReader (cell values as Excel gives them:
// double, DateTime, bool, string; empty cells null).
using System.Collections.Generic;
using System.IO;
using ExcelDataReader;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbook : _Workbook
    {
        private Workbook(List<Worksheet> sheets)
        {
            Worksheets = new Sheets(sheets);
        }

        public Sheets Worksheets { get; }

        public Sheets Sheets => Worksheets;

        /// <summary>
        /// Nothing is written back (the stand-in opens workbooks read-only).
        /// </summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
        }

        internal static Workbook Load(string path)
        {
            var sheets = new List<Worksheet>();
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    var rows = new List<List<object>>();
                    while (reader.Read())
                    {
                        var row = new List<object>(reader.FieldCount);
                        for (var i = 0; i < reader.FieldCount; i++)
                        {
                            var value = reader.GetValue(i);
                            row.Add(value is string text && text.Length == 0 ? null : value);
                        }
                        rows.Add(row);
                    }
                    sheets.Add(new Worksheet(reader.Name, rows));
                }
                while (reader.NextResult());
            }
            return new Workbook(sheets);
        }
    }
}
