using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.DataService
{
    /// <summary>
    /// The filter of a driver group: the dimension filter its drivers set.
    /// </summary>
    [DataContract]
    [Serializable]
    public class GroupFilter : DimensionFilter
    {
        public GroupFilter()
        {
        }

        public GroupFilter(string groupName)
        {
            GroupName = groupName;
        }

        public GroupFilter(DimensionFilter filter, string groupName) : base(filter)
        {
            GroupName = groupName;
        }

        [DataMember]
        public string GroupName { get; set; }

        private List<RecordData> _recordsData = new List<RecordData>();

        /// <summary>
        /// Records selected in the group (their row cells), e.g. by a record grid; never null.
        /// </summary>
        [DataMember]
        public List<RecordData> RecordsData
        {
            get { return _recordsData ?? (_recordsData = new List<RecordData>()); }
            set { _recordsData = value; }
        }

        public GroupFilter DeepClone()
        {
            return CloneUtils.DeepClone(this);
        }
    }
}
