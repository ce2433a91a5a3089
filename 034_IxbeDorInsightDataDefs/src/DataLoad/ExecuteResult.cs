using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.DataLoad
{
    /// <summary>
    /// Outcome of loading a record: rows read, rows skipped for a missing date, time spent in
    /// queries (ticks), the first and last time per time dimension, the limits reached and the
    /// state the load ended in.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ExecuteResult
    {
        private Dictionary<string, Pair<DateTime, DateTime>> _times = new Dictionary<string, Pair<DateTime, DateTime>>();
        private Dictionary<string, int> _maximumLimit = new Dictionary<string, int>();

        [DataMember]
        public int TotalCount { get; set; }

        [DataMember]
        public int RecordWithNullDateCount { get; set; }

        /// <summary>
        /// Ticks spent running queries.
        /// </summary>
        [DataMember]
        public long QueryExecutedTime { get; set; }

        /// <summary>
        /// Per time dimension id: the earliest and latest time loaded.
        /// </summary>
        [DataMember]
        public Dictionary<string, Pair<DateTime, DateTime>> Times
        {
            get { return _times; }
            set { _times = value ?? new Dictionary<string, Pair<DateTime, DateTime>>(); }
        }

        /// <summary>
        /// Per item: the limit (e.g. a string length) that cut its values.
        /// </summary>
        [DataMember]
        public Dictionary<string, int> MaximumLimit
        {
            get { return _maximumLimit; }
            set { _maximumLimit = value ?? new Dictionary<string, int>(); }
        }

        /// <summary>
        /// The state the load ended in, as text.
        /// </summary>
        [DataMember]
        public string ExecuteState { get; set; }
    }
}
