using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AlertMessages
{
    /// <summary>
    /// The objects an alert was raised for (records, metric values or process instances).
    /// </summary>
    [DataContract]
    public class AlertMessageData
    {
        [DataMember]
        public List<object> Data { get; set; }
    }
}
