/*
 * Supplies the fixed virtual-directory names for the installed web parts. The HTML parts sit under
 * the "Insight" path, for example "Insight/Admin". Each getter returns a constant, and the class
 * has no setters.
 */
namespace Ixbedor.Insight.InstallManager.Model
{
    public class VirtualDirectories
    {
        public string ComponentDataServiceName
        {
            get { return "WcfDataService"; }
        }

        public string InsightHtmlName
        {
            get { return "Insight"; }
        }

        public string InsightAdminHtmlName
        {
            get { return "Insight/Admin"; }
        }

        public string InsightViewHtmlName
        {
            get { return "Insight/View"; }
        }

        public string InsightDataLoadHtmlName
        {
            get { return "Insight/DataLoad"; }
        }

        public string InsightStudioHtmlName
        {
            get { return "Insight/Studio"; }
        }

        public string InsightReportHtmlName
        {
            get { return "Insight/reporthtml"; }
        }
        public string DataFileProcessorServiceName
        {
            get { return "DataFileProcessorService"; }
        }

        public string InsightThemeManagerHtmlName
        {
            get { return "Insight/Themes"; }
        }
    }
}
