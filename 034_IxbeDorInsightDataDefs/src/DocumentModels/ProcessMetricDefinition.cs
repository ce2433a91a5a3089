/*
 * Abstract base for the four process metric definition kinds. KnownType lets the data contract
 * serializer accept each subclass.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
  [DataContract]
  [KnownType(typeof (ProcessQueueDefinition))]
  [KnownType(typeof (ProcessCountDefinition))]
  [KnownType(typeof (ProcessRatioDefinition))]
  [KnownType(typeof (ProcessTimingDefinition))]
  public abstract class ProcessMetricDefinition
  {
  }
}
