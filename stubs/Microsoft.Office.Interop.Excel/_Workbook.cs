// Stand-in for Microsoft.Office.Interop.Excel._Workbook (Excel COM interop, not here).
namespace Microsoft.Office.Interop.Excel
{
    public interface _Workbook
    {
        Sheets Worksheets { get; }

        Sheets Sheets { get; }

        void Close(object SaveChanges, object Filename, object RouteWorkbook);
    }
}
