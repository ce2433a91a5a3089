using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Which server log entries to read: those of one process (Pid) written within From..To; a
    /// field left null does not filter.
    /// </summary>
    [DataContract]
    public class LogItemsFilter
    {
        [DataMember]
        public Guid? Pid { get; set; }

        [DataMember]
        public DateTime? From { get; set; }

        [DataMember]
        public DateTime? To { get; set; }
    }
}
