/*
 * Aggregation functions as a data-contract enum. Sum is pinned to 0 and each later member counts
 * up by one, so Median is 10 and Spread 11. Some members carry a shorter Description, such as
 * "Stdev".
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
	/// <summary>
	/// DataContract
	/// </summary>
	[DataContract]
	public enum AggregationType
	{
		[EnumMember]
		Sum = 0,

		[EnumMember]
		Average,

		[EnumMember]
		Count,

		[EnumMember]
		First,

		[EnumMember]
		Last,

		[EnumMember]
		[Description("Max")]
		Maximum,

		[EnumMember]
		[Description("Min")]
		Minimum,

		[EnumMember]
		[Description("Count distinct")]
		CountDistinct,

		[EnumMember]
		[Description("Stdev")]
		OneStandardDeviation,

		[EnumMember]
		NumberOfDeviation,

		[EnumMember]
		Median,

		[EnumMember]
		Spread
	}
}
