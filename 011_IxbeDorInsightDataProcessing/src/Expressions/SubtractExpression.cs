/*
 * Models the subtraction of a right operand from a left operand. Unlike OrExpression, the result
 * type is supplied by the caller rather than computed from the operands. Clone copies that type
 * onto cloned operands, visitors dispatch to DoVisitSubtract, and equality comes from
 * BinaryExpression.
 */
using IxbeDor.Insight.DataProcessing.Metadata;
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Represents an expression that has subtraction operator applied to the <see cref="BinaryExpression.Left"/> and <see cref="BinaryExpression.Right"/> operands.
    /// </summary>
    [DataContract(Namespace = DataProcessingSerializationHelper.Namespace)]
    public sealed class SubtractExpression : BinaryExpression, IEquatable<SubtractExpression>
    {
        #region Properties
        /// <inheritdoc />
        public override ObjectExpressionKind Kind { get { return ObjectExpressionKind.Subtract; } }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// The type is taken as given. Nothing here checks it against the operand types.
        /// </summary>
        internal SubtractExpression(ObjectExpression left, ObjectExpression right, MetadataType type)
            : base(left, right, type)
        {
        }
        #endregion Constructors

        #region Methods
        /// <inheritdoc />
        protected override ObjectExpression CloneCore()
        {
            return Clone();
        }

        public SubtractExpression Clone()
        {
            // The stored Type is copied, so the clone keeps the original result type.
            return new SubtractExpression(Left.Clone(), Right.Clone(), Type);
        }

        /// <inheritdoc />
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        {
            // With a null visitor this call does nothing.
            visitor?.DoVisitSubtract(this);
        }

        /// <inheritdoc />
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        {
            // With a null visitor this returns default(TContext).
            return visitor != null ? visitor.DoVisitSubtract(this, context) : default;
        }

        /// <inheritdoc/>
        public bool Equals(SubtractExpression other)
        {
            // This type adds no state, so the typed Equals is the BinaryExpression comparison.
            return base.Equals(other);
        }
        #endregion Methods
    }
}
