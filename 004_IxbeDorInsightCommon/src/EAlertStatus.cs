using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
	/// <summary>
	/// DataContract
	/// </summary>
	[DataContract]
	public enum EAlertStatus
	{
		/// <summary>
		/// Values follow declaration order from 0; reordering changes stored values.
		/// </summary>
		[EnumMember]
		Created,

		[EnumMember]
		Correlated,

		[EnumMember]
		Resolved,

		// Names the service (012/035) reads
		[EnumMember]
		Closed,
		[EnumMember]
		New
	}
}
