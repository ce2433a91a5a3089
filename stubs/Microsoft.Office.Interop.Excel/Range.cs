// Stand-in for Microsoft.Office.Interop.Excel.Range (Excel COM interop, not here): a rectangle of
// a sheet (1-based, inclusive). As in Excel, the indexer of Columns/Rows picks a whole column/row,
// that of other ranges a cell relative to the top-left one, and two cell names ("A1", "C10") give
// the rectangle between them.
using System;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public class Range
    {
        internal enum Kind
        {
            Cells,
            Rows,
            Columns
        }

        private static readonly Regex CellName = new Regex(@"^\$?([A-Za-z]{1,3})\$?([0-9]+)$");

        private readonly Worksheet sheet;
        private readonly int top;
        private readonly int left;
        private readonly int bottom;
        private readonly int right;
        private readonly Kind kind;

        internal Range(Worksheet sheet, int top, int left, int bottom, int right, Kind kind)
        {
            this.sheet = sheet;
            this.top = top;
            this.left = left;
            this.bottom = bottom;
            this.right = right;
            this.kind = kind;
        }

        public int Row => top;

        public int Column => left;

        public Range Cells => new Range(sheet, top, left, bottom, right, Kind.Cells);

        public Range this[object RowIndex, object ColumnIndex]
        {
            get
            {
                if (RowIndex is string first)
                {
                    var from = ParseCellName(first);
                    var to = ColumnIndex is string last ? ParseCellName(last) : from;
                    return new Range(sheet, Math.Min(from.Item1, to.Item1), Math.Min(from.Item2, to.Item2),
                        Math.Max(from.Item1, to.Item1), Math.Max(from.Item2, to.Item2), Kind.Cells);
                }

                var index = Convert.ToInt32(RowIndex);
                switch (kind)
                {
                    case Kind.Columns:
                        return new Range(sheet, top, left + index - 1, bottom, left + index - 1, Kind.Columns);
                    case Kind.Rows:
                        return new Range(sheet, top + index - 1, left, top + index - 1, right, Kind.Rows);
                    default:
                        var column = ColumnIndex == null || ColumnIndex is System.Reflection.Missing ? 1 : Convert.ToInt32(ColumnIndex);
                        return new Range(sheet, top + index - 1, left + column - 1, top + index - 1, left + column - 1, Kind.Cells);
                }
            }
        }

        /// <summary>
        /// One cell: its value (null when empty). Several: a 1-based object[rows, columns].
        /// </summary>
        public object Value
        {
            // This stub has no setter, unlike Excel, where assigning Value writes to the cells.
            get
            {
                if (top == bottom && left == right)
                    return sheet.GetValue(top, left);
                var values = (object[,])Array.CreateInstance(typeof(object), new[] { bottom - top + 1, right - left + 1 }, new[] { 1, 1 });
                for (var r = top; r <= bottom; r++)
                    for (var c = left; c <= right; c++)
                        values[r - top + 1, c - left + 1] = sheet.GetValue(r, c);
                return values;
            }
        }

        /// <summary>
        /// Deletes the whole columns or rows of a Columns/Rows range.
        /// </summary>
        public object Delete(object Shift = null)
        {
            // The Shift argument is ignored here, and a range that is not whole columns or rows
            // throws. Excel instead deletes those cells and shifts the neighbouring cells up or
            // left.
            switch (kind)
            {
                case Kind.Columns:
                    sheet.DeleteColumns(left, right);
                    return true;
                case Kind.Rows:
                    sheet.DeleteRows(top, bottom);
                    return true;
                default:
                    throw new NotSupportedException("The Excel stand-in deletes whole columns or rows only");
            }
        }

        /// <summary>
        /// The next (or previous) cell after After, wrapping around the range, whose text matches
        /// What ("*" and "?" wildcards; whole text or any part). Null when none does.
        /// </summary>
        public Range Find(object What, object After, object LookIn, object LookAt, object SearchOrder, XlSearchDirection SearchDirection, object MatchCase)
        {
            // LookIn is ignored. An omitted LookAt, SearchOrder or MatchCase means part text, by
            // rows and ignoring case on every call. Excel instead reuses the LookAt and
            // SearchOrder of the previous search.
            var pattern = Regex.Escape(Convert.ToString(What)).Replace(@"\*", ".*").Replace(@"\?", ".");
            if (LookAt is XlLookAt lookAt && lookAt == XlLookAt.xlWhole)
                pattern = "^" + pattern + "$";
            var options = RegexOptions.Singleline | (MatchCase is bool matchCase && matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
            var regex = new Regex(pattern, options);

            // Cells beyond the used area are empty, so the search is limited to it.
            var lastRow = Math.Min(bottom, sheet.UsedRowCount);
            var lastColumn = Math.Min(right, sheet.UsedColumnCount);
            if (lastRow < top || lastColumn < left)
                return null;
            var height = lastRow - top + 1;
            var width = lastColumn - left + 1;
            var count = height * width;
            var byColumns = SearchOrder is XlSearchOrder order && order == XlSearchOrder.xlByColumns;
            var step = SearchDirection == XlSearchDirection.xlPrevious ? -1 : 1;

            var after = After as Range;
            var start = after == null ? -1 : Position(after.top, after.left, byColumns, height, width);
            // Without After, the first position checked is 0, so the top-left cell is searched
            // first. Excel starts after that cell and checks it last.
            if (start < 0 || start >= count)
                start = step > 0 ? -1 : 0;
            for (var i = 1; i <= count; i++)
            {
                var position = ((start + step * i) % count + count) % count;
                var row = top + (byColumns ? position % height : position / width);
                var column = left + (byColumns ? position / height : position % width);
                var value = sheet.GetValue(row, column);
                if (value != null && regex.IsMatch(Convert.ToString(value)))
                    return new Range(sheet, row, column, row, column, Kind.Cells);
            }
            return null;
        }

        internal int CountNonEmpty()
        {
            var count = 0;
            var lastRow = Math.Min(bottom, sheet.UsedRowCount);
            var lastColumn = Math.Min(right, sheet.UsedColumnCount);
            for (var r = top; r <= lastRow; r++)
                for (var c = left; c <= lastColumn; c++)
                    if (sheet.GetValue(r, c) != null)
                        count++;
            return count;
        }

        private int Position(int row, int column, bool byColumns, int height, int width)
        {
            if (row < top || column < left || row >= top + height || column >= left + width)
                return -1;
            return byColumns ? (column - left) * height + (row - top) : (row - top) * width + (column - left);
        }

        private static Tuple<int, int> ParseCellName(string name)
        {
            var match = CellName.Match(name);
            if (!match.Success)
                throw new ArgumentException($"Not a cell name: \"{name}\"");
            var column = 0;
            foreach (var ch in match.Groups[1].Value.ToUpperInvariant())
                column = column * 26 + (ch - 'A' + 1);
            return Tuple.Create(int.Parse(match.Groups[2].Value), column);
        }
    }
}
