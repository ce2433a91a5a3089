/*
 * Alert comparison kinds as a data-contract enum. No member has an explicit value, so they number
 * by position, from FixedValue 0 to Value 6.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
	[DataContract]
	public enum EAlertCompareType
	{
		[EnumMember]
		FixedValue,

		[EnumMember]
		AnotherKPI,

		[EnumMember]
		SameKPI,

		// Names the service (012/035) reads
		[EnumMember]
		Fixed,
		[EnumMember]
		MetricSetting,
		[EnumMember]
		TimeShift,
		[EnumMember]
		Value
	}
}
