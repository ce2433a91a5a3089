/*
 * A step that lists the metrics to calculate as id/name items, with an index rebuild mode stored
 * as an attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Step that calculates metrics.
    /// </summary>
    [DataContract]
    [Serializable]
    public class MetricExecutionStep : ExecutionStep
    {
        private List<ExecutionStepItem> _metrics = new List<ExecutionStepItem>();

        [DataMember, XmlArray]
        public List<ExecutionStepItem> Metrics
        {
            get { return _metrics; }
            // A null value is swapped for an empty list, so Metrics is never null.
            set { _metrics = value ?? new List<ExecutionStepItem>(); }
        }

        /// <summary>
        /// When this is unset it holds the enum's zero value.
        /// </summary>
        [DataMember, XmlAttribute]
        public ERebuildIndexesMode RebuildIndexesMode { get; set; }
    }
}
