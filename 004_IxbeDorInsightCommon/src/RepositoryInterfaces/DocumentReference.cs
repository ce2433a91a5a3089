using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common.RepositoryInterfaces
{
    /// <summary>
    /// A stored reference between two documents: the document that holds it, the document it
    /// points to, and where in the holder it stands; or, for a usage search, the document looked
    /// for with the places it is used in.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DocumentReference
    {
        public DocumentReference()
        {
        }

        public DocumentReference(Guid documentId)
        {
            CurrentDocumentId = documentId;
        }

        public DocumentReference(Guid referencedDocumentId, Guid documentId, string documentPart, EPartType partType, string comment)
        {
            ReferencedDocumentId = referencedDocumentId;
            CurrentDocumentId = documentId;
            DocumentPart = documentPart;
            PartType = partType;
            Comment = comment;
        }

        [DataMember]
        public Guid CurrentDocumentId { get; set; }

        [DataMember]
        public Guid ReferencedDocumentId { get; set; }

        [DataMember]
        public string Documentcategory { get; set; }

        [DataMember]
        public string DocumentPart { get; set; }

        [DataMember]
        public EPartType PartType { get; set; }

        [DataMember]
        public string Comment { get; set; }

        [DataMember]
        public List<DocumentReferenceItem> References { get; set; } = new List<DocumentReferenceItem>();
    }

    /// <summary>
    /// One place a document is used in: the using document and the part of it.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DocumentReferenceItem
    {
        public DocumentReferenceItem()
        {
        }

        public DocumentReferenceItem(Guid usedInDocumentId)
        {
            UsedIn = usedInDocumentId;
        }

        public DocumentReferenceItem(Guid usedInDocumentId, string documentPart, EPartType partType, string comment)
        {
            UsedIn = usedInDocumentId;
            DocumentPart = documentPart;
            PartType = partType;
            Comment = comment;
        }

        [DataMember]
        public Guid UsedIn { get; set; }

        [DataMember]
        public string UsedInDocumentName { get; set; }

        [DataMember]
        public string UsedInDocumentCategory { get; set; }

        [DataMember]
        public Guid UsedInDocumentParentId { get; set; }

        [DataMember]
        public string DocumentPart { get; set; }

        [DataMember]
        public EPartType PartType { get; set; }

        [DataMember]
        public string Comment { get; set; }

        [DataMember]
        public bool CanDelete { get; set; } = true;
    }
}
