/*
 * Translatable data-contract modes for computing a total amount, in a separate query or inside the
 * main query. Auto is explicitly 0, so an unset value means Auto.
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
	public enum ECalculateTotalAmountMode
	{
		[Description("Auto")]
		[EnumMember]
		Auto = 0,

		[Description("In separate query")]
		[EnumMember]
		SeparatedQuery,

		[Description("In the main query")]
		[EnumMember]
		InMainQuery
	}
}
