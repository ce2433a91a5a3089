/*
 * Holds one grid cell: a fixed id, display text and raw value, plus presentation settings and a
 * list of child cells that forms a header tree. Background, TextColor, BorderWidth and TextStyle
 * read and write the owned GridCellStyle, so they all live in that one object. The Excel generator
 * uses Value for captions, RawValue to type values and Children for header spans.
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
        /// Typed value behind Value, and it may be null. The exporter decides number or string, and
        /// date conversion, from it.
        /// </summary>
        private readonly object _rawValue;
        private Guid _seriesId;
        private DateTimeInterval _sparkInterval;
        private string _sparkDrilldownId;
        /// <summary>
        /// Created once and never replaced; children are added through the Children getter.
        /// </summary>
        private readonly List<GridCell> _children = new List<GridCell>();
        /// <summary>
        /// Defaults to 1, meaning a single column.
        /// </summary>
        private int _colSpan = 1;

        private readonly GridCellStyle _gridCellStyle = new GridCellStyle();

        /// <summary>
        /// True unless a caller sets it to false.
        /// </summary>
        private bool _applyTimeInterval = true;

        /// <summary>
        /// Only the text style is set here; colors and border width keep GridCellStyle's defaults.
        /// </summary>
        public GridCell(string id, string value, TextStyle textStyle, object rawValue = null)
        {
            _id = id;
            _value = value;
            _gridCellStyle.TextStyle = textStyle;
            _rawValue = rawValue;
        }

        public object RawValue { get { return _rawValue; } }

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

        /// <summary>
        /// Counts leaf descendants (cells with no children), not the cell itself, so a cell without
        /// children returns 0. For example, child A with two leaf children plus leaf child B gives
        /// 3.
        /// </summary>
        public int GetChildCellsCount()
        {
            var res = 0;
            GetChildCellsCount(ref res);
            return res;
        }

        /// <summary>
        /// Adds to count through the ref parameter as it recurses into each child that has
        /// children.
        /// </summary>
        private void GetChildCellsCount(ref int count)
        {
            foreach (var cell in _children)
            {
                if (cell.Children.Count > 0)
                {
                    cell.GetChildCellsCount(ref count);
                }
                else
                {
                    count++;
                }
            }
        }

        public override string ToString()
        {
            return string.Format("Id = {0}, Value = {1}, RawValue = {2}", Id, Value, RawValue);
        }
    }
}
