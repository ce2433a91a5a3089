using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    [Serializable]
    public class ChangeDimensionIdResult
    {
        /// <summary>
        /// False when a document could not take the new id; nothing was saved then.
        /// </summary>
        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public string FailReason { get; set; }

        /// <summary>
        /// The documents saved with the new id.
        /// </summary>
        [DataMember]
        public DocumentReferenceBase[] ChangedDocuments { get; set; }

        /// <summary>
        /// Copies of the changed documents as they were before the change.
        /// </summary>
        [DataMember]
        public DocumentModels.DocumentBase[] OldDocuments { get; set; }

        [DataMember]
        public List<Guid> ModifiedDocumentId { get; set; } = new List<Guid>();
    }
}
