/*
 * Holds one grid cell's display text, optional raw value, identifiers and layout settings. Its
 * style properties (TextStyle, Background, TextColor, BorderWidth) all read and write a single
 * GridCellStyle that the cell creates and owns. Cells nest through Children, and
 * GetChildCellsCount walks that tree to count its leaf cells.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.StylesAndThemes;

namespace WcfDataService.Code.GridComponentData
{
    public class GridCell
    {
        private readonly string _value;
        private readonly string _id;
        private string _icon;
        private bool _iconOnly;
        private double _width;
        /// <summary>
        /// A new cell spans one column until ColSpan is set.
        /// </summary>
        private int _colSpan = 1;
        private readonly object _rawValue;
        private Guid _seriesId;
        private DateTimeInterval _sparkInterval;

        private string _sparkDrilldownId;
        /// <summary>
        /// The list is created once and never replaced, so callers build the tree by adding to
        /// Children.
        /// </summary>
        private readonly List<GridCell> _children = new List<GridCell>();
        /// <summary>
        /// Each property that forwards to this object shares it, so a change made through
        /// GridCellStyle shows up in Background, TextColor, BorderWidth and TextStyle. Its border
        /// width starts at 1, the GridCellStyle default.
        /// </summary>
        private readonly GridCellStyle _gridCellStyle = new GridCellStyle();
        /// <summary>
        /// Starts true, so a cell applies the time interval unless this is turned off.
        /// </summary>
        private bool _applyTimeInterval = true;

        /// <summary>
        /// Id, value and raw value cannot change after construction. The text style goes into the
        /// shared style object, and only GridCellStyle.TextStyle can replace it later.
        /// </summary>
        public GridCell(string id, string value, TextStyle textStyle, object rawValue = null)
        {
            _id = id;
            _value = value;
            _gridCellStyle.TextStyle = textStyle;
            _rawValue = rawValue;
        }

        public object RawValue
        {
            get { return _rawValue; }
        }
        public string Value
        {
            get { return _value; }
        }
        public GridCellStyle GridCellStyle
        {
            get { return _gridCellStyle; }
        }
        public Guid SeriesId
        {
            get { return _seriesId; }
            set { _seriesId = value; }
        }
        public TextStyle TextStyle
        {
            get { return _gridCellStyle.TextStyle; }
        }
        public List<GridCell> Children
        {
            get { return _children; }
        }
        public string Id
        {
            get { return _id; }
        }
        public string Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }
        public DateTimeInterval SparkInterval
        {
            get { return _sparkInterval; }
            set { _sparkInterval = value; }
        }
        public string SparkDrilldownId
        {
            get { return _sparkDrilldownId; }
            set { _sparkDrilldownId = value; }
        }
        public string Background
        {
            get { return _gridCellStyle.Background; }
            set { _gridCellStyle.Background = value; }
        }
        public string TextColor
        {
            get { return _gridCellStyle.Color; }
            set { _gridCellStyle.Color = value; }
        }
        public int ColSpan
        {
            get { return _colSpan; }
            set { _colSpan = value; }
        }
        public bool IconOnly
        {
            get { return _iconOnly; }
            set { _iconOnly = value; }
        }
        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }
        public bool FixedWidth { get; set; }

        public int BorderWidth
        {
            get { return _gridCellStyle.BorderWidth; }
            set { _gridCellStyle.BorderWidth = value; }
        }

        public ELeftRight IconAlign { get; set; }

        public bool ApplyTimeInterval
        {
            get { return _applyTimeInterval; }
            set { _applyTimeInterval = value; }
        }

        public Guid MetricId { get; set; }

        /// <summary>
        /// Counts leaf descendants, not direct children. For example, a cell with children A (no
        /// children) and B (two childless children) returns 1 + 2 = 3. A cell with no children
        /// returns 0.
        /// </summary>
        public int GetChildCellsCount()
        {
            var count = 0;
            GetChildCellsCount(ref count);
            return count;
        }

        /// <summary>
        /// Every level of recursion adds to the same counter passed by ref. A child that has its
        /// own children adds only its leaves, never itself.
        /// </summary>
        private void GetChildCellsCount(ref int count)
        {
            foreach (var child in _children)
            {if (child.Children.Count > 0) child.GetChildCellsCount(ref count);
            else count++;}
        }

        public override string  ToString()
        {
            return String.Format("Id = {0}, Value = {1}, RawValue = {2}",Id,Value, RawValue);
        }
    }
}
