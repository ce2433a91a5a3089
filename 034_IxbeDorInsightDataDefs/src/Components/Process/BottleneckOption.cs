/*
 * Configures highlighting of bottleneck process steps. A BottleneckOption names a step index, a
 * value source, a metric reference and color conditions, each pairing a filter condition with a
 * background color that JsonColorConverter writes in JSON.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	public class BottleneckColorCondition
	{
		[DataMember]
		[DisplayName("Condition")]
		public FilterItem FilterItem { get; set; }

		[DataMember]
		[DisplayName("Background color")]
		[JsonConverter(typeof(JsonColorConverter))]
		public string BackgroundColor { get; set; }
	}

	[DataContract]
	public class BottleneckOption
	{
		[DataMember]
		[DisplayName("Process Step")]
		public int ProcessStep { get; set; }

		[DataMember]
		[DisplayName("Source")]
		public EBottleneckValueSource ValueSource { get; set; }

		[DataMember]
		[DisplayName("Metric")]
		public DocumentReference<Metric> Metric { get; set; }

		/// <summary>
		/// There is no initializer, so this stays null until assigned.
		/// </summary>
		[DataMember]
		[DisplayName("Conditions")]
		public List<BottleneckColorCondition> ColorConditions { get; set; }
	}
}
