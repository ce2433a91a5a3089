using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Metric step whose metrics are aggregated from already calculated results.
    /// </summary>
    [DataContract]
    [Serializable]
    public class PostAggregateStep : MetricExecutionStep
    {
    }
}
