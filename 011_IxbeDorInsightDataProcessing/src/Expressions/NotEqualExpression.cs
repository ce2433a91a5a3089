using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// <para>Represents an object expression that performs a not equality (&lt;&gt;) boolean comparison operation.</para>
    /// <para>This expression type does not support annotations in any form.</para>
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class NotEqualExpression : BinaryExpression, IEquatable<NotEqualExpression>
    {
        /// <summary>
        /// Result type is NullableBool, so null operands can give a null result rather than true.
        /// </summary>
        internal NotEqualExpression(ObjectExpression left, ObjectExpression right) : base(left, right, MetadataType.NullableBool)
        { }

        /// <summary>
        /// Creates a new expression that has the same values as the current expression.
        /// </summary>
        /// <returns>A cloned expression.</returns>
        public new NotEqualExpression Clone() => new NotEqualExpression(Left.Clone(), Right.Clone());

        /// <summary>
        /// Gets the expression kind.
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.NotEqual;

        /// <summary>
        /// Creates a new non-abstract expression that has the same values as the current expression instance.
        /// </summary>
        /// <returns>A cloned expression.</returns>
        protected override ObjectExpression CloneCore() =>  Clone();

        /// <summary>
        /// A null visitor is ignored silently.
        /// </summary>
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitNotEqual(this);

        /// <summary>
        /// A null visitor yields default(TContext), discarding the given context.
        /// </summary>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context) => visitor != null ? visitor.DoVisitNotEqual(this, context) : default;

        /// <summary>
        /// Determines whether the specified object is equal to this expression.
        /// </summary>
        /// <param name="other">The <see cref="NotEqualExpression"/> to compare with this instance.</param>
        /// <returns>true if the specified object is equal to this instance; otherwise, false.</returns>
        public bool Equals(NotEqualExpression other) => base.Equals(other);
    }
}
