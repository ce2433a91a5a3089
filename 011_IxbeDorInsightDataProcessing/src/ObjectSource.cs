using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Represents key object source.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    [DebuggerDisplay("Source: {SourceId.ProjectName}, Object: {ObjectId.Name}")]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    public sealed class ObjectSource : IEquatable<ObjectSource>
    {
        #region Fields

        [DataMember(Name = "SourceId")]
        [JsonProperty(nameof(SourceId))]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SourceId sourceId;

        [DataMember(Name = "ObjectId")]
        [JsonProperty(nameof(ObjectId))]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ObjectId objectId;

        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectSource"></see> class.
        /// </summary>
        /// <param name="sourceId">The source identifier.</param>
        /// <param name="objectId">The object identifier.</param>
        public ObjectSource(SourceId sourceId, ObjectId objectId)
        {
            if (sourceId == null)
            {
                throw new ArgumentNullException(nameof(sourceId));
            }
            this.sourceId = sourceId;
            this.objectId = objectId;
        }

        /// <summary>
        /// Source identifier.
        /// </summary>
        public SourceId SourceId { get { return sourceId; } }

        /// <summary>
        /// Object identifier.
        /// </summary>
        public ObjectId ObjectId { get { return objectId; } }


        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        ///   <c>true</c> if the specified object is equal to the current object; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as ObjectSource);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="object"></see>.
        /// </returns>
        public override int GetHashCode()
        {
            // XOR is symmetric, so two sources whose identifiers hash to swapped values collide.
            // That costs only a hash collision, not wrong equality.
            return SourceId.GetHashCode() ^ ObjectId.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="ObjectSource"></see>, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="ObjectSource"></see> to compare with this instance.</param>
        /// <returns>
        ///     <c>true</c> if the specified <see cref="ObjectSource"></see> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(ObjectSource other)
        {
            // The null check on other runs first so that a null argument returns false instead of
            // dereferencing.
            return other != null && other.SourceId == SourceId && other.ObjectId == ObjectId;
        }

        /// <summary>
        /// Implements the == (equality) operator.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(ObjectSource left, ObjectSource right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// Implements the != (inequality) operator.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(ObjectSource left, ObjectSource right)
        {
            // Defined as the negation of == so the two operators can never disagree.
            return !(left == right);
        }
    }
}
