namespace IxbeDor.Insight.DataDefs.DataService.Process
{
  using System;
  using System.Runtime.Serialization;

  /// <summary>
  /// The process's instance counts for one breakdown interval (an hour), read from the process's
  /// history or from the simulated instances (IsSimulated).
  /// </summary>
  [DataContract]
  public class ProcessSimulationMetricItem
  {
    /// <summary>
    /// Start of the breakdown interval.
    /// </summary>
    [DataMember]
    public DateTime Time { get; set; }

    [DataMember]
    public bool IsSimulated { get; set; }

    /// <summary>
    /// Instances created in the interval.
    /// </summary>
    [DataMember]
    public int Started { get; set; }

    /// <summary>
    /// Instances finished in the interval.
    /// </summary>
    [DataMember]
    public int Finished { get; set; }

    /// <summary>
    /// Instances open at the end of the interval.
    /// </summary>
    [DataMember]
    public int InProgress { get; set; }

    /// <summary>
    /// Of the open instances, those open longer than the request's NotComplitedInterval at the end
    /// of the interval (0 when no interval is given).
    /// </summary>
    [DataMember]
    public int NotCompleted { get; set; }
  }
}
