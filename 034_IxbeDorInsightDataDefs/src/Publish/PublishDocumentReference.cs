/*
 * Pairs a document reference item with the descriptor of the document it refers to, and serializes
 * both as data-contract members. The parameterless constructor leaves both values null. The other
 * constructor requires a reference item but accepts a null descriptor.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;


namespace IxbeDor.Insight.DataDefs.Publish
{
    [DataContract]
    public class PublishDocumentReference
    {
        private DocumentReferenceItem _referenceItem;
        private DocumentDescriptor _referenceItemDescriptor;

        public PublishDocumentReference()
        {
        }

        public PublishDocumentReference([NotNull] DocumentReferenceItem referenceItem, DocumentDescriptor referenceItemDescriptor)
        {
            // Only the reference item is checked, so ReferenceItemDescriptor may still end up
            // null.
            if (referenceItem == null) throw new ArgumentNullException("referenceItem");

            ReferenceItem = referenceItem;
            ReferenceItemDescriptor = referenceItemDescriptor;
        }

        [DataMember]
        public DocumentReferenceItem ReferenceItem
        {
            get { return _referenceItem; }
            set { _referenceItem = value; }
        }

        [DataMember]
        public DocumentDescriptor ReferenceItemDescriptor
        {
            get { return _referenceItemDescriptor; }
            set { _referenceItemDescriptor = value; }
        }
    }
}
