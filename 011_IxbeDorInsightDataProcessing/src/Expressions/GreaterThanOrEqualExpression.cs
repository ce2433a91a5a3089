using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Greater than or equal expression
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class GreaterThanOrEqualExpression : BinaryExpression, IEquatable<GreaterThanOrEqualExpression>
    {
        /// <summary>
        /// The result type is fixed as NullableBool, the same as GreaterThanExpression. The two
        /// types differ only in Kind and in the visitor method they dispatch to.
        /// </summary>
        internal GreaterThanOrEqualExpression(ObjectExpression left, ObjectExpression right)
            : base(left, right, MetadataType.NullableBool)
        {
        }

        /// <summary>
        ///   Makes deep copy of the expression
        /// </summary>
        /// <returns>deep copy of the expression</returns>
        public GreaterThanOrEqualExpression Clone() => new(Left.Clone(), Right.Clone());

        /// <summary>
        ///   Expression kind
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.GreaterThanOrEqual;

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
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitGreaterThanOrEqual(this);

        /// <summary>
        ///   Accepts contextual visitor
        /// </summary>
        /// <param name="visitor">contextual visitor</param>
        /// <param name="context">context</param>
        /// <typeparam name="TContext">type of context</typeparam>
        /// <returns>context after invoking visitor methods on this instance and all inner expressions</returns>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
            => visitor == null ? default : visitor.DoVisitGreaterThanOrEqual(this, context);

        /// <summary>
        ///   Checks of another <see cref="GreaterThanOrEqualExpression" /> is equal to this instance
        /// </summary>
        /// <param name="other">another <see cref="GreaterThanOrEqualExpression" /> </param>
        /// <returns>true if another <see cref="GreaterThanOrEqualExpression" /> is equal to this instance, false otherwise</returns>
        public bool Equals(GreaterThanOrEqualExpression other) => base.Equals(other);
    }
}
