/*
 * Chooses which times are shown: none, the minimum, the maximum, both, or all. None comes first,
 * so it is the zero default.
 */
using System.ComponentModel;
using IxbeDor.Insight.Common.Attributes;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	[Translatable]
	public enum EDisplayTimeType
	{
        [EnumMember]
		[Description("None")]
        None,

        [EnumMember]
		[Description("Min")]
        Min,

        [EnumMember]
		[Description("Max")]
        Max,

        [EnumMember]
		[Description("Min and Max")]
        MinAndMax,

        [EnumMember]
		[Description("All")]
        All,
	}
}
