using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// <para>Represents a metric dimension in an object expression.</para>
    /// <para>This expression type does not support annotations in any form.</para>
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class MetricDimensionExpression : MetadataItemExpression, IEquatable<MetricDimensionExpression>
    {
        /// <summary>
        /// Adds no state of its own; identity, equality and hashing come entirely from
        /// MetadataItemExpression.
        /// </summary>
        internal MetricDimensionExpression(ObjectId objectId, string key, bool applyTranslation, MetadataType type) : base(objectId, key, applyTranslation, type)
        { }

        /// <summary>
        /// Creates a new expression that has the same values as the current expression.
        /// </summary>
        /// <returns>A cloned expression.</returns>
        public MetricDimensionExpression Clone() => new MetricDimensionExpression(ObjectId, Key, ApplyTranslation, Type);

        /// <summary>
        /// Gets the expression kind.
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.MetricDimension;

        /// <summary>
        /// Creates a new non-abstract expression that has the same values as the current expression instance.
        /// </summary>
        /// <returns>A cloned expression.</returns>
        protected override ObjectExpression CloneCore() => Clone();

        /// <summary>
        /// A null visitor is ignored silently.
        /// </summary>
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitMetricDimension(this);

        /// <summary>
        /// With a null visitor the context is dropped and default(TContext) is returned.
        /// </summary>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context) => visitor != null ? visitor.DoVisitMetricDimension(this, context) : default;

        /// <summary>
        /// Determines whether the specified object is equal to this expression.
        /// </summary>
        /// <param name="other">The <see cref="MetricDimensionExpression"/> to compare with this instance.</param>
        /// <returns>true if the specified object is equal to this instance; otherwise, false.</returns>
        public bool Equals(MetricDimensionExpression other) => base.Equals(other);
    }
}
