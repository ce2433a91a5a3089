// Stand-in for Microsoft.Office.Interop.Excel.Workbooks (Excel COM interop, not here): opens a
// .xlsx/.xls file by reading all its sheets with ExcelDataReader. Workbooks are read-only here,
// whatever ReadOnly says; the other Open arguments have no meaning without Excel.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbooks
    {
        private readonly List<Workbook> open = new List<Workbook>();

        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            var book = Workbook.Load(Filename);
            open.Add(book);
            return book;
        }

        internal void CloseAll()
        {
            open.Clear();
        }
    }
}
