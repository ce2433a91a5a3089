using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Base class for expressions that represent process attributes or user-defined metric dimensions.
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    [KnownType(typeof(RecordFieldExpression))]
    [KnownType(typeof(MetricDimensionExpression))]
    [KnownType(typeof(ProcessPropertyExpression))]
    [KnownType(typeof(ProcessAttributeExpression))]
    public abstract class MetadataItemExpression : ObjectExpression, IEquatable<MetadataItemExpression>
    {
        /// <summary>
        /// The owner id, key and translation flag together identify the item; all three take part
        /// in Equals and GetHashCode.
        /// </summary>
        [DataMember(Name = "ObjectId", IsRequired = true)]
        private readonly ObjectId objectId;

        /// <summary>
        /// Required in the contract; the constructor rejects null or empty keys, so Key.GetHashCode
        /// is reached only with a value.
        /// </summary>
        [DataMember(Name = "Key", IsRequired = true)]
        private readonly string key;

        /// <summary>
        /// EmitDefaultValue is false, so a false flag is left out of the payload and reads back as
        /// false.
        /// </summary>
        [DataMember(Name = "ApplyTranslation", EmitDefaultValue = false)]
        private readonly bool applyTranslation;

        /// <summary>
        /// Protected, so only derived node types can construct it; the metadata type goes to the
        /// base unchecked.
        /// </summary>
        protected MetadataItemExpression(ObjectId objectId, string key, bool applyTranslation, MetadataType type) : base(type)
        {
            // An empty key is rejected the same as null.
            if (string.IsNullOrEmpty(key))
            {
                // Thrown for both null and empty keys.
                throw new ArgumentNullException(nameof(key));
            }

            // objectId is not validated here; any value is accepted.
            this.objectId = objectId;
            this.key = key;
            // The stored flag affects both equality and the hash, so two otherwise identical items
            // with different flags are distinct.
            this.applyTranslation = applyTranslation;
        }

        /// <summary>
        /// Gets the item owner ID.
        /// </summary>
        public ObjectId ObjectId => objectId;

        /// <summary>
        /// Gets the attribute or dimensional key.
        /// </summary>
        public string Key => key;

        /// <summary>
        /// Gets a flag indicating whether metadata translation should be applied when evaluating the expression.
        /// </summary>
        public bool ApplyTranslation => this.applyTranslation;

        /// <summary>
        /// Returns the hash code for this object.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode() => base.GetHashCode() ^ ObjectId.GetHashCode() ^ Key.GetHashCode() ^ ApplyTranslation.GetHashCode();

        /// <summary>
        /// Tests a <see cref="MetadataItemExpression"/> instance for equality.
        /// </summary>
        /// <param name="other">The instance to compare with the current instance.</param>
        /// <returns>true if the specified object is non-null and equal to the current instance; otherwise, false.</returns>
        public virtual bool Equals(MetadataItemExpression other) => (object)other != null && base.Equals(other) && other.ObjectId == ObjectId && other.Key == Key && other.ApplyTranslation == ApplyTranslation;

        /// <summary>
        /// Tests this expression for equality with another object.
        /// </summary>
        /// <param name="obj">The object to compare with this expression.</param>
        /// <returns>true if the objects are equal; otherwise, false.</returns>
        public override bool Equals(object obj) => this.Equals(obj as MetadataItemExpression);

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="ObjectExpression"/> to compare with this instance.</param>
        /// <returns>true if the specified object is equal to this instance; otherwise, false.</returns>
        public sealed override bool Equals(ObjectExpression other) => this.Equals(other as MetadataItemExpression);
    }
}
