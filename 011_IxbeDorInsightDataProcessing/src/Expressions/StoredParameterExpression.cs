/*
 * Refers to a parameter held in a stored document, found by its Guid and name and typed by the
 * caller. It adds no state to StoredDocumentExpression. Clone copies id, name and type, visitors
 * dispatch to DoVisitStoredParameter, and equality and hashing come from the base.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataProcessing.Metadata;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Represents an expression that contains a parameter value retrieved from a stored document.
    /// </summary>
    [DataContract(Namespace = DataProcessingSerializationHelper.Namespace)]
    public sealed class StoredParameterExpression : StoredDocumentExpression, IEquatable<StoredParameterExpression>
    {
        #region Properties
        /// <inheritdoc />
        public override ObjectExpressionKind Kind { get { return ObjectExpressionKind.StoredParameter; } }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// The arguments go to the base unchanged, and a null name is read back as an empty string.
        /// </summary>
        internal StoredParameterExpression(Guid id, string name, MetadataType type) : base(id, name, type)
        {
        }
        #endregion Constructors

        #region Methods
        /// <inheritdoc />
        protected override ObjectExpression CloneCore()
        {
            return Clone();
        }

        public StoredParameterExpression Clone()
        {
            // The clone is built from Name, so a null name becomes an empty string in the copy.
            return new StoredParameterExpression(Id, Name, Type);
        }

        /// <inheritdoc />
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        {
            // With a null visitor this call does nothing.
            visitor?.DoVisitStoredParameter(this);
        }

        /// <inheritdoc />
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        {
            // With a null visitor this returns default(TContext).
            return visitor != null ? visitor.DoVisitStoredParameter(this, context) : default;
        }

        /// <inheritdoc />
        public bool Equals(StoredParameterExpression other)
        {
            // This type adds no state, so the typed Equals is the StoredDocumentExpression
            // comparison.
            return base.Equals(other);
        }
        #endregion Methods
    }
}
