using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// Represents the document reference for DocumentBase descendant to other DocumentBase descendant
    /// </summary>
    [DataContract(
        Namespace = "http://vendor.example/Insight/2011/1201", Name = "DocumentReferenceInfo", IsReference = true)]
    [Serializable]
    public class DocumentReferenceInfo : ICanBeInited
    {
        /// <summary>
        /// Used for unresolved references whose type is known only in memory.
        /// </summary>
        public DocumentReferenceInfo([NotNull] DocumentReferenceBase documentReferenceBase, Type type)
        {
            DocumentReferenceBase = documentReferenceBase;
            DocumentType = type;
        }

        /// <summary>
        /// For subclasses that have no DocumentReferenceBase; it stays null.
        /// </summary>
        protected DocumentReferenceInfo(string documentPart)
        {
            DocumentPart = documentPart;
        }

        public DocumentReferenceInfo(string s, string documentPart)
        {
            // The first argument is a localization key, not literal comment text.
            Comment = Localizer.GetString(s);
            DocumentPart = documentPart;
        }

        public DocumentReferenceInfo([NotNull] DocumentReferenceBase reference)
        {
            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }
            DocumentReferenceBase = reference;
        }

        /// <summary>
        /// If true, means that you should call "clean" method before deleting document
        /// </summary>
        public virtual bool IsWeak
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Cleans (deletes) weak document reference 
        /// </summary>
        public virtual void CleanReference()
        {

        }
        /// <summary>
        /// Type of document for un-resolved reference
        /// Value of DocumentReference.TypeName can't be serialized so use only in memory
        /// If you need a serialized vesrion of DocumentReferecnce, use the same dll version of DocumentReferenceInfo as you have NOW, don't change it
        /// </summary>
        public Type DocumentType { get; set; }

        /// <summary>
        /// Description of document reference
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Name of document reference
        /// </summary>
        public string DocumentPart { get; set; }

        /// <summary>
        /// Initialises the wrapped reference, if any.
        /// </summary>
        public void Init()
        {
            if (DocumentReferenceBase != null)
                DocumentReferenceBase.Init();
        }

        public DocumentReferenceBase DocumentReferenceBase { get; private set; }

        public bool Equals(DocumentReferenceInfo other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // DocumentType is excluded from equality and from the hash, so references differing
            // only in type compare equal.
            return Equals(other.Comment, Comment) && Equals(other.DocumentReferenceBase, DocumentReferenceBase) && Equals(other.DocumentPart, DocumentPart);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact type, so a subclass such as WeakDocumentReferenceInfo never
            // equals a base instance through this override.
            if (obj.GetType() != typeof(DocumentReferenceInfo)) return false;
            return Equals((DocumentReferenceInfo)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same three fields as Equals, with multiplier 397, keeping hashes
                // consistent with equality.
                int result = (Comment != null ? Comment.GetHashCode() : 0);
                result = (result * 397) ^ (DocumentReferenceBase != null ? DocumentReferenceBase.GetHashCode() : 0);
                result = (result * 397) ^ (DocumentPart != null ? DocumentPart.GetHashCode() : 0);
                return result;
            }
        }
    }
}
