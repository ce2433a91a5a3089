/*
 * Lists the component kinds a test case can come from, such as swimlanes, process charts, grids
 * and maps. General is pinned to 0 and the rest count up from there, so Map is 6 and RecordGetData
 * is 12.
 */
using System.Runtime.Serialization;
using System.ComponentModel;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [DataContract]
    [Translatable]
	public enum TestCaseSource
	{
		[EnumMember]
		General = 0,

		[EnumMember]
		Swimlane,

		[EnumMember]
		[Description("Trellis swimlane")]
		TrellisSwimlane,

		[EnumMember]
		[Description("Process chart")]
		ProcessChart,

		[EnumMember]
		[Description("Trellis process chart")]
		TrellisProcessChart,

		[EnumMember]
		[Description("Process grid")]
		ProcessGrid,

		[EnumMember]
		Map,

		// Names the service (012/035) reads
		[EnumMember]
		Component,
		[EnumMember]
		MapGetMapData,
		[EnumMember]
		ProcessSwimlane,
		[EnumMember]
		ProcessTrellisChart,
		[EnumMember]
		ProcessTrellisSwimlane,
		[EnumMember]
		RecordGetData
	}
}
