// Stand-in for PDFlib_dotnet.PDFlib (see PDFlib.cs): tables and matchbox queries.
using System.Collections.Generic;
using PdfSharp.Drawing;

namespace PDFlib_dotnet
{
    public partial class PDFlib
    {
        private readonly Dictionary<int, FlowTable> _tables = new Dictionary<int, FlowTable>();
        private int _nextTable;

        /// <summary>
        /// Adds a cell (1-based column and row); -1 as table starts a new table. Options: colwidth,
        /// colspan, rowspan, rowheight, margin, matchbox, textflow with fittextflow, image with
        /// fitimage, and text line options for a non-empty text.
        /// </summary>
        public int add_table_cell(int table, int column, int row, string text, string optlist)
        {
            FlowTable flowTable;
            if (table == -1)
            {
                flowTable = new FlowTable(this);
                table = _nextTable++;
                _tables[table] = flowTable;
            }
            else if (!_tables.TryGetValue(table, out flowTable))
            {
                throw Error("add_table_cell", $"Invalid table handle {table}");
            }

            var opts = new OptList(optlist);
            var cell = new TableCell
            {
                Column = column,
                Row = row,
                ColSpan = (int)opts.GetDouble("colspan", 1),
                RowSpan = (int)opts.GetDouble("rowspan", 1),
                ColWidth = opts.Has("colwidth") ? opts.GetDouble("colwidth", 0) : (double?)null,
                RowHeight = opts.GetDouble("rowheight", 0),
                Margin = opts.GetDouble("margin", 0),
                TextFlow = (int)opts.GetDouble("textflow", -1),
                FitTextFlow = opts.GetList("fittextflow") ?? new OptList(""),
                Image = (int)opts.GetDouble("image", -1),
                FitImage = opts.GetList("fitimage"),
                Text = text,
                TextOptions = opts.GetList("fittextline") ?? opts,
                MatchBox = opts.Has("matchbox") ? new MatchBoxSpec(opts.GetList("matchbox")) : null
            };
            if (cell.ColSpan < 1) cell.ColSpan = 1;
            if (cell.RowSpan < 1) cell.RowSpan = 1;
            flowTable.Cells.Add(cell);
            return table;
        }

        /// <summary>
        /// Places the header rows and as many further rows as fit; returns "_stop" when the last
        /// row is placed, else "_boxfull" (call again with the next box).
        /// </summary>
        public string fit_table(int table, double llx, double lly, double urx, double ury, string optlist)
        {
            if (!_tables.TryGetValue(table, out var flowTable)) throw Error("fit_table", $"Invalid table handle {table}");
            var canvas = Current("fit_table");
            return flowTable.Fit(canvas, Corners(canvas, llx, lly, urx, ury), new OptList(optlist));
        }

        /// <summary>
        /// x1..x4/y1..y4 (corners of the last piece, 1 = lower left, 4 = upper left), width,
        /// height, objectwidth, objectheight, firstbodyrow, lastbodyrow.
        /// </summary>
        public double info_table(int table, string keyword)
        {
            if (!_tables.TryGetValue(table, out var t)) throw Error("info_table", $"Invalid table handle {table}");
            double top = t.Y, bottom = t.Y + t.Height, left = t.X, right = t.X + t.Width;
            if (!_topDown && _canvas != null)
            {
                top = _canvas.Height - top;
                bottom = _canvas.Height - bottom;
            }
            switch (keyword.ToLowerInvariant())
            {
                case "x1":
                case "x4": return left;
                case "x2":
                case "x3": return right;
                case "y1":
                case "y2": return bottom;
                case "y3":
                case "y4": return top;
                case "width":
                case "objectwidth": return t.Width;
                case "height":
                case "objectheight": return t.Height;
                case "firstbodyrow": return t.FirstBodyRow;
                case "lastbodyrow": return t.LastBodyRow;
                default: return 0;
            }
        }

        public void delete_table(int table, string optlist)
        {
            _tables.Remove(table);
        }

        /// <summary>
        /// Rectangles of a matchbox on the current page or template: count (with num 0), and for
        /// rectangle num (1-based) x1, y1 (lower left corner), width, height; exists.
        /// </summary>
        public double info_matchbox(string boxname, int num, string keyword)
        {
            var canvas = _canvas;
            List<XRect> boxes = null;
            if (canvas == null || !canvas.MatchBoxes.TryGetValue(boxname ?? "", out boxes))
                boxes = new List<XRect>();
            keyword = keyword.ToLowerInvariant();
            if (keyword == "count") return boxes.Count;
            if (keyword == "exists") return boxes.Count > 0 ? 1 : 0;
            if (num < 1 || num > boxes.Count) return 0;
            var r = boxes[num - 1];
            switch (keyword)
            {
                case "x1":
                case "x4": return r.Left;
                case "x2":
                case "x3": return r.Right;
                case "y1":
                case "y2": return _topDown ? r.Bottom : canvas.Height - r.Bottom;
                case "y3":
                case "y4": return _topDown ? r.Top : canvas.Height - r.Top;
                case "width": return r.Width;
                case "height": return r.Height;
                default: return 0;
            }
        }
    }
}
