// Stand-in for Microsoft.Office.Interop.Excel.XlLookAt (Excel COM interop, not here).
namespace Microsoft.Office.Interop.Excel
{
    public enum XlLookAt
    {
        xlWhole = 1,
        xlPart = 2
    }
}
