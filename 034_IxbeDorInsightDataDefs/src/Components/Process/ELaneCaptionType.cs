/*
 * Lists what a lane caption shows: nothing, the process cost, or a time statistic such as the
 * average, median, a deviation or a percentile. The members after Percentile90 have no display
 * text. Values follow declaration order from None at 0, so Percentile90 is 8, All is 9 and Wait is
 * 16; inserting a member earlier shifts every later value.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	[Translatable]
	public enum ELaneCaptionType
	{
        [EnumMember]
        [Description("None")]
        None,

		[EnumMember]
		[Description("Average time")]
		Average,

		[EnumMember]
		[Description("Process cost")]
		Cost,

		[EnumMember]
		[Description("Max time")]
		Max,

		[EnumMember]
		[Description("Min time")]
		Min,

		[EnumMember]
		[Description("Standard deviation")]
		Deviation,

		[EnumMember]
		[Description("Median time")]
		Median,

		[EnumMember]
		[Description("75 Percentile")]
		Percentile75,

		[EnumMember]
		[Description("90 Percentile")]
		Percentile90,

        // Names the service (012/035) reads
        [EnumMember]
        All,
        [EnumMember]
        BreakDown,
        [EnumMember]
        Maintenance,
        [EnumMember]
        Name,
        [EnumMember]
        NoLaborNoOfAgents,
        [EnumMember]
        Process,
        [EnumMember]
        Setup,
        [EnumMember]
        Wait
	}
}
