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

    [DataMember]
    [JsonConverter(typeof(JsonTimeSpanConverter))]
    public TimeSpan? MinTime { get; set; }

    [DataMember]
    [JsonConverter(typeof(JsonTimeSpanConverter))]
    public TimeSpan? MaxTime { get; set; }

    /// <summary>
    /// The time members above as one statistics object; setting it copies its values in (null
    /// clears them).
    /// </summary>
    public ProcessTimeStatistics TimeStatistics
    {
      get
      {
        return new ProcessTimeStatistics
        {
          AverageTime = AverageTime,
          MinTime = MinTime,
          MaxTime = MaxTime,
          StdDevTime = StdDevTime,
          MedianTime = MedianTime,
          Percentile75Time = Percentile75Time,
          Percentile90Time = Percentile90Time
        };
      }
      set
      {
        AverageTime = value?.AverageTime;
        MinTime = value?.MinTime;
        MaxTime = value?.MaxTime;
        StdDevTime = value?.StdDevTime;
        MedianTime = value?.MedianTime;
        Percentile75Time = value?.Percentile75Time;
        Percentile90Time = value?.Percentile90Time;
      }
    }

    /// <summary>
    /// Value of the metric shown on the chart for this transition; null when it has none.
    /// </summary>
    [DataMember]
    public double? MetricValue { get; set; }
  }
}
