using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	/// <summary>
	/// Process chart response for one (untrellised) chart value.
	/// </summary>
	[DataContract]
	public class ProcessChartData : BaseProcessChartData<ProcessChartValue>
	{
	}
}
