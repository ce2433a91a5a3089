/*
 * Translatable data-contract kinds of default interval. None comes first and so is 0, the default
 * value. Only UserFilter carries a Description.
 */
using IxbeDor.Insight.Common.Attributes;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
	[DataContract]
	[Translatable]
	public enum EDefaultIntervalType
	{
		[EnumMember]
		None,

		[EnumMember]
		First,

		[EnumMember]
		Last,

		[EnumMember]
		[Description("User Filter")]
		UserFilter,

		// Names the service (012/035) reads
		[EnumMember]
		UserProperty
	}
}
