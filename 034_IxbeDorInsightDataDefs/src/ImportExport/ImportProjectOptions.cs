using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.ImportExport
{
    [DataContract]
    [Serializable]
    public class ImportProjectOptions
    {
        /// <summary>
        /// Project export file (or its extracted folder) to import.
        /// </summary>
        [DataMember]
        public string ImportPath { get; set; }

        /// <summary>
        /// File with the data sources selected for the import (SelectedDatasourcesData); null: none.
        /// </summary>
        [DataMember]
        public string DatasourcesPath { get; set; }

        /// <summary>
        /// Documents chosen for the import; null imports all of them.
        /// </summary>
        [DataMember]
        public List<DocumentDescriptor> Documents { get; set; }

        /// <summary>
        /// Whether the exported table data is imported too.
        /// </summary>
        [DataMember]
        public bool ImportData { get; set; }

        /// <summary>
        /// Whether existing documents and locale tables are overwritten.
        /// </summary>
        [DataMember]
        public bool Overwrite { get; set; }
    }
}
