using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Asks the scheduler for its log; the answer is the same command with Logs filled.
    /// </summary>
    [DataContract]
    public class GetLog : TransportCommand
    {
        [DataMember]
        public List<LogItem> Logs { get; set; } = new List<LogItem>();
    }
}
