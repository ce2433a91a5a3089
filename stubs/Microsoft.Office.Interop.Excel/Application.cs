// Stand-in for Microsoft.Office.Interop.Excel.Application (Excel COM interop, not here): no Excel
// process; workbooks are read in-process by ExcelDataReader. The display settings are kept only.
namespace Microsoft.Office.Interop.Excel
{
    public class Application : _Application
    {
        public Application()
        {
            Workbooks = new Workbooks();
        }

        public bool DisplayAlerts { get; set; } = true;

        public bool EnableEvents { get; set; } = true;

        public bool ShowWindowsInTaskbar { get; set; } = true;

        public bool ShowStartupDialog { get; set; } = true;

        public Workbooks Workbooks { get; }

        public WorksheetFunction WorksheetFunction { get; } = new WorksheetFunction();

        public void Quit()
        {
            Workbooks.CloseAll();
        }
    }
}
