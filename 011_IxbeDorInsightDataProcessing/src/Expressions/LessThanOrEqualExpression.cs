using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// <para>Represents an object expression that performs a less than or equal to (&lt;=) boolean comparison operation.</para>
    /// <para>This expression type does not support annotations in any form.</para>
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class LessThanOrEqualExpression : BinaryExpression, IEquatable<LessThanOrEqualExpression>
    {
        /// <summary>
        /// Like the other ordered comparisons, the result is NullableBool so null operands can
        /// propagate to the result.
        /// </summary>
        internal LessThanOrEqualExpression(ObjectExpression left, ObjectExpression right) : base(left, right, MetadataType.NullableBool)
        { }

        /// <summary>
        /// Creates a new expression that has the same values as the current expression.
        /// </summary>
        /// <returns>A cloned expression.</returns>
        public new LessThanOrEqualExpression Clone() => new LessThanOrEqualExpression(Left.Clone(), Right.Clone());

        /// <summary>
        /// Gets the expression kind.
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.LessThanOrEqual;

        /// <summary>
        /// Creates a new non-abstract expression that has the same values as the current expression instance.
        /// </summary>
        /// <returns>A cloned expression.</returns>
        protected override ObjectExpression CloneCore() =>  Clone();

        /// <summary>
        /// A null visitor is ignored silently.
        /// </summary>
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitLessThanOrEqual(this);

        /// <summary>
        /// With a null visitor the supplied context is discarded and default(TContext) is returned.
        /// </summary>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context) => visitor != null ? visitor.DoVisitLessThanOrEqual(this, context) : default;

        /// <summary>
        /// Determines whether the specified object is equal to this expression.
        /// </summary>
        /// <param name="other">The <see cref="LessThanOrEqualExpression"/> to compare with this instance.</param>
        /// <returns>true if the specified object is equal to this instance; otherwise, false.</returns>
        public bool Equals(LessThanOrEqualExpression other) => base.Equals(other);
    }
}
