/*
 * Process metric definition with no settings of its own.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
  [DataContract]
  public sealed class ProcessCountDefinition : ProcessMetricDefinition
  {
  }
}
