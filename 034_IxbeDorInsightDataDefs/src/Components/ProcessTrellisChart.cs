/*
 * Process-specific trellis chart that adds nothing to TrellisChart and gives the process case its
 * own serialized type.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    public class ProcessTrellisChart : TrellisChart
    {
    }
}
