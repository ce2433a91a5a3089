// Stand-in for Microsoft.Office.Interop.Excel.XlFindLookIn (Excel COM interop, not here). Cells hold
// values only here, so formulas and values are searched alike.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlFindLookIn
    {
        xlFormulas = -4123,
        xlComments = -4144,
        xlValues = -4163
    }
}
