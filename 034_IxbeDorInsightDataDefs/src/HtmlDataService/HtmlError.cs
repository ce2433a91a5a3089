using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.HtmlDataService
{
    /// <summary>
    /// The JSON body of a failed html service call: message and full text (sent only in debug
    /// mode, the text also for an unknown session) and the InsightException type name.
    /// </summary>
    [DataContract]
    [Serializable]
    public class HtmlError
    {
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public string Type { get; set; }
    }
}
