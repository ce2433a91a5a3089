/*
 * Carries optional summary statistics of process durations: average, minimum, maximum, standard
 * deviation, median, and the 75th and 90th percentiles. Each value is nullable so a missing figure
 * stays unset. Each is written through JsonTimeSpanConverter under Newtonsoft.Json, while the
 * DataContract attributes cover data contract serialization.
 */
namespace IxbeDor.Insight.DataDefs.DataService.Process
{
    using IxbeDor.Insight.Common.JsonConverters;

    using Newtonsoft.Json;

    using System;
  
    using System.Runtime.Serialization;

    [DataContract]
    public class ProcessTimeStatistics
    {
        [DataMember]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan? AverageTime { get; set; }

        [DataMember]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan? MinTime { get; set; }

        [DataMember]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan? MaxTime { get; set; }

        [DataMember]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan? StdDevTime { get; set; }

        [DataMember]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan? MedianTime { get; set; }

        [DataMember]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan? Percentile75Time { get; set; }

        [DataMember]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan? Percentile90Time { get; set; }
    }
}
