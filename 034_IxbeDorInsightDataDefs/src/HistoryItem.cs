using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// The history dates of an object loaded with history: its last change and the date reached
    /// per connection (connection name, date).
    /// </summary>
    [DataContract]
    [Serializable]
    public class HistoryItem
    {
        private List<Pair<string, DateTime>> _times = new List<Pair<string, DateTime>>();

        public HistoryItem()
        {
        }

        public HistoryItem(DateTime lastChangeDate, Guid id, string name)
        {
            LastChangeDate = lastChangeDate;
            Id = id;
            Name = name;
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime LastChangeDate { get; set; }

        [DataMember]
        public List<Pair<string, DateTime>> Times
        {
            get { return _times; }
            set { _times = value ?? new List<Pair<string, DateTime>>(); }
        }
    }
}
