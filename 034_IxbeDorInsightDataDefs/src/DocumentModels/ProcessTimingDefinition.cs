/*
 * Timing definition between a from step and a to step. Its aggregation is limited to Average,
 * Minimum or Maximum and starts as Average.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
  [DataContract]
  public sealed class ProcessTimingDefinition : ProcessMetricDefinition
  {
    /// <summary>
    /// The initializer bypasses the setter, but Average is one of the allowed values.
    /// </summary>
    private AggregationType _aggregation = AggregationType.Average;

    [DataMember]
    public int FromStep { get; set; }

    [DataMember]
    public int ToStep { get; set; }

    [DataMember]
    public AggregationType Aggregation {
      get { return _aggregation; }
      set {
        // Any other AggregationType throws. Data contract deserialization goes through this
        // setter, so a stored invalid value fails on load.
        if (value != AggregationType.Average && value != AggregationType.Maximum && value != AggregationType.Minimum)
          throw new ArgumentOutOfRangeException("Aggregation can be Average, Minimum or Maximum");
        _aggregation = value;
      }
    }
  }
}
