using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Reports
{
    /// <summary>
    /// Represents a report type.
    /// </summary>
    [DataContract]
    public enum ReportType
    {
        /// <summary>
        /// Shows a regular report.
        /// </summary>
        [EnumMember]
        [Description("Report")]
        Report,
        /// <summary>
        /// Shows an advanced report.
        /// </summary>
        [Description("Advanced report")]
        [EnumMember]
        AdvancedReport,
        /// <summary>
        /// Shows a regular grid extractor.
        /// </summary>
        [Description("Grid extractor")]
        [EnumMember]
        GridExtractor,
        /// <summary>
        /// Shows an advanced grid extractor
        /// </summary>
        [Description("Advanced grid extraactor")]
        [EnumMember]
        AdvancedGridExtractor,
        /// <summary>
        /// Shows a cache report.
        /// </summary>
        [EnumMember]
        [Description("Cache report")]
        CacheReport,
        /// <summary>
        /// Shows an advanced cache report
        /// </summary>
        [EnumMember]
        [Description("Advanced cache report")]
        AdvancedCacheReport,

        // Names the service (012/035) reads
        [EnumMember]
        Advanced,
        [EnumMember]
        AdvancedCacheSmsExport,
        [EnumMember]
        AdvancedGridExport,
        [EnumMember]
        Basic,
        [EnumMember]
        CacheSmsExport,
        [EnumMember]
        ChartExport,
        [EnumMember]
        Emailing,
        [EnumMember]
        Embedded,
        [EnumMember]
        GridExport,
        [EnumMember]
        OrderedReport,
        [EnumMember]
        PdfFile,
        [EnumMember]
        ProcessSummary,
        [EnumMember]
        ReportCreatedFromSnapshotSharedByServer,
        [EnumMember]
        Save,
        [EnumMember]
        Share,
        [EnumMember]
        SnapshotSharedByServer,
        [EnumMember]
        User
    }
}
