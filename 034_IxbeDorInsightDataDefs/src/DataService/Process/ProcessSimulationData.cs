namespace IxbeDor.Insight.DataDefs.DataService.Process
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.Serialization;

  /// <summary>
  /// Result of a process simulation: when it starts and the per-step figures by step number.
  /// </summary>
  [DataContract]
  public class ProcessSimulationData
  {
    private Dictionary<int, ProcessSimulationStepData> _stepsData = new Dictionary<int, ProcessSimulationStepData>();

    [DataMember]
    public DateTime SimulationTime { get; set; }

    [DataMember]
    public Dictionary<int, ProcessSimulationStepData> StepsData
    {
      get { return _stepsData; }
      set { _stepsData = value ?? new Dictionary<int, ProcessSimulationStepData>(); }
    }
  }
}
