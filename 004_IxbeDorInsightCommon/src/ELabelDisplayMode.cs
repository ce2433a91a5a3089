/*
 * Data-contract label placements Inside, MidPoint, Outside and Auto, valued 0 to 3 by position.
 * The zero default is therefore Inside, not Auto.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
	[DataContract]
	public enum ELabelDisplayMode
	{
		[EnumMember]
		[Description("Inside")]
		Inside,

		[EnumMember]
		[Description("MidPoint")]
		MidPoint,

		[EnumMember]
		[Description("Outside")]
		Outside,

		[EnumMember]
		[Description("Auto")]
		Auto
	}
}
