using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Shared (admin) objects to import, with the documents they refer to.
    /// </summary>
    [DataContract]
    [Serializable]
    public class AdminImportData
    {
        private List<InsightObject> _objects = new List<InsightObject>();
        private List<ExportDocumentIdentificator> _referencedDocuments = new List<ExportDocumentIdentificator>();
        private Dictionary<Guid, string> _idsToName = new Dictionary<Guid, string>();

        [DataMember]
        public List<InsightObject> Objects
        {
            get { return _objects; }
            set { _objects = value ?? new List<InsightObject>(); }
        }

        [DataMember]
        public List<ExportDocumentIdentificator> ReferencedDocuments
        {
            get { return _referencedDocuments; }
            set { _referencedDocuments = value ?? new List<ExportDocumentIdentificator>(); }
        }

        /// <summary>
        /// The objects sorted by type, as the administration client lists them before an import.
        /// </summary>
        [DataMember]
        public InsightAuthenticationData Data { get; set; }

        [DataMember]
        public Dictionary<Guid, string> IdsToName
        {
            get { return _idsToName; }
            set { _idsToName = value ?? new Dictionary<Guid, string>(); }
        }
    }
}
