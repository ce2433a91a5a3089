// Stand-in for Microsoft.Office.Interop.Excel.XlSearchOrder (Excel COM interop, not here).
namespace Microsoft.Office.Interop.Excel
{
    public enum XlSearchOrder
    {
        xlByRows = 1,
        xlByColumns = 2
    }
}
