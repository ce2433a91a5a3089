/*
 * A data-contract choice of Line (0) or Bar (1), each with a Description.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
	[DataContract]
	public enum EChartWithRangeView
	{
		[EnumMember]
		[Description("Line")]
		Line,

		[EnumMember]
		[Description("Bar")]
		Bar
	}
}
