using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Unary plus expression
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class PlusExpression : UnaryExpression, IEquatable<PlusExpression>
    {
        /// <summary>
        /// A unary plus has the same type as its operand. The null-conditional only prevents a
        /// crash before the base check; it does not make a null operand acceptable.
        /// </summary>
        internal PlusExpression(ObjectExpression expression)
            : base(expression, expression?.Type)
        {
        }

        /// <summary>
        ///   Makes deep copy of the expression
        /// </summary>
        /// <returns>deep copy of the expression</returns>
        public PlusExpression Clone() => new(Expression.Clone());

        /// <summary>
        ///   Expression kind
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.Plus;

        /// <summary>
        ///   Makes deep copy of the expression (non-public version to support CloneCore)
        /// </summary>
        /// <returns>deep copy of the expression (non-public version to support CloneCore)</returns>
        protected override ObjectExpression CloneCore() => Clone();

        /// <summary>
        ///   Accepts non-contextual visitor
        /// </summary>
        /// <param name="visitor">non-contextual visitor</param>
        /// <typeparam name="TResult">return type of visitor</typeparam>
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitPlus(this);

        /// <summary>
        ///   Accepts contextual visitor
        /// </summary>
        /// <param name="visitor">contextual visitor</param>
        /// <param name="context">context</param>
        /// <typeparam name="TContext">type of context</typeparam>
        /// <returns>context after invoking visitor methods on this instance and all inner expressions</returns>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
            => visitor == null ? default : visitor.DoVisitPlus(this, context);

        /// <summary>
        ///   Checks of another <see cref="PlusExpression" /> is equal to this instance
        /// </summary>
        /// <param name="other">another <see cref="PlusExpression" /> </param>
        /// <returns>true if another <see cref="PlusExpression" /> is equal to this instance, false otherwise</returns>
        public bool Equals(PlusExpression other) => base.Equals(other);
    }
}
