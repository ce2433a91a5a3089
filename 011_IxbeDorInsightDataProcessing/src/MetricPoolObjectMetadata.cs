/*
 * Describes a metric pool: its own fields, its weight fields, and its generated metrics, each
 * matched to the pool field that carries it. Weight lookups follow the WeightKey links between
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class MetricPoolObjectMetadata : ObjectMetadata
    {
        public MetricPoolObjectMetadata(ObjectId objectId, string dbname, MetricKind kind,
            IEnumerable<DimensionMetadata> fields, IEnumerable<MetricObjectMetadata> metrics, Frequency? interval = null)
            : base(objectId, dbname, MetricObjectMetadata.IsObjectVirtual(kind), fields, items => items.SingleOrDefault(item => item.Kind == DimensionPurpose.Time))
        {
            this.MetricKind = kind;
            // Collects every Weight-kind field; the result may be empty.
            this.Weights = this.Fields.Where(item => item.Kind == DimensionPurpose.Weight).ToCollection();
            // An inner join on metric ObjectId.Name equal to field Name. A metric with no matching
            // field is dropped, and a field with no metric gets no entry. Keys are pool fields, in
            // the order the metrics arrive. The metrics sequence is enumerated here.
            this.Metrics = metrics
                .Join(this.Fields, item => item.ObjectId.Name, field => field.Name,
                    (item, field) => Pair.Create(field, item))
                .ToOrderedDictionary()
                .AsReadOnly();

            this.CalculationInterval = interval;
        }


        public MetricKind MetricKind { get; }
        public DimensionMetadataCollection Weights { get; }
        public ReadOnlyOrderedDictionary<DimensionMetadata, MetricObjectMetadata> Metrics { get; private set; }
        public Frequency? CalculationInterval { get; }

        /// <summary>
        /// Returns the metric fields whose WeightKey equals weightKey. An empty key also throws
        /// ArgumentNullException.
        /// </summary>
        public IEnumerable<DimensionMetadata> GetWeightedMetrics(string weightKey)
        {
            if (string.IsNullOrEmpty(weightKey))
                throw new ArgumentNullException(nameof(weightKey));
            return this.Metrics.Keys.Where(item => item.WeightKey == weightKey);
        }

        /// <summary>
        /// Follows the metric field's WeightKey to its weight field. A metric without a WeightKey
        /// returns null instead of throwing.
        /// </summary>
        public DimensionMetadata GetWeightByMetric(string metricKey)
        {
            if (string.IsNullOrEmpty(metricKey))
                throw new ArgumentNullException(nameof(metricKey));
            var item = this.Fields[metricKey];
            if (string.IsNullOrEmpty(item.WeightKey)) return null;
            return this.Fields[item.WeightKey];
        }
    }
}
