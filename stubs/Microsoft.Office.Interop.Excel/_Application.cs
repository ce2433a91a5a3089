// Stand-in for Microsoft.Office.Interop.Excel._Application (Excel COM interop, not here): what the
// reader calls on the application.
namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        Workbooks Workbooks { get; }

        WorksheetFunction WorksheetFunction { get; }

        void Quit();
    }
}
