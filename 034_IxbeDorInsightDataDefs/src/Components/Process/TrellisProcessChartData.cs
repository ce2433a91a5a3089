/*
 * A trellis response whose cells each hold a process chart value.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	public class TrellisProcessChartData : TrellisChartBaseData<ProcessChartValue>
	{	
	}
}
