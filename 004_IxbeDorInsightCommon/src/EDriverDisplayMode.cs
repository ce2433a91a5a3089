/*
 * Data-contract display modes, numbered by position from DropDownList 0 to Text 6.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
	[DataContract]
	public enum EDriverDisplayMode
	{
		[EnumMember]
		DropDownList,

		[EnumMember]
		Panel,

		[EnumMember]
		MenuStyle,

		// Names the service (012/035) reads
		[EnumMember]
		DropDown,
		[EnumMember]
		Menu,
		[EnumMember]
		Simple,
		[EnumMember]
		Text
	}
}
