using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.ImportExport
{
    /// <summary>
    /// A project export file (root element "ProjectExportData"): who exported which project when,
    /// the versions it was written by, its documents and localization tables.
    /// </summary>
    [DataContract]
    public class ProjectExportData
    {
        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public string User { get; set; }

        /// <summary>
        /// Name of the exported project.
        /// </summary>
        [DataMember]
        public string Project { get; set; }

        /// <summary>
        /// Metadata version the export was written by (the update scripts start from it).
        /// </summary>
        [DataMember]
        public string ProjectVersion { get; set; }

        [DataMember]
        public string ProjectDataVersion { get; set; }

        /// <summary>
        /// Id of the project's data database document.
        /// </summary>
        [DataMember]
        public Guid DataDbId { get; set; }

        /// <summary>
        /// Comma-separated product versions the project may be imported into.
        /// </summary>
        [DataMember]
        public string SupportedInsightVersions { get; set; }

        [DataMember]
        public bool SupportNewInsightVersions { get; set; }

        /// <summary>
        /// True for the project file of an export to separate files (documents and localization
        /// tables are files of their own beside it).
        /// </summary>
        [DataMember]
        public bool IsSeparateFiles { get; set; }

        /// <summary>
        /// Table name → (key → translation).
        /// </summary>
        [DataMember]
        public Dictionary<string, Dictionary<string, string>> LocalizationTables { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        [DataMember]
        public List<ExportDocument> Documents { get; set; } = new List<ExportDocument>();

        /// <summary>
        /// The project file of an export to separate files: this export without its documents and
        /// localization tables, marked IsSeparateFiles.
        /// </summary>
        public ProjectExportData GetModifiedExportData()
        {
            var data = (ProjectExportData)MemberwiseClone();
            data.LocalizationTables = new Dictionary<string, Dictionary<string, string>>();
            data.Documents = new List<ExportDocument>();
            data.IsSeparateFiles = true;
            return data;
        }
    }
}
