using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
    /// <summary>
    /// The age ranges of a process aging chart: each range's duration is the upper bound of its
    /// segment; ages beyond the last range take MaxColor.
    /// </summary>
    [DataContract]
    public class ProcessAgingRanges
    {
        private List<ProcessAgingRange> _ranges = new List<ProcessAgingRange>();

        [DataMember]
        public string MaxColor { get; set; }

        [DataMember]
        public List<ProcessAgingRange> Ranges
        {
            get { return _ranges; }
            set { _ranges = value ?? new List<ProcessAgingRange>(); }
        }
    }
}
