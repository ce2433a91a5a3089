/*
 * Chooses whether details appear on click or in a tooltip; each member carries display text for
 * translation.
 */
using System.ComponentModel;
using IxbeDor.Insight.Common.Attributes;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	[Translatable]
	public enum EDisplayType
	{
        [EnumMember]
		[Description("By click")]
        ByClick,

        [EnumMember]
		[Description("In tooltip")]
        InTooltip,
	}
}
