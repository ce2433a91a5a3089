/*
 * A tree node for hierarchical rows. It holds an id, a value and a drill-down id, all fixed by the
 * constructor, a children list that grows in place, and an attached RowData that can be set after
 * construction.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.DataService;

namespace WcfDataService.Code.GridComponentData
{
    public class HierarchicDataRow
    {
		private IxbeDor.Insight.DataDefs.DataService.RowData _row;
        private readonly string _id;
        private readonly string _drillDownId;
        private readonly string _value;
        /// <summary>
        /// The list is created empty and only a getter exposes it, so callers add children to this
        /// same instance.
        /// </summary>
        private readonly List<HierarchicDataRow> _children = new List<HierarchicDataRow>();

        public HierarchicDataRow(string id, string value, string drillDownId)
        {
            _id = id;
            _value = value;
            _drillDownId = drillDownId;
        }

        public string Id
        {
            get { return _id; }
        }

        public string Value
        {
            get { return _value; }
        }

        public string DrillDownId
        {
            get { return _drillDownId; }
        }

        public List<HierarchicDataRow> Children
        {
            get { return _children; }
        }

		public RowData Row
		{
			get
			{
				return _row;
			}
			set
			{
				_row = value;
			}
        }
	}
}
