/*
 * Flags which optional components are part of the install. All five start false, the same as their
 * default values.
 */
namespace Ixbedor.Insight.InstallManager.Model
{
    public class InstalledFeatures
    {
        public InstalledFeatures()
        {
            this.ComponentDataService = false;
            this.InsightHtml = false;
            this.ImportExport = false;
            this.DataFileProcessorService = false;
            this.Scheduler = false;
        }

        public bool ComponentDataService { get; set; }

        public bool InsightHtml { get; set; }

        public bool DataFileProcessorService { get; set; }

        public bool ImportExport { get; set; }

        public bool Scheduler { get; set; }
    }
}
