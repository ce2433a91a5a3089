using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Project;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// Base of every project document: its identity (id, name, parent folder, owner) and a
    /// description; the storage serializes derived documents by their DocumentSerialization
    /// attribute.
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable]
    public abstract class DocumentBase : IIdentifiable
    {
        private string _name;

        protected DocumentBase()
        {
        }

        protected DocumentBase(Guid id, string name)
        {
            Id = id;
            _name = name;
        }

        [DataMember]
        [XmlAttribute]
        [Browsable(false)]
        public Guid Id { get; set; }

        /// <summary>
        /// When the stored document was last changed (set by the storage on load; a save of an
        /// older copy is refused).
        /// </summary>
        [DataMember]
        [XmlIgnore]
        [Browsable(false)]
        public DateTime LastModificationDate { get; set; }

        [DataMember]
        [XmlAttribute]
        [DisplayName("Name")]
        public virtual string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [DataMember]
        [XmlAttribute]
        [Browsable(false)]
        public Guid ParentId { get; set; }

        [DataMember]
        [XmlAttribute]
        [Browsable(false)]
        public string OwnerId { get; set; }

        [DataMember, XmlIgnore, Browsable(false)]
        public string DocumentDescription { get; set; }

        /// <summary>
        /// Returns the document as the user sees it in his language; documents with nothing to
        /// translate return themselves.
        /// </summary>
        public virtual DocumentBase Localize(ProjectStorageHolder holder, User user)
        {
            return this;
        }

        /// <summary>
        /// A copy of the whole document made by serializing it.
        /// </summary>
        public T DeepClone<T>() where T : DocumentBase
        {
            return CloneUtils.DeepClone((T)this);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
