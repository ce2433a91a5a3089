/*
 * Project states; Edit and View are pinned to 0 and 1, so Idle is 2 and Running is 5.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
	[DataContract]
	public enum EProjectStatus
	{
		[EnumMember]
		Edit = 0,

		[EnumMember]
		View = 1,

		// Names the service (012/035) reads
		[EnumMember]
		Idle,
		[EnumMember]
		Normal,
		[EnumMember]
		Restore,
		[EnumMember]
		Running
	}
}
