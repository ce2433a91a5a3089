/*
 * Describes one metric: on top of the shared fields it picks out the value and weight fields and
 * records the metric kind, aggregation, time aggregation, calculation interval and parent process
 * id. Whether the metric is virtual follows from its kind through IsObjectVirtual, which
 * MetricPoolObjectMetadata also uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class MetricObjectMetadata : ObjectMetadata
    {
        /// <summary>
        /// Time is the single Time-kind field, or null if there is none. SingleOrDefault throws
        /// InvalidOperationException if two fields are marked Time.
        /// </summary>
        public MetricObjectMetadata(ObjectId objectId, string dbname, MetricKind kind,
            IEnumerable<DimensionMetadata> fields, AggregationKind? aggregation, AggregationKind? timeAggregation = null,
            Frequency? interval = null, ObjectId? parentId = null)
            : base(objectId, dbname, IsObjectVirtual(kind), fields, items => items.SingleOrDefault(item => item.Kind == DimensionPurpose.Time))
        {
            this.MetricKind = kind;
            // Fields is already filled by the base constructor. With no Value field, DefaultValue
            // is used instead; more than one throws.
            this.Value = this.Fields.SingleOrDefault(item => item.Kind == DimensionPurpose.Value) ?? DefaultValue;
            // Weight stays null when the metric has no weight field.
            this.Weight = this.Fields.SingleOrDefault(item => item.Kind == DimensionPurpose.Weight);
            this.Aggregation = aggregation;
            this.ByTimeAggregation = timeAggregation;
            this.CalculationInterval = interval;
            this.ParentId = parentId;
        }

        /// <summary>
        /// A nullable float named Value with no database name, used for metrics that declare no
        /// value field.
        /// </summary>
        private static readonly DimensionMetadata DefaultValue = DimensionMetadata.Value("Value", "Value", null,
            MetadataType.Nullable(ETypeKind.Float));

        public MetricKind MetricKind { get; }
        public DimensionMetadata Value { get; }
        public DimensionMetadata Weight { get; }
        public AggregationKind? Aggregation { get; }
        public AggregationKind? ByTimeAggregation { get; }
        public Frequency? CalculationInterval { get; }
        public ObjectId? ParentId { get; }

        /// <summary>
        /// Only StandardSaved counts as stored. The five on-demand, derived, OLAP and auto kinds
        /// are virtual, and any other kind throws ArgumentOutOfRangeException.
        /// </summary>
        internal static bool IsObjectVirtual(MetricKind kind)
        {
            switch (kind)
            {
                case MetricKind.StandardOnDemand:
                case MetricKind.ProcessOnDemand:
                case MetricKind.Derived:
                case MetricKind.Olap:
                case MetricKind.AutoMetric:
                    return true;
                case MetricKind.StandardSaved: return false;
                default:
                    throw new ArgumentOutOfRangeException(nameof(kind), kind, string.Empty);
            }
        }
    }
}
