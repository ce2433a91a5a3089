/*
 * Alert kinds as a data-contract enum. Record, Metric and Process carry a Description and the two
 * later members do not. Values follow position, from Record 0 to RecordCount 4.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
	/// <summary>
	/// DataContract
	/// </summary>
	[DataContract]
	public enum EAlertType
	{
		[EnumMember]
		[Description("Record")]
		Record,

		[EnumMember]
		[Description("Metric")]
		Metric,

		[EnumMember]
		[Description("Process")]
		Process,

		// Names the service (012/035) reads
		[EnumMember]
		ProcessMiningAlert,
		[EnumMember]
		RecordCount
	}
}
