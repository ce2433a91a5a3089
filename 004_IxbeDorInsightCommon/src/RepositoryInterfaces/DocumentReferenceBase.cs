using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.Common.RepositoryInterfaces
{
    /// <summary>
    /// A link from one document to another by id and name; the document itself is loaded on
    /// demand and not serialized with the link.
    /// </summary>
    [DataContract]
    [Serializable]
    public abstract class DocumentReferenceBase : IDocumentReference, ICloneable
    {
        protected DocumentReferenceBase()
        {
        }

        protected DocumentReferenceBase(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        [DataMember, XmlAttribute]
        public Guid Id { get; set; }

        [DataMember, XmlAttribute]
        public string Name { get; set; }

        public virtual string Category => DocumentType?.Name;

        [XmlIgnore, IgnoreDataMember]
        public abstract Type DocumentType { get; }

        [XmlIgnore, IgnoreDataMember]
        public virtual IIdentifiable Document { get; set; }

        /// <summary>
        /// Called after the reference is read back; a derived reference sets up what it needs.
        /// </summary>
        public virtual void Init()
        {
        }

        public DocumentReferenceBase Clone()
        {
            return InternalClone();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        protected abstract DocumentReferenceBase InternalClone();

        public override bool Equals(object obj)
        {
            var other = obj as DocumentReferenceBase;
            return other != null && other.Id == Id && other.DocumentType == DocumentType;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A typed link to a document of type T.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DocumentReference<T> : DocumentReferenceBase, IDocumentReference<T> where T : IIdentifiable
    {
        public DocumentReference()
        {
        }

        public DocumentReference(Guid id) : base(id, null)
        {
        }

        public DocumentReference(Guid id, string name) : base(id, name)
        {
        }

        public DocumentReference(T document) : base(document == null ? Guid.Empty : document.Id, document == null ? null : document.Name)
        {
            base.Document = document;
        }

        /// <summary>
        /// A link to the document a descriptor describes (id and name; the document is not loaded).
        /// </summary>
        public DocumentReference(DocumentDescriptor descriptor) : base(descriptor.Id, descriptor.Name)
        {
        }

        public override Type DocumentType => typeof(T);

        /// <summary>
        /// Kept in the base Document, so a document set through DocumentReferenceBase is seen
        /// here too.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public new T Document
        {
            get => base.Document is T document ? document : default(T);
            set
            {
                base.Document = value;
                if (value != null)
                {
                    Id = value.Id;
                    Name = value.Name;
                }
            }
        }

        IIdentifiable IDocumentReference.Document => Document;

        private void SetDocument(IIdentifiable document)
        {
            base.Document = document;
        }

        protected override DocumentReferenceBase InternalClone()
        {
            var clone = new DocumentReference<T>(Id, Name);
            clone.SetDocument(base.Document);
            return clone;
        }
    }
}
