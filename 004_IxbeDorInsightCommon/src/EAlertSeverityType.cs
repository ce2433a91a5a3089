/*
 * Alert severities as a data-contract enum marked Translatable. Each member has a Description, and
 * the values follow position: Critical 0, Important 1, Informational 2.
 */
using IxbeDor.Insight.Common.Attributes;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
	/// <summary>
	/// DataContract
	/// </summary>
	[DataContract]
	[Translatable]
	public enum EAlertSeverityType
	{
		[EnumMember]
		[Description("Critical")]
		Critical,

		[EnumMember]
		[Description("Important")]
		Important,

		[EnumMember]
		[Description("Informational")]
		Informational
	}
}
