/*
 * Tree node for hierarchical grid data. Its id, display value and drill-down id are fixed at
 * construction, its children are kept in a list that always exists, and the matching RowData can
 * be attached later through Row.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.DataService;

namespace WcfDataService.Code.GridComponentData
{
    public class HierarchicDataRow
    {
        private RowData _row;
        private readonly string _id;
        private readonly string _drillDownId;
        private readonly string _value;
        private readonly List<HierarchicDataRow> _children = new List<HierarchicDataRow>();

        public HierarchicDataRow(string id, string value, string drillDownId)
        {
            _id = id;
            _value = value;
            _drillDownId = drillDownId;
        }

        public string Id => _id;

        public string Value => _value;

        public string DrillDownId => _drillDownId;

        public List<HierarchicDataRow> Children => _children;

        public RowData Row
        {
            get => _row;
            set => _row = value;
        }
    }
}
