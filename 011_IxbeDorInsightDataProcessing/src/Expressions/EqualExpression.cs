using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Equality expression
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class EqualExpression : BinaryExpression, IEquatable<EqualExpression>
    {
        /// <summary>
        /// A false value is the default and is not emitted. An expression without the element
        /// therefore deserializes as case-sensitive.
        /// </summary>
        [DataMember(Name = "IgnoreCase", EmitDefaultValue = false)]
        private readonly bool ignoreCase;

        /// <summary>
        /// The result type is always NullableBool, whatever the operand types. IgnoreCase is part
        /// of both equality and the hash, so two comparisons that differ only in case handling are
        /// not equal.
        /// </summary>
        internal EqualExpression(ObjectExpression left, ObjectExpression right, bool ignoreCase = false)
            : base(left, right, MetadataType.NullableBool) => this.ignoreCase = ignoreCase;

        /// <summary>
        /// Specifies whether the case shall be ignored when comparing
        /// </summary>
        /// <remarks>
        /// Logical expressions are not allowed to be null, because the expected type should be bool
        /// Nullable types are introduced only to simplify processing where types are expected to be non nullable
        /// </remarks>
        public bool IgnoreCase => ignoreCase;

        /// <summary>
        ///   Make deep copy of the expression
        /// </summary>
        /// <returns>deep copy of the expression</returns>
        public EqualExpression Clone() => new(Left.Clone(), Right.Clone(), IgnoreCase);

        #region Equality

        /// <summary>
        ///   Gets the hash code to verify equality
        /// </summary>
        /// <returns>hash code to test for equality</returns>
        public override int GetHashCode() => base.GetHashCode() ^ IgnoreCase.GetHashCode();

        /// <summary>
        ///   Checks whether another <see cref="EqualExpression" /> instance is equal to this instance.
        /// </summary>
        /// <param name="other">another <see cref="EqualExpression" /></param>
        /// <returns>true if another <see cref="EqualExpression" /> instance is equal to this instance, false otherwise</returns>
        public bool Equals(EqualExpression other) =>
            other != null && base.Equals(other) && other.IgnoreCase == IgnoreCase;

        #endregion

        /// <summary>
        ///   Expression kind
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.Equal;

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
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitEqual(this);

        /// <summary>
        ///   Accepts contextual visitor
        /// </summary>
        /// <param name="visitor">contextual visitor</param>
        /// <param name="context">context</param>
        /// <typeparam name="TContext">type of context</typeparam>
        /// <returns>context after invoking visitor methods on this instance and all inner expressions</returns>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
            => visitor == null ? default : visitor.DoVisitEqual(this, context);

        /// <summary>
        ///   Checks whether another object is equal to this instance.
        /// </summary>
        /// <param name="obj">another object</param>
        /// <returns>true if another object instance is equal to this instance, false otherwise</returns>
        public override bool Equals(object obj) => Equals(obj as EqualExpression);

        /// <summary>
        ///   Checks whether another object is equal to this instance.
        /// </summary>
        /// <param name="other">another object</param>
        /// <returns>true if another object instance is equal to this instance, false otherwise</returns>
        public sealed override bool Equals(BinaryExpression other) => Equals(other as EqualExpression);
    }
}
