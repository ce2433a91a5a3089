using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Greater than comparison expression
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class GreaterThanExpression : BinaryExpression, IEquatable<GreaterThanExpression>
    {
        /// <summary>
        /// The result type is fixed as NullableBool, so a comparison with a null operand can
        /// produce no value. Null checks on the operands are left to the BinaryExpression base.
        /// </summary>
        internal GreaterThanExpression(ObjectExpression left, ObjectExpression right)
            : base(left, right, MetadataType.NullableBool)
        {
        }

        /// <summary>
        ///   Makes deep copy of the expression
        /// </summary>
        /// <returns>deep copy of the expression</returns>
        public GreaterThanExpression Clone() => new(Left.Clone(), Right.Clone());

        /// <summary>
        ///   Expression kind
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.GreaterThan;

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
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitGreaterThan(this);

        /// <summary>
        ///   Accepts contextual visitor
        /// </summary>
        /// <param name="visitor">contextual visitor</param>
        /// <param name="context">context</param>
        /// <typeparam name="TContext">type of context</typeparam>
        /// <returns>context after invoking visitor methods on this instance and all inner expressions</returns>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
            => visitor == null ? default : visitor.DoVisitGreaterThan(this, context);

        /// <summary>
        ///   Checks of another <see cref="GreaterThanExpression" /> is equal to this instance
        /// </summary>
        /// <param name="other">another <see cref="GreaterThanExpression" /> </param>
        /// <returns>true if another <see cref="GreaterThanExpression" /> is equal to this instance, false otherwise</returns>
        public bool Equals(GreaterThanExpression other) => base.Equals(other);
    }
}
