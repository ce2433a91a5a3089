using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// Which history items to read: those with a history date in DateFilter (all without one).
    /// </summary>
    [DataContract]
    [Serializable]
    public class HistoryItemsFilter
    {
        [DataMember]
        public DateFilter DateFilter { get; set; }
    }
}
