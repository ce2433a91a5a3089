/*
 * Holds one export of shared objects in serializable form: the objects, the documents they refer
 * to, a name for each referenced id, and the export's version, date and the user who made it. Each
 * collection starts empty, and its setter turns a null into a new empty one, so code reading an
 * instance can enumerate the collections without null checks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Shared (admin) objects exported together, with the documents they refer to.
    /// </summary>
    [DataContract]
    [Serializable]
    public class AdminExportData
    {
        private List<InsightObject> _objects = new List<InsightObject>();
        private List<ExportDocumentIdentificator> _referencedDocuments = new List<ExportDocumentIdentificator>();
        /// <summary>
        /// Keyed by object id, so one id holds only one name.
        /// </summary>
        private Dictionary<Guid, string> _idsToName = new Dictionary<Guid, string>();

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        /// <summary>
        /// Who exported.
        /// </summary>
        [DataMember]
        public string User { get; set; }

        [DataMember]
        public List<InsightObject> Objects
        {
            get { return _objects; }
            // A null assigned here becomes an empty list, including a null read back from
            // serialized data.
            set { _objects = value ?? new List<InsightObject>(); }
        }

        [DataMember]
        public List<ExportDocumentIdentificator> ReferencedDocuments
        {
            get { return _referencedDocuments; }
            set { _referencedDocuments = value ?? new List<ExportDocumentIdentificator>(); }
        }

        /// <summary>
        /// Names of the objects referred to, by id.
        /// </summary>
        [DataMember]
        public Dictionary<Guid, string> IdsToName
        {
            get { return _idsToName; }
            set { _idsToName = value ?? new Dictionary<Guid, string>(); }
        }
    }
}
