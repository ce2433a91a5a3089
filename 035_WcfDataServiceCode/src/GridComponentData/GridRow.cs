/*
 * Represents one row of a grid. It holds a fixed-size array of cell slots, a separately assigned
 * scope cell, an ordered list of dimension ids, an optional full cell list and two colour strings.
 * The dimension list is exposed for callers to fill, and it drives both the scope-cell indentation
 * and the row matching in Equals.
 */
using IxbeDor.Insight.DataDefs.DataService;
using System.Collections.Generic;
using System.Text;

namespace WcfDataService.Code.GridComponentData
{
    public class GridRow
    {
        private readonly GridCell[] _cells;
        private GridCell _scopeCell;
        private readonly List<string> _dimensionIds = new List<string>();
        private List<CellData> _allCells;

        public GridRow(int cellsCount)
        {
            // Every slot starts null until a caller fills it, and ToString skips the null slots.
            _cells = new GridCell[cellsCount];
        }

        public GridCell[] Cells
        {
            get { return _cells; }
        }

        public List<CellData> AllCells
        {
            get { return _allCells; }
            set { _allCells = value; }
        }

        public GridCell ScopeCell
        {
            get { return _scopeCell; }
            set { _scopeCell = value; }
        }

        public List<string> DimensionValues
        {
            get { return _dimensionIds; }
        }

        public string Background { get; set; }

        public string Foreground { get; set; }

        /// <summary>
        /// Indents by four spaces per dimension beyond the first, so three ids give eight spaces
        /// and zero or one id gives none.
        /// </summary>
        public string GetScopeCellValue(string value)
        {
            var sb = new StringBuilder();
            for (var i = 1; i < _dimensionIds.Count; i++)
            {
                sb.Append(@"    ");
            }
            sb.Append(value);
            return sb.ToString();
        }

        /// <summary>
        /// This overload takes a list rather than overriding object.Equals, and it matches only
        /// when both lists have the same length and ordinal-equal strings in the same order.
        /// </summary>
        public bool Equals(List<string> dimensionValues)
        {
            if (dimensionValues.Count != _dimensionIds.Count)
            {
                return false;
            }

            for (var i = 0; i < _dimensionIds.Count; i++)
            {
                if (_dimensionIds[i] != dimensionValues[i])
                {
                    return false;
                }
            }

            return true;
        }

        public override string ToString()
        {
            var values = new List<string>();
            foreach (var c in _cells)
            {
                if (c != null) values.Add(c.Value);
            }
            // ScopeCell must be set before calling, since its Value is read without a null check.
            return string.Format("{0} ({1}): {2}", _scopeCell.Value, string.Join(@"|", _dimensionIds), string.Join(@",", values));
        }
    }
}
