using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// A dimension of a metric pool's template: the dimension item with what the pool adds (the
    /// metric a value field comes from, its weight, pre-aggregation and time aggregation).
    /// </summary>
    [DataContract]
    [Serializable]
    public class MetricDimensionItem : DimensionItem
    {
        public MetricDimensionItem()
        {
        }

        /// <summary>
        /// Copies the item's settings; a MetricDimensionItem source gives its own as well.
        /// </summary>
        public MetricDimensionItem(DimensionItem source) : base(source)
        {
            var metricItem = source as MetricDimensionItem;
            if (metricItem != null)
            {
                MetricId = metricItem.MetricId;
                WeightDimensionId = metricItem.WeightDimensionId;
                Inherited = metricItem.Inherited;
                IsVirtual = metricItem.IsVirtual;
                MPATDBName = metricItem.MPATDBName;
                PreAggregate = metricItem.PreAggregate;
                TimeAggregation = metricItem.TimeAggregation;
            }
        }

        /// <summary>
        /// The metric a value field takes its values from.
        /// </summary>
        [DataMember, XmlAttribute]
        public Guid MetricId { get; set; }

        [DataMember, XmlAttribute]
        public string WeightDimensionId { get; set; }

        /// <summary>
        /// The dimension comes from the pool's source rather than being added to the pool.
        /// </summary>
        [DataMember, XmlAttribute]
        public bool Inherited { get; set; }

        [DataMember, XmlAttribute]
        public bool IsVirtual { get; set; }

        /// <summary>
        /// Column name of the dimension in the pre-aggregated tables.
        /// </summary>
        [DataMember, XmlAttribute]
        public string MPATDBName { get; set; }

        [DataMember, XmlAttribute]
        public bool PreAggregate { get; set; }

        [DataMember, XmlAttribute]
        public TimeAggregationKind TimeAggregation { get; set; }
    }
}
