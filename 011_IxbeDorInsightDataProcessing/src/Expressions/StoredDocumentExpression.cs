/*
 * Abstract base for expressions that refer to a stored document by Guid and name. The KnownType
 * attributes let DataContract serialization accept the three listed subclasses where this type is
 * declared. Name turns a null name into an empty string. Equals and GetHashCode both go through
 * the property, so a null name and an empty one count as equal.
 */
using IxbeDor.Insight.DataProcessing.Metadata;
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Represents an expression that retrieves a stored document from specified source document type.
    /// </summary>
    [KnownType(typeof(StoredConstantExpression))]
    [KnownType(typeof(StoredParameterExpression))]
    [KnownType(typeof(CustomCalendarExpression))]
    [DataContract(Namespace = DataProcessingSerializationHelper.Namespace)]
    public abstract class StoredDocumentExpression : ObjectExpression, IEquatable<StoredDocumentExpression>
    {
        #region Constructors
        internal StoredDocumentExpression(Guid id, string name, MetadataType type) : base(type)
        {
            // The id is stored as given; an empty Guid is not rejected.
            this.id = id;
            // A null name is allowed and is normalized only when read through Name.
            this.name = name;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the unique identifier of the stored document.
        /// </summary>
        public Guid Id { get { return id; } }

        /// <summary>
        /// Gets the name of the named stored document.
        /// </summary>
        public string Name { get { return name ?? string.Empty; } }
        #endregion Properties

        #region Fields
        /// <summary>
        /// IsRequired makes deserialization fail when the Id element is missing.
        /// </summary>
        [DataMember(Name = nameof(Id), IsRequired = true)]
        private readonly Guid id;

        /// <summary>
        /// Name is optional. A missing element leaves the field null, which Name reads as an empty
        /// string.
        /// </summary>
        [DataMember(Name = nameof(Name))]
        private readonly string name;
        #endregion Fields

        #region Methods
        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Any object that is not a StoredDocumentExpression becomes null here, and the typed
            // Equals returns false for it.
            return Equals(obj as StoredDocumentExpression);
        }

        /// <inheritdoc />
        public sealed override bool Equals(ObjectExpression other)
        {
            // Sealing this override means subclasses extend equality only through the typed
            // virtual Equals.
            return Equals(other as StoredDocumentExpression);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Hashing the property, not the field, keeps a null name consistent with Equals. Both
            // hash as the empty string.
            return base.GetHashCode() ^ Id.GetHashCode() ^ Name.GetHashCode();
        }

        /// <inheritdoc />
        public virtual bool Equals(StoredDocumentExpression other)
        {
            // Comparing the normalized Name makes a null name equal to an empty one.
            return other != null
                && base.Equals(other)
                && other.Id == Id
                && other.Name == Name;
        }
        #endregion Methods
    }
}
