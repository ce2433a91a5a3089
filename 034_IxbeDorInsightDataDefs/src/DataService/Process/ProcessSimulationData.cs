namespace IxbeDor.Insight.DataDefs.DataService.Process
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.Serialization;

  /// <summary>
  /// Result of a process simulation: when it starts, the per-step figures by step number and the
  /// process's instance counts by hour.
  /// </summary>
  [DataContract]
  public class ProcessSimulationData
  {
    private Dictionary<int, ProcessSimulationStepData> _stepsData = new Dictionary<int, ProcessSimulationStepData>();
    private List<ProcessSimulationMetricItem> _metricItems = new List<ProcessSimulationMetricItem>();

    [DataMember]
    public DateTime SimulationTime { get; set; }

    [DataMember]
    public Dictionary<int, ProcessSimulationStepData> StepsData
    {
      get { return _stepsData; }
      set { _stepsData = value ?? new Dictionary<int, ProcessSimulationStepData>(); }
    }

    /// <summary>
    /// The process's instance counts by hour: the metric history and, after a simulation, the
    /// simulated interval.
    /// </summary>
    [DataMember]
    public List<ProcessSimulationMetricItem> MetricItems
    {
      get { return _metricItems; }
      set { _metricItems = value ?? new List<ProcessSimulationMetricItem>(); }
    }
  }
}
