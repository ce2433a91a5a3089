/*
 * Translatable data-contract grouping modes. None is explicitly 0, and Grouping, Stacking and
 * Stacking100 follow as 1 to 3, labelled "Grouped", "Stacked" and "100% Stacked".
 */
using IxbeDor.Insight.Common.Attributes;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
	[DataContract]
	[Translatable]
	public enum EGroupingType
	{
		[Description("None")]
		[EnumMember]
		None = 0,

		[Description("Grouped")]
		[EnumMember]
		Grouping,

		[Description("Stacked")]
		[EnumMember]
		Stacking,

		[Description("100% Stacked")]
		[EnumMember]
		Stacking100
	}
}
