using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DataService;

namespace IxbeDor.Insight.DataDefs.Reports
{
    /// <summary>
    /// How a report's data is filtered: by the values of one translation table (TTableId), taken
    /// from FilterValueSource (e.g. the specific values stored here), optionally bound to a user
    /// filter (UserFilter: its id and name) when the report runs once per value.
    /// </summary>
    [DataContract]
    [Serializable]
    public class BasicReportFilter
    {
        private List<DimensionFilterValue> _filterSpecificValues = new List<DimensionFilterValue>();

        [DataMember]
        public DataFiltering DataFiltering { get; set; }

        [DataMember]
        public FilterValueSource FilterValueSource { get; set; }

        [DataMember]
        public string TTableId { get; set; }

        [DataMember]
        public List<DimensionFilterValue> FilterSpecificValues
        {
            get { return _filterSpecificValues; }
            set { _filterSpecificValues = value ?? new List<DimensionFilterValue>(); }
        }

        [DataMember]
        public Pair<Guid, string> UserFilter { get; set; }

        /// <summary>
        /// The filter that keeps the given values of the report's translation table.
        /// </summary>
        public GroupFilter GetFilter(IEnumerable<DimensionFilterValue> values)
        {
            var filter = new GroupFilter();
            filter.DimensionValues.Add(new DimensionFilterValues(TTableId, (values ?? Enumerable.Empty<DimensionFilterValue>()).ToList()));
            return filter;
        }
    }
}
