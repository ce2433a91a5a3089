using System;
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

        public GroupFilter DeepClone()
        {
            return CloneUtils.DeepClone(this);
        }
    }
}
