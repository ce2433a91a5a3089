/*
 * Lists which screen orientations a view layout allows; each member carries display text and the
 * type is marked for translation.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
	[DataContract]
	[Translatable]
	public enum EViewLayoutOrientation
	{
		[EnumMember]
		[Description("Landscape only")]
		LandscapeOnly,

		[EnumMember]
		[Description("Portrait only")]
		PortraitOnly,

		[EnumMember]
		[Description("All orientations")]
		AllOrientation
	}
}
