/*
 * Queue definition that carries a step number and a queue measure, both data members.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
  [DataContract]
  public sealed class ProcessQueueDefinition : ProcessMetricDefinition
  {
    [DataMember]
    public int Step { get; set; }

    [DataMember]
    public ProcessQueueMeasure Measure { get; set; }
  }
}
