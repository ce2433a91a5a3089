using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// <para>Represents an object expression that performs a less than (&lt;) boolean comparison operation.</para>
    /// <para>This expression type does not support annotations in any form.</para>
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class LessThanExpression : BinaryExpression, IEquatable<LessThanExpression>
    {
        /// <summary>
        /// The result type is fixed to NullableBool, so a comparison with a null operand can yield
        /// null rather than false.
        /// </summary>
        internal LessThanExpression(ObjectExpression left, ObjectExpression right) : base(left, right, MetadataType.NullableBool)
        { }

        /// <summary>
        /// Creates a new expression that has the same values as the current expression.
        /// </summary>
        /// <returns>A cloned expression.</returns>
        public new LessThanExpression Clone() => new LessThanExpression(Left.Clone(), Right.Clone());

        /// <summary>
        /// Gets the expression kind.
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.LessThan;

        /// <summary>
        /// Creates a new non-abstract expression that has the same values as the current expression instance.
        /// </summary>
        /// <returns>A cloned expression.</returns>
        protected override ObjectExpression CloneCore() =>  Clone();

        /// <summary>
        /// A null visitor does nothing; no exception is raised.
        /// </summary>
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitLessThan(this);

        /// <summary>
        /// A null visitor yields default(TContext), dropping the supplied context.
        /// </summary>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context) => visitor != null ? visitor.DoVisitLessThan(this, context) : default;

        /// <summary>
        /// Determines whether the specified object is equal to this expression.
        /// </summary>
        /// <param name="other">The <see cref="LessThanExpression"/> to compare with this instance.</param>
        /// <returns>true if the specified object is equal to this instance; otherwise, false.</returns>
        public bool Equals(LessThanExpression other) => base.Equals(other);
    }
}
