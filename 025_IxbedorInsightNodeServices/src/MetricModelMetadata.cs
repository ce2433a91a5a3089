using System.Reflection;
using IxbeDor.Insight.DataProcessing;
using Ixbedor.Insight.Node.Model;

namespace Ixbedor.Insight.Node.Services
{
    /// <summary>
    /// Describes a metric class of a model.
    /// </summary>
    sealed internal class MetricModelMetadata : ObjectModelMetadata
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MetricModelMetadata"/> class.
        /// </summary>
        public MetricModelMetadata(PropertyInfo property)
            : base(property)
        {
            // A metric property without an aggregation attribute fails here, after all base-class
            // attributes have been read.
            var aggregationAttribute = ModelMetadata.GetRequiredAttribute<MetricAggregationAttribute>(property);

            this.Aggregation = aggregationAttribute.Aggregation;
            // Null keeps time aggregation the same as for other dimensions; a value overrides it
            // only along the time dimension.
            this.ByTimeAggregation = aggregationAttribute.ByTimeAggregation;
        }

        /// <summary>
        /// Gets default method of metric aggregation by non-temporal measurement dimensions.
        /// </summary>
        public AggregationKind Aggregation { get; private set; }

        /// <summary>
        /// Gets default method of metric aggregation by a temporal (time) dimension.
        /// </summary>
        /// <value>
        /// If the value is null, the aggregation is the same as for non-temporal dimensions.
        /// </value>
        public AggregationKind? ByTimeAggregation { get; private set; }
    }
}
