/*
 * Data-contract positions by side: Left 0, Top 1, Right 2, Bottom 3.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
	[DataContract]
	public enum EComponentPosition
	{
		[EnumMember]
		Left,

		[EnumMember]
		Top,

		[EnumMember]
		Right,

		[EnumMember]
		Bottom,
	}
}
