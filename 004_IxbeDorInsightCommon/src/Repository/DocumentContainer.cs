/*
 * Holds a document's descriptor, serialized body and outgoing references for storage. Id, Name,
 * Category and IsNew read and write the descriptor object itself, so the container shares that
 * state with anyone else holding the same descriptor. Only the Data setter raises the change flag;
 * the constructors, including the one that takes a body, leave it false.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.Common.Repository
{
    /// <summary>
    /// The stored form of a document: its descriptor, its serialized body and the references it
    /// holds. Setting Data marks the body as changed, so a save writes it.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DocumentContainer : IDocumentContainer
    {
        private DocumentDescriptor _descriptor;
        private byte[] _data;
        private bool _isDataChanged;
        /// <summary>
        /// Starts empty, so a new container has no references rather than null. References and
        /// SetReferences replace this list object instead of copying items into it.
        /// </summary>
        private List<DocumentReference> _references = new List<DocumentReference>();

        public DocumentContainer()
            : this(new DocumentDescriptor())
        {
        }

        public DocumentContainer(DocumentDescriptor descriptor)
        {
            // A null descriptor is kept as is. ToString copes with it, but Id, Name, Category and
            // IsNew would then throw NullReferenceException.
            _descriptor = descriptor;
        }

        /// <summary>
        /// For a body read from storage: it counts as unchanged.
        /// </summary>
        public DocumentContainer(DocumentDescriptor descriptor, byte[] data)
            : this(descriptor)
        {
            _data = data;
        }

        [DataMember]
        public DocumentDescriptor Descriptor
        {
            get { return _descriptor; }
            set { _descriptor = value; }
        }

        [DataMember]
        public byte[] Data
        {
            get { return _data; }
            set
            {
                _data = value;
                // Nothing in this class clears the flag again. Data-contract deserialization also
                // goes through this setter, so a deserialized container counts as changed.
                _isDataChanged = true;
            }
        }

        [DataMember]
        public List<DocumentReference> References
        {
            get { return _references; }
            set { _references = value; }
        }

        public bool IsDataChanged
        {
            get { return _isDataChanged; }
        }

        public bool IsNew
        {
            get { return _descriptor.IsNew; }
            set { _descriptor.IsNew = value; }
        }

        public Guid Id
        {
            get { return _descriptor.Id; }
            set { _descriptor.Id = value; }
        }

        public string Name
        {
            get { return _descriptor.Name; }
            set { _descriptor.Name = value; }
        }

        public string Category
        {
            get { return _descriptor.Category; }
            set { _descriptor.Category = value; }
        }

        public void SetReferences(List<DocumentReference> list)
        {
            _references = list;
        }

        public override string ToString()
        {
            return _descriptor == null ? base.ToString() : _descriptor.ToString();
        }
    }
}
