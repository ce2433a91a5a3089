using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DataService
{
    /// <summary>
    /// A manual adjustment of one step's hourly throughput inside a time window (open at a null
    /// bound): throughput * PercentValue / 100 + BaseValue.
    /// </summary>
    [DataContract]
    public class ProcessSimulationStepConfiguration
    {
        [DataMember]
        public DateTime? FromTime { get; set; }

        [DataMember]
        public DateTime? ToTime { get; set; }

        [DataMember]
        public double PercentValue { get; set; } = 100;

        [DataMember]
        public double BaseValue { get; set; }
    }
}
