using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
	[DataContract]
	public enum EDriverDisplayMode
	{
		/// <summary>
		/// Values follow declaration order from 0.
		/// </summary>
		[EnumMember]
		DropDownList,

		[EnumMember]
		Panel,

		[EnumMember]
		MenuStyle
	}
}
