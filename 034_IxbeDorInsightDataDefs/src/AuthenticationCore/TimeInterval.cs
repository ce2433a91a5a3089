using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Working time of one day in seconds from midnight; a missing end means the day's start or
    /// end.
    /// </summary>
    [DataContract]
    [Serializable]
    public class TimeInterval
    {
        [DataMember]
        public int? From { get; set; }

        [DataMember]
        public int? To { get; set; }
    }
}
