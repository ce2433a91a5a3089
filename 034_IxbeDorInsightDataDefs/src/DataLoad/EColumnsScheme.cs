/*
 * Column layouts for loaded data: record, metric, metric pool or timed dimension, numbered 0 to 3,
 * with no data-contract attributes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Diagnostics.CodeAnalysis;

namespace IxbeDor.Insight.DataDefs.DataLoad
{
    public enum EColumnsScheme
    {
        Record,
        Metric,

        // Names the service (012/035) reads
        MetricPool,
        TimedDimension
    }
}
