using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// <para>Represents a null object expression.</para>
    /// <para>This expression type does not support annotations in any form.</para>
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class NullExpression : ObjectExpression, IEquatable<NullExpression>
    {
        /// <summary>
        /// The type defaults to null, so an untyped null literal is allowed; Clone keeps whatever
        /// type was given.
        /// </summary>
        internal NullExpression(MetadataType type = null) : base(type)
        { }

        /// <summary>
        /// Creates a new expression that has the same values as the current expression.
        /// </summary>
        /// <returns>A cloned expression.</returns>
        public new NullExpression Clone() => new NullExpression(this.Type);

        /// <summary>
        /// Gets the expression kind.
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.Null;

        /// <summary>
        /// Creates a new non-abstract expression that has the same values as the current expression instance.
        /// </summary>
        /// <returns>A cloned expression.</returns>
        protected override ObjectExpression CloneCore() => Clone();

        /// <summary>
        /// A null visitor is ignored silently.
        /// </summary>
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitNull(this);

        /// <summary>
        /// With a null visitor the supplied context is discarded and default(TContext) is returned.
        /// </summary>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context) => visitor != null ? visitor.DoVisitNull(this, context) : default;

        /// <summary>
        /// Determines whether the specified object is equal to this expression.
        /// </summary>
        /// <param name="other">The <see cref="NullExpression"/> to compare with this instance.</param>
        /// <returns>true if the specified object is equal to this instance; otherwise, false.</returns>
        public bool Equals(NullExpression other) => base.Equals(other);
    }
}
