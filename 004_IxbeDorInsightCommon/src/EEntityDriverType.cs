/*
 * A data-contract choice between Record (0) and Metric (1), each with a Description.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
	[DataContract]
	public enum EEntityDriverType
	{
		[EnumMember]
		[Description("Record")]
		Record,

		[EnumMember]
		[Description("Metric")]
		Metric
	}
}
