/*
 * Lists the ways a color range can be built: by opacity, hue, saturation, lightness or a palette.
 * Lightness follows Palette, so its implicit value is 4.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Components
{
	[DataContract]
	public enum EColorRangeType
	{
		[EnumMember]
		[Description("Opacity")]
		Opacity,

		[EnumMember]
		[Description("Hue")]
		Hue,

		[EnumMember]
		[Description("Saturation")]
		Saturation,

		[EnumMember]
		[Description("Palette")]
		Palette,

		[EnumMember]
		[Description("Lightness")]
		Lightness,
	}
}
