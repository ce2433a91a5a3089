using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Reports
{
    /// <summary>
    /// How a grid is printed or exported: which records and drill-down levels, in which format, and
    /// which of these choices the export dialog shows.
    /// </summary>
    [DataContract]
    [Serializable]
    public class GridPrintSettings
    {
        private List<string> _affectedDriverGroups = new List<string>();

        [DataMember]
        public List<string> AffectedDriverGroups
        {
            get { return _affectedDriverGroups; }
            set { _affectedDriverGroups = value ?? new List<string>(); }
        }

        [DataMember]
        public int CurrentPage { get; set; }

        [DataMember]
        public EExportFormat ExportFormat { get; set; }

        [DataMember]
        public bool FlatExport { get; set; }

        [DataMember]
        public bool HideExportContent { get; set; }

        [DataMember]
        public bool HideExportFormat { get; set; }

        [DataMember]
        public bool HideFlatExport { get; set; }

        [DataMember]
        public bool IncludeInReportExtraction { get; set; }

        [DataMember]
        public bool PrintAllDrillDowns { get; set; }

        [DataMember]
        public bool PrintAllRecords { get; set; }

        [DataMember]
        public bool PrintBackground { get; set; }

        [DataMember]
        public bool PrintCellBorders { get; set; }

        [DataMember]
        public bool PrintCurrentState { get; set; }

        [DataMember]
        public bool PrintRowAlteration { get; set; }

        [DataMember]
        public bool ShowFilters { get; set; }

        [DataMember]
        public bool ShowGridFilter { get; set; }

        [DataMember]
        public bool UsePageSize { get; set; }

        /// <summary>
        /// Sets the records (current page or all pages) and drill-down levels (top only or all) an
        /// export takes.
        /// </summary>
        public void SetExportContent(GridExportContent content)
        {
            PrintAllRecords = content != GridExportContent.CurrentPageTopDrilldown;
            PrintAllDrillDowns = content == GridExportContent.AllPagesAllDrilldowns;
        }
    }
}
