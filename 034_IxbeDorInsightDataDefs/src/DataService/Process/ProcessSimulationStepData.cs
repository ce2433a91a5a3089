namespace IxbeDor.Insight.DataDefs.DataService.Process
{
  using System.Runtime.Serialization;

  /// <summary>
  /// One step's throughput for the current weekday and hour (mean and deviation) and how many
  /// instances wait at it now.
  /// </summary>
  [DataContract]
  public class ProcessSimulationStepData
  {
    [DataMember]
    public int Step { get; set; }

    [DataMember]
    public double MeanValue { get; set; }

    [DataMember]
    public double Deviation { get; set; }

    [DataMember]
    public int CurrentValue { get; set; }
  }
}
