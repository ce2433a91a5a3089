using System;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    /// <summary>
    /// Describes dependencies between apps and business processes, etc.
    /// </summary>
    public class DocumentReferenceInfo : ICanBeInited
    {
        private readonly DocumentReferenceBase _reference;
        private string _documentPart;
        /// <summary>
        /// Starts as Document, so formatting before PartType is assigned still prints a member name.
        /// </summary>
        private EPartType _partType = EPartType.Document;
        private string _comment;
        private bool _isEasy;

        public DocumentReferenceInfo([NotNull] DocumentReferenceBase reference)
        {
            // Reference is marked NotNull and the field is readonly, so this is the only place the
            // rule is checked.
            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }
            _reference = reference;
        }

        /// <summary>
        /// Used for unresolved references whose type is known only in memory.
        /// </summary>
        public DocumentReferenceInfo([NotNull] DocumentReferenceBase reference, Type type)
            : this(reference)
        {
            DocumentType = type;
        }

        /// <summary>
        /// Type of document for un-resolved reference; kept in memory only.
        /// </summary>
        public Type DocumentType { get; set; }

        /// <summary>
        /// Initialises the wrapped reference.
        /// </summary>
        public void Init()
        {
            _reference.Init();
        }

        /// <summary>
        /// Ссылка на документ ( бизнес-процесс, информация для мигратора и пр).
        /// </summary>
        [NotNull]
        public DocumentReferenceBase Reference
        {
            get { return _reference; }
        }

        /// <summary>
        /// HierarchyRef - weak dependency
        /// </summary>
        public virtual bool IsWeak
        {
             // The base class never reports a weak link. Only an overriding subclass can return
             // true.
             get { return false; }
        }

        /// <summary>
        /// Важные ссылки.
        /// </summary>
        public bool IsEasy
        {
            get { return _isEasy; }
            set { _isEasy = value; }
        }

        /// <summary>
        /// Бизнес-правило, бизнес-операция, атрибут сущности, меры, размерность и пр.
        /// </summary>
        [CanBeNull]
        public string DocumentPart
        {
            get { return _documentPart; }
            set { _documentPart = value; }
        }

        /// <summary>
        /// Тип BR, или...
        /// </summary>
        public EPartType PartType
        {
            get { return _partType; }
            set { _partType = value; }
        }

        /// <summary>
        /// The reference this one stands under (a data source table's data source), when the
        /// builder knows it.
        /// </summary>
        [CanBeNull]
        public DocumentReferenceInfo ParentReference { get; set; }

        /// <summary>
        /// Описание зависимости сущностей
        /// </summary>
        [CanBeNull]
        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        /// <summary>
        /// Разбор ссылки и формирование обозначения части документа, к которой выполняется обращение.
        /// </summary>
        public virtual string GetFormattedPart()
        {
            // A null DocumentPart formats as empty quotes, and PartType prints as its enum member
            // name. With nothing set this yields "None ''".
            return string.Format("{0} '{1}'", PartType, DocumentPart);
        }

        /// <summary>
        /// Преобразование ссылки
        /// </summary>
        public virtual void CleanReference() { }

        public bool Equals(DocumentReferenceInfo other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // DocumentType is excluded from equality and from the hash, so references differing
            // only in type compare equal.
            return Equals(other.Comment, Comment) && Equals(other.Reference, Reference) && Equals(other.DocumentPart, DocumentPart);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact type, so a subclass never equals a base instance through this
            // override.
            if (obj.GetType() != typeof(DocumentReferenceInfo)) return false;
            return Equals((DocumentReferenceInfo)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int result = (Comment != null ? Comment.GetHashCode() : 0);
                result = (result * 397) ^ Reference.GetHashCode();
                result = (result * 397) ^ (DocumentPart != null ? DocumentPart.GetHashCode() : 0);
                return result;
            }
        }
    }
}
