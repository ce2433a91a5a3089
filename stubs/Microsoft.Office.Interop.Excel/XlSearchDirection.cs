// Stand-in for Microsoft.Office.Interop.Excel.XlSearchDirection (Excel COM interop, not here).
namespace Microsoft.Office.Interop.Excel
{
    public enum XlSearchDirection
    {
        xlNext = 1,
        xlPrevious = 2
    }
}
