/*
 * Generic trellis result: TrellisChartBaseData holds one TrellisChartValue per breakdown key, each
 * with display text and a value created empty through new(). TrellisSwimlaneChartData fixes that
 * value to SwimlaneChartValue.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	public class TrellisChartValue<TValue> where TValue : new()
	{
		[DataMember]
		public object Key { get; set; }

		[DataMember]
		public string Text { get; set; }

		[DataMember]
		public TValue Value { get; set; } = new TValue();
	}

	[DataContract]
	public abstract class TrellisChartBaseData<TValue> : BaseProcessChartResponse where TValue : new()
	{
		[DataMember]
		public List<TrellisChartValue<TValue>> TrellisData { get; set; } = new List<TrellisChartValue<TValue>>();
	}

	[DataContract]
	public class TrellisSwimlaneChartData : TrellisChartBaseData<SwimlaneChartValue>
	{	
	}
}
