/*
 * Lists what a map pin shows: a metric, a record or a chart; the type is marked for translation.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Components.Map
{
    [DataContract]
	[Translatable]
	public enum EPinComponentType
	{
        [EnumMember]
		MetricPin,

        [EnumMember]
        RecordPin,

        [EnumMember]
        ChartPin,
    }
}
