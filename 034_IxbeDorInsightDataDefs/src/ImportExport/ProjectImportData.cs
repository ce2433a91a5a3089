using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.ImportExport
{
    [DataContract]
    [Serializable]
    public class ProjectImportData
    {
        public ProjectImportData()
        {
        }

        /// <summary>
        /// A result telling why the import file could not be read.
        /// </summary>
        public ProjectImportData(InsightExceptionType exceptionType)
        {
            ExceptionType = exceptionType;
        }

        /// <summary>
        /// Documents of the export offered for the import.
        /// </summary>
        [DataMember]
        public List<ExportDocument> Documents { get; set; }

        /// <summary>
        /// Whether the export holds table data (a Data folder).
        /// </summary>
        [DataMember]
        public bool HasData { get; set; }

        /// <summary>
        /// Folder the export was extracted to.
        /// </summary>
        [DataMember]
        public string ImportPath { get; set; }

        [DataMember]
        public InsightExceptionType? ExceptionType { get; set; }
    }
}
