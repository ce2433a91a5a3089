/*
 * Models a logical OR of two operands. Its result type is not passed in; it is computed from the
 * operand types through ResultOf. Clone rebuilds the node from cloned operands, visitors dispatch
 * to DoVisitOr, and equality is left to BinaryExpression.
 */
using IxbeDor.Insight.DataProcessing.Metadata;
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Represents an expression that has logical OR operator applied to the <see cref="BinaryExpression.Left"/> and <see cref="BinaryExpression.Right"/> operands.
    /// </summary>
    [DataContract(Namespace = DataProcessingSerializationHelper.Namespace)]
    public sealed class OrExpression : BinaryExpression, IEquatable<OrExpression>
    {
        #region Properties
        /// <inheritdoc />
        public override ObjectExpressionKind Kind { get { return ObjectExpressionKind.Or; } }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// The null-conditionals let ResultOf run with null operand types, so a null operand is
        /// passed on to the base constructor instead of failing here.
        /// </summary>
        internal OrExpression(ObjectExpression left, ObjectExpression right) : base(left, right, ResultOf(left?.Type, right?.Type))
        {
        }
        #endregion Constructors

        #region Methods
        /// <inheritdoc />
        protected override ObjectExpression CloneCore()
        {
            return Clone();
        }

        public OrExpression Clone()
        {
            // No type is passed, so the clone's type is computed again from the cloned operands.
            return new OrExpression(Left.Clone(), Right.Clone());
        }

        /// <inheritdoc />
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        {
            visitor?.DoVisitOr(this);
        }

        /// <inheritdoc />
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        {
            return visitor != null ? visitor.DoVisitOr(this, context) : default;
        }

        /// <inheritdoc/>
        public bool Equals(OrExpression other)
        {
            // This adds no state of its own, so the typed Equals is the BinaryExpression
            // comparison.
            return base.Equals(other);
        }
        #endregion Methods
    }
}
