/*
 * Describes how stored document data is granulated over time. It holds a starting interval (Hour1
 * by default), up to two optional switches that each pair a duration with a target interval, and
 * an optional duration after which data is deleted.
 */
using System;
using System.Runtime.Serialization;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataDefs.DocumentModels {
	[Serializable]
	[DataContract]
	public class DocumentInStorageGranulation {
		[DataMember] public ETimeInterval InitialInterval { get; set; } = ETimeInterval.Hour1;
		[DataMember, CanBeNull] public GranulationSwitch Sampling1 { get; set; }
		[DataMember, CanBeNull] public GranulationSwitch Sampling2 { get; set; }
		[DataMember, CanBeNull] public DateTimeDuration DeleteAfter { get; set; }
	}

	[Serializable]
	[DataContract]
	public class GranulationSwitch {
		/// <summary>
		/// Unless set, a switch is built from DateTimeDuration(1, ETimeInterval.Hour1) as its
		/// duration and Day1 as its target interval.
		/// </summary>
		[DataMember]
		public DateTimeDuration After { get; set; } = new DateTimeDuration(1, ETimeInterval.Hour1);

		[DataMember]
		public ETimeInterval SwitchTo { get; set; } = ETimeInterval.Day1;
	}

}
