using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Unary expression that returns true if the parameter is null and false otherwise
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class IsNullExpression : UnaryExpression, IEquatable<IsNullExpression>
    {
        /// <summary>
        /// The result type is always Bool, the same as IsNotNullExpression. The two types differ
        /// only in Kind and in the visitor method they dispatch to.
        /// </summary>
        internal IsNullExpression(ObjectExpression expression)
            : base(expression, MetadataType.Bool)
        {
        }

        /// <summary>
        ///   Makes deep copy of the expression
        /// </summary>
        /// <returns>deep copy of the expression</returns>
        public IsNullExpression Clone() => new(Expression.Clone());

        /// <summary>
        ///   Expression kind
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.IsNull;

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
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitIsNull(this);

        /// <summary>
        ///   Accepts contextual visitor
        /// </summary>
        /// <param name="visitor">contextual visitor</param>
        /// <param name="context">context</param>
        /// <typeparam name="TContext">type of context</typeparam>
        /// <returns>context after invoking visitor methods on this instance and all inner expressions</returns>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
            => visitor == null ? default : visitor.DoVisitIsNull(this, context);

        /// <summary>
        ///   Checks of another <see cref="IsNullExpression" /> is equal to this instance
        /// </summary>
        /// <param name="other">another <see cref="IsNullExpression" /> </param>
        /// <returns>true if another <see cref="IsNullExpression" /> is equal to this instance, false otherwise</returns>
        public bool Equals(IsNullExpression other) => base.Equals(other);
    }
}
