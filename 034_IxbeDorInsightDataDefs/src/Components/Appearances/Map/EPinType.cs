/*
 * Lists map pin styles; the member named Custom carries the display text Image.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances.Map
{
	[DataContract]
	public enum EPinType
	{
		[EnumMember]
		[Description("Pin")]
		Pin,

		[EnumMember]
		[Description("Bubble")]
		Bubble,

        [EnumMember]
        [Description("Image")]
        Custom
	}
}
