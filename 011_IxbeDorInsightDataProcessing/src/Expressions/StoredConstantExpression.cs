/*
 * Refers to a constant held in a stored document, found by its Guid and name and typed by the
 * caller. It has no state beyond StoredDocumentExpression. Clone copies id, name and type,
 * visitors dispatch to DoVisitStoredConstant, and equality comes from the base.
 */
using IxbeDor.Insight.DataProcessing.Metadata;
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Represents an expression that contains a constant value retrieved from a stored document.
    /// </summary>
    [DataContract(Namespace = DataProcessingSerializationHelper.Namespace)]
    public sealed class StoredConstantExpression : StoredDocumentExpression, IEquatable<StoredConstantExpression>
    {
        #region Properties
        /// <inheritdoc />
        public override ObjectExpressionKind Kind { get { return ObjectExpressionKind.StoredConstant; } }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// The name may be null here; the base class's Name property turns a null name into an
        /// empty string.
        /// </summary>
        internal StoredConstantExpression(Guid id, string name, MetadataType type) : base(id, name, type)
        {
        }
        #endregion Constructors

        #region Methods
        /// <inheritdoc />
        protected override ObjectExpression CloneCore()
        {
            return Clone();
        }

        public StoredConstantExpression Clone()
        {
            // The clone is built from Name, not the raw field, so a null name comes back as an
            // empty string.
            return new StoredConstantExpression(Id, Name, Type);
        }

        /// <inheritdoc />
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        {
            // With a null visitor this call does nothing.
            visitor?.DoVisitStoredConstant(this);
        }

        /// <inheritdoc />
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        {
            // With a null visitor this returns default(TContext).
            return visitor != null ? visitor.DoVisitStoredConstant(this, context) : default;
        }

        /// <inheritdoc/>
        public bool Equals(StoredConstantExpression other)
        {
            // This type adds no state, so the typed Equals is the id, name and base comparison.
            return base.Equals(other);
        }
        #endregion Methods
    }
}
