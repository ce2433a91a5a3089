// Stand-in for Microsoft.Office.Interop.Excel.WorksheetFunction (Excel COM interop, not here).
namespace Microsoft.Office.Interop.Excel
{
    public class WorksheetFunction
    {
        /// <summary>
        /// Number of non-empty cells in the range.
        /// </summary>
        public double CountA(object Arg1)
        {
            return ((Range)Arg1).CountNonEmpty();
        }
    }
}
