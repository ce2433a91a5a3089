using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// <para>Represents an object expression that performs a NOT logical operation.</para>
    /// <para>This expression type does not support annotations in any form.</para>
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class NotExpression : UnaryExpression, IEquatable<NotExpression>
    {
        /// <summary>
        /// The result type copies the operand's type rather than being fixed to Bool; the
        /// null-conditional passes a null operand on to the base for handling.
        /// </summary>
        internal NotExpression(ObjectExpression expression) : base(expression, expression?.Type)
        { }

        /// <summary>
        /// Creates a new expression that has the same values as the current expression.
        /// </summary>
        /// <returns>A cloned expression.</returns>
        public new NotExpression Clone() => new NotExpression(Expression.Clone());

        /// <summary>
        /// Gets the expression kind.
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.Not;

        /// <summary>
        /// Creates a new non-abstract expression that has the same values as the current expression instance.
        /// </summary>
        /// <returns>A cloned expression.</returns>
        protected override ObjectExpression CloneCore() => Clone();

        /// <summary>
        /// A null visitor is ignored silently.
        /// </summary>
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitNot(this);

        /// <summary>
        /// With a null visitor the context is dropped and default(TContext) is returned.
        /// </summary>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context) => visitor != null ? visitor.DoVisitNot(this, context) : default;

        /// <summary>
        /// Determines whether the specified object is equal to this expression.
        /// </summary>
        /// <param name="other">The <see cref="NotExpression"/> to compare with this instance.</param>
        /// <returns>true if the specified object is equal to this instance; otherwise, false.</returns>
        public bool Equals(NotExpression other) => base.Equals(other);
    }
}
