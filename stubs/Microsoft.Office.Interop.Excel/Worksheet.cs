// Stand-in for Microsoft.Office.Interop.Excel.Worksheet (Excel COM interop, not here): one sheet's
// cells in memory (rows of values, 1-based from the outside).
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Worksheet : _Worksheet
    {
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;

        private readonly List<List<object>> rows;

        internal Worksheet(string name, List<List<object>> rows)
        {
            Name = name;
            this.rows = rows;
        }

        public string Name { get; set; }

        public Range Cells => new Range(this, 1, 1, MaxRows, MaxColumns, Range.Kind.Cells);

        public Range Columns => new Range(this, 1, 1, MaxRows, MaxColumns, Range.Kind.Columns);

        public Range Rows => new Range(this, 1, 1, MaxRows, MaxColumns, Range.Kind.Rows);

        public Range Range => Cells;

        /// <summary>
        /// From A1 to the last row and column holding a value.
        /// </summary>
        public Range UsedRange => new Range(this, 1, 1, System.Math.Max(UsedRowCount, 1), System.Math.Max(UsedColumnCount, 1), Range.Kind.Cells);

        internal int UsedRowCount
        {
            get
            {
                for (var r = rows.Count; r > 0; r--)
                    if (rows[r - 1].Exists(v => v != null))
                        return r;
                return 0;
            }
        }

        internal int UsedColumnCount
        {
            get
            {
                var max = 0;
                foreach (var row in rows)
                    for (var c = row.Count; c > max; c--)
                        if (row[c - 1] != null)
                        {
                            max = c;
                            break;
                        }
                return max;
            }
        }

        internal object GetValue(int row, int column)
        {
            if (row > rows.Count)
                return null;
            var cells = rows[row - 1];
            return column > cells.Count ? null : cells[column - 1];
        }

        /// <summary>
        /// Removes whole columns; the columns to the right move left.
        /// </summary>
        internal void DeleteColumns(int first, int last)
        {
            foreach (var row in rows)
                if (first <= row.Count)
                    row.RemoveRange(first - 1, System.Math.Min(last, row.Count) - first + 1);
        }

        /// <summary>
        /// Removes whole rows; the rows below move up.
        /// </summary>
        internal void DeleteRows(int first, int last)
        {
            if (first <= rows.Count)
                rows.RemoveRange(first - 1, System.Math.Min(last, rows.Count) - first + 1);
        }
    }
}
