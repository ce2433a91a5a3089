using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// <para>Represents an object expression that performs a LIKE (pattern match) boolean comparison operation.</para>
    /// <para>This expression type does not support annotations in any form.</para>
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class LikeExpression : ObjectExpression, IEquatable<LikeExpression>
    {
        /// <summary>
        /// Required in the data contract; the constructor also rejects null, so Expression is
        /// non-null for constructed instances.
        /// </summary>
        [DataMember(Name = "Expression", IsRequired = true)]
        private ObjectExpression expression;

        /// <summary>
        /// Required in the contract but may still hold null; the Pattern property maps null to an
        /// empty string.
        /// </summary>
        [DataMember(Name = "Pattern", IsRequired = true)]
        private string pattern;

        /// <summary>
        /// The result type is plain Bool, unlike the comparison nodes, which use NullableBool.
        /// </summary>
        internal LikeExpression(ObjectExpression expression, string pattern) : base(MetadataType.Bool)
        {
            // Only the operand is checked; a null pattern is accepted and read back as empty.
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // Stored by reference; Clone makes a deep copy by cloning the operand.
            this.expression = expression;
            // Null is kept as is, so equality and hashing, which go through Pattern, treat null
            // and "" as the same pattern.
            this.pattern = pattern;
        }

        /// <summary>
        /// Gets the expression to compare.
        /// </summary>
        public ObjectExpression Expression => this.expression;

        /// <summary>
        /// Gets the pattern argument.
        /// </summary>
        public string Pattern => this.pattern ?? string.Empty;

        /// <summary>
        /// Creates a new expression that has the same values as the current expression.
        /// </summary>
        /// <returns>A cloned expression.</returns>
        public LikeExpression Clone() => new LikeExpression(Expression.Clone(), Pattern);

        /// <summary>
        /// Returns the hash code for this object.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode() => base.GetHashCode() ^ Expression.GetHashCode() ^ Pattern.GetHashCode();

        /// <summary>
        /// Tests a <see cref="LikeExpression"/> instance for equality.
        /// </summary>
        /// <param name="other">The instance to compare with the current instance.</param>
        /// <returns>true if the specified object is non-null and equal to the current instance; otherwise, false.</returns>
        public bool Equals(LikeExpression other) => (object)other != null && base.Equals(other) && other.Expression == Expression && other.Pattern == Pattern;

        /// <summary>
        /// Gets the expression kind.
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.Like;

        /// <summary>
        /// Creates a new non-abstract expression that has the same values as the current expression instance.
        /// </summary>
        /// <returns>A cloned expression.</returns>
        protected override ObjectExpression CloneCore() =>  Clone();

        /// <summary>
        /// A null visitor is ignored silently.
        /// </summary>
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitLike(this);

        /// <summary>
        /// With a null visitor the supplied context is dropped and default(TContext) is returned.
        /// </summary>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context) => visitor != null ? visitor.DoVisitLike(this, context) : default;

        /// <summary>
        /// Tests this expression for equality with another object.
        /// </summary>
        /// <param name="obj">The object to compare with this expression.</param>
        /// <returns>true if the objects are equal; otherwise, false.</returns>
        public override bool Equals(object obj) => this.Equals(obj as LikeExpression);

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="ObjectExpression"/> to compare with this instance.</param>
        /// <returns>true if the specified object is equal to this instance; otherwise, false.</returns>
        public sealed override bool Equals(ObjectExpression other) => this.Equals(other as LikeExpression);
    }
}
