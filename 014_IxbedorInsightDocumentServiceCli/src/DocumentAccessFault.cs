/*
 * Carries, as a serializable data contract, which right was requested and which document it was
 * requested on, identified by id, name and category. It can be built from a loaded document, whose
 * category is looked up through DocumentHandler, or from a descriptor that already holds its
 * category. The parameterless constructor serves deserialization.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace Ixbedor.Insight.DocumentServiceClient
{
    [DataContract]
    public class DocumentAccessFault
    {
        public DocumentAccessFault() { }

        public DocumentAccessFault(ERight requestedRight, DocumentBase document)
        {
            // A null document is rejected up front because the id, name and category are all read
            // from it.
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            RequestedRight = requestedRight;
            DocumentId = document.Id;
            DocumentName = document.Name;
            DocumentCategory = DocumentHandler.GetCategory(document);
        }

        public DocumentAccessFault(ERight requestedRight, DocumentDescriptor documentDescriptor)
        {
            RequestedRight = requestedRight;
            DocumentId = documentDescriptor.Id;
            DocumentName = documentDescriptor.Name;
            DocumentCategory = documentDescriptor.Category;
        }

        [DataMember]
        public ERight RequestedRight { get; set; }

        [DataMember]
        public Guid DocumentId { get; set; }

        [DataMember]
        public string DocumentName { get; set; }

        [DataMember]
        public string DocumentCategory { get; set; }
    }
}
