/*
 * Gives a metric property its aggregation kind and, optionally, a separate kind for aggregation
 * over time. The one-argument constructor leaves ByTimeAggregation null, and ToString adds the
 * by-time part only when it is set.
 */
using IxbeDor.Insight.DataProcessing;
using System;

namespace Ixbedor.Insight.Node.Model
{
    /// <summary>
    /// Defines aggregation for a metric under different circumstances.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class MetricAggregationAttribute : Attribute
    {
        public MetricAggregationAttribute(AggregationKind aggregation)
        {
            this.Aggregation = aggregation;
        }

        public MetricAggregationAttribute(AggregationKind aggregation, AggregationKind byTimeAggregation)
            : this(aggregation)
        {
            this.ByTimeAggregation = byTimeAggregation;
        }

        public AggregationKind Aggregation { get; private set; }

        public AggregationKind? ByTimeAggregation { get; private set; }

        public override bool Equals(object obj)
        {
            MetricAggregationAttribute other = obj as MetricAggregationAttribute;
            // ByTimeAggregation is nullable, so a null value matches only another null.
            return other != null && other.Aggregation == this.Aggregation && other.ByTimeAggregation == this.ByTimeAggregation;
        }

        public override int GetHashCode()
        {
            // Packs the main kind into the low four bits and the by-time kind above them, with
            // null counted as 0. For example, values 2 and 3 give 2 | (3 << 4) = 50.
            return (int)this.Aggregation | ((int)this.ByTimeAggregation.GetValueOrDefault() << 4);
        }

        public override string ToString()
        {
            return this.ByTimeAggregation.HasValue ?
                String.Format("{0} ({1} by time)", this.Aggregation, this.ByTimeAggregation) :
                this.Aggregation.ToString();
        }
    }
}
