using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    ///   Defines whether a given expression value is between two other values
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class BetweenExpression : ObjectExpression, IEquatable<BetweenExpression>
    {
        /// <summary>
        ///   Expression to check
        /// </summary>
        [DataMember(Name = "Expression", IsRequired = true)]
        private ObjectExpression expression;

        /// <summary>
        ///   Left value
        /// </summary>
        [DataMember(Name = "Left", IsRequired = true)]
        private ObjectExpression left;

        /// <summary>
        ///   Right value
        /// </summary>
        [DataMember(Name = "Right", IsRequired = true)]
        private ObjectExpression right;

        /// <summary>
        /// The result is Bool, with the nullability of the tested expression. For example, a
        /// nullable input gives a nullable bool and a non-nullable input gives a plain bool. The
        /// base call runs before the null checks below, so expression?.Type guards it against a
        /// null expression.
        /// </summary>
        internal BetweenExpression(ObjectExpression expression, ObjectExpression left, ObjectExpression right)
            : base(WithIsNullable(MetadataType.Bool, expression?.Type))
        {
            // All three operands are required. Clone, GetHashCode and Equals dereference them
            // without null checks.
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));
            // Left is the lower bound and right is the upper bound. Their order is preserved in
            // equality, so swapping them produces a different expression.
            if (left == null)
                throw new ArgumentNullException(nameof(left));
            if (right == null)
                throw new ArgumentNullException(nameof(right));
            // The operands are stored by reference. Clone creates new copies, but the constructor
            // itself shares the caller's instances.
            this.expression = expression;
            this.left = left;
            this.right = right;
        }

        /// <summary>
        ///   Expression value
        /// </summary>
        public ObjectExpression Expression => expression;

        /// <summary>
        ///   Left operand value
        /// </summary>
        public ObjectExpression Left => left;

        /// <summary>
        ///   Right operand value
        /// </summary>
        public ObjectExpression Right => right;

        /// <summary>
        ///   Makes deep copy of the expression
        /// </summary>
        /// <returns>deep copy of the expression</returns>
        public BetweenExpression Clone() => new(Expression.Clone(), Left.Clone(), Right.Clone());

        #region Equality

        /// <summary>
        ///   Gets the hash code to verify equality
        /// </summary>
        /// <returns>hash code to test for equality</returns>
        public override int GetHashCode() =>
            unchecked(base.GetHashCode() ^ Expression.GetHashCode() ^ Left.GetHashCode() ^ Right.GetHashCode());

        /// <summary>
        ///   Checks whether another <see cref="BetweenExpression" /> instance is equal to this instance.
        /// </summary>
        /// <param name="other">another <see cref="BetweenExpression" /></param>
        /// <returns>true if another <see cref="BetweenExpression" /> instance is equal to this instance, false otherwise</returns>
        public bool Equals(BetweenExpression other) =>
            other != null && base.Equals(other) &&
            other.Expression == Expression && other.Left == Left && other.Right == Right;

        #endregion

        /// <summary>
        ///   Expression kind
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.Between;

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
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitBetween(this);

        /// <summary>
        ///   Accepts contextual visitor
        /// </summary>
        /// <param name="visitor">contextual visitor</param>
        /// <param name="context">context</param>
        /// <typeparam name="TContext">type of context</typeparam>
        /// <returns>context after invoking visitor methods on this instance and all inner expressions</returns>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
            => visitor == null ? default : visitor.DoVisitBetween(this, context);

        /// <summary>
        ///   Checks whether another object is equal to this instance.
        /// </summary>
        /// <param name="obj">another object</param>
        /// <returns>true if another object instance is equal to this instance, false otherwise</returns>
        public override bool Equals(object obj) => Equals(obj as BetweenExpression);

        /// <summary>
        ///   Checks whether another object is equal to this instance.
        /// </summary>
        /// <param name="other">another object</param>
        /// <returns>true if another object instance is equal to this instance, false otherwise</returns>
        public sealed override bool Equals(ObjectExpression other) => Equals(other as BetweenExpression);
    }
}
