using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Unary expression that returns true if the parameter is not null and false otherwise
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class IsNotNullExpression : UnaryExpression, IEquatable<IsNotNullExpression>
    {
        /// <summary>
        /// The result type is always Bool and does not depend on the operand's nullability, because
        /// a null test always yields true or false.
        /// </summary>
        internal IsNotNullExpression(ObjectExpression expression)
            : base(expression, MetadataType.Bool)
        {
        }

        /// <summary>
        ///   Makes deep copy of the expression
        /// </summary>
        /// <returns>deep copy of the expression</returns>
        public IsNotNullExpression Clone() => new(Expression.Clone());

        /// <summary>
        ///   Expression kind
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.IsNotNull;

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
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitIsNotNull(this);

        /// <summary>
        ///   Accepts contextual visitor
        /// </summary>
        /// <param name="visitor">contextual visitor</param>
        /// <param name="context">context</param>
        /// <typeparam name="TContext">type of context</typeparam>
        /// <returns>context after invoking visitor methods on this instance and all inner expressions</returns>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
            => visitor == null ? default : visitor.DoVisitIsNotNull(this, context);

        /// <summary>
        ///   Checks of another <see cref="IsNotNullExpression" /> is equal to this instance
        /// </summary>
        /// <param name="other">another <see cref="IsNotNullExpression" /> </param>
        /// <returns>true if another <see cref="IsNotNullExpression" /> is equal to this instance, false otherwise</returns>
        public bool Equals(IsNotNullExpression other) => base.Equals(other);
    }
}
