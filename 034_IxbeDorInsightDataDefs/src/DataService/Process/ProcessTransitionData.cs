namespace IxbeDor.Insight.DataDefs.DataService.Process
{
  using System;
  using System.Diagnostics;
  using System.Runtime.Serialization;
  using IxbeDor.Insight.Common.JsonConverters;
  using Newtonsoft.Json;

  /// <summary>
  /// Represents timing data for a process transition.
  /// </summary>
  [DebuggerDisplay("{From} -> {To}, Count={Count}, {PercentFrom}/{PercentTo}")]
  [DataContract]
  public class ProcessTransitionData
  {
    /// <summary>
    /// A null start means the transition has no source stage. The debugger display then shows
    /// nothing before the arrow.
    /// </summary>
    private int? _from;
    /// <summary>
    /// Minus one marks a destination that was never set, so it is not confused with stage 0.
    /// DataContractSerializer skips field initializers, so an instance it deserializes without To
    /// holds 0, not -1.
    /// </summary>
    private int _to = -1;
    /// <summary>
    /// Starts at zero. Nothing here keeps it in step with the timing statistics.
    /// </summary>
    private int _count;
    private double _percentFrom;
    private double _percentTo;

    /// <summary>
    /// Gets the start of a transition; otherwise, <c>null</c>.
    /// </summary>
    [DataMember]
    public int? From { get { return _from; } set { _from = value; } }

    /// <summary>
    /// Gets the destination of a transition.
    /// </summary>
    [DataMember]
    public int To { get { return _to; } set { _to = value; } }

    /// <summary>
    /// Gets the number of raised transitions.
    /// </summary>
    [DataMember]
    public int Count { get { return _count; } set { _count = value; } }

    /// <summary>
    /// Gets the average amount of time for a transition.
    /// </summary>
    [DataMember]
    [JsonConverter(typeof(JsonTimeSpanConverter))]
    public TimeSpan? AverageTime { get; set; }

    /// <summary>
    /// Gets the standard deviation of the time for the transitions.
    /// </summary>
    [DataMember]
    [JsonConverter(typeof(JsonTimeSpanConverter))]
    public TimeSpan? StdDevTime { get; set; }

    /// <summary>
    /// Gets the median time for the transition.
    /// </summary>
    [DataMember]
    [JsonConverter(typeof(JsonTimeSpanConverter))]
    public TimeSpan? MedianTime { get; set; }

    /// <summary>
    /// Gets the 75% time for the transition.
    /// </summary>
    [DataMember]
    [JsonConverter(typeof(JsonTimeSpanConverter))]
    public TimeSpan? Percentile75Time { get; set; }

    /// <summary>
    /// Gets the 90% time for the transition.
    /// </summary>
    [DataMember]
    [JsonConverter(typeof(JsonTimeSpanConverter))]
    public TimeSpan? Percentile90Time { get; set; }

    /// <summary>
    /// Gets the percentage of items leaving the start of the transition via this transition.
    /// </summary>
    [DataMember]
    public double PercentFrom { get { return _percentFrom; } set { _percentFrom = value; } }

    /// <summary>
    /// Gets the percentage of items entering the end of the transition.
    /// </summary>
    [DataMember]
    public double PercentTo { get { return _percentTo; } set { _percentTo = value; } }
  }
}
