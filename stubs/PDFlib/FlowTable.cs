// Part of the PDFlib stand-in: a table (cells holding textflows, text lines or images) that is
// fitted into boxes piece by piece, repeating its header rows in every piece.
using System;
using System.Collections.Generic;
using System.Linq;
using PdfSharp.Drawing;

namespace PDFlib_dotnet
{
    internal class FlowTable
    {
        private readonly PDFlib _lib;
        private int _nextBodyRow = -1;

        public FlowTable(PDFlib lib)
        {
            _lib = lib;
        }

        public List<TableCell> Cells { get; } = new List<TableCell>();

        public double X, Y, Width, Height;
        public int FirstBodyRow, LastBodyRow;

        private int RowCount => Cells.Count == 0 ? 0 : Cells.Max(c => c.Row + c.RowSpan - 1);

        private double[] ColumnWidths()
        {
            int columns = Cells.Count == 0 ? 0 : Cells.Max(c => c.Column + c.ColSpan - 1);
            var widths = new double?[columns + 1];
            foreach (var cell in Cells.Where(c => c.ColSpan == 1 && c.ColWidth.HasValue))
                widths[cell.Column] = cell.ColWidth;
            foreach (var cell in Cells.Where(c => c.ColSpan > 1 && c.ColWidth.HasValue))
            {
                // A spanning cell's width goes to the spanned columns that have none of their own.
                var open = Enumerable.Range(cell.Column, cell.ColSpan).Where(i => !widths[i].HasValue).ToList();
                double known = Enumerable.Range(cell.Column, cell.ColSpan).Where(i => widths[i].HasValue).Sum(i => widths[i].Value);
                foreach (var i in open)
                    widths[i] = Math.Max(0, cell.ColWidth.Value - known) / open.Count;
            }
            return widths.Select(w => w ?? 0).ToArray();
        }

        private double[] RowHeights(double[] columns)
        {
            var heights = new double[RowCount + 1];
            foreach (var cell in Cells.Where(c => c.RowSpan == 1))
                heights[cell.Row] = Math.Max(heights[cell.Row], CellHeight(cell, SpanWidth(columns, cell)));
            foreach (var cell in Cells.Where(c => c.RowSpan > 1))
            {
                double have = Enumerable.Range(cell.Row, cell.RowSpan).Sum(r => heights[r]);
                double need = CellHeight(cell, SpanWidth(columns, cell));
                if (need > have) heights[cell.Row + cell.RowSpan - 1] += need - have;
            }
            return heights;
        }

        private static double SpanWidth(double[] columns, TableCell cell)
        {
            return Enumerable.Range(cell.Column, cell.ColSpan).Sum(i => columns[i]);
        }

        private double CellHeight(TableCell cell, double width)
        {
            double content = 0;
            double inner = Math.Max(0, width - 2 * cell.Margin);
            if (cell.TextFlow >= 0 && cell.FitTextFlow != null)
                content = _lib.GetTextFlow(cell.TextFlow).Measure(inner, cell.FitTextFlow);
            else if (!string.IsNullOrEmpty(cell.Text) && cell.TextOptions != null)
                content = _lib.TextLineHeight(cell.TextOptions);
            return Math.Max(cell.RowHeight, content + 2 * cell.Margin);
        }

        public string Fit(Canvas canvas, XRect box, OptList opts)
        {
            // Only the header and rewind fit options are read here. PDFlib's fit_table also takes
            // options such as footer, fill and stroke, and this stub ignores them, so no footer
            // rows are repeated and no cell fill or ruling is drawn.
            int headerRows = (int)opts.GetDouble("header", 0);
            int rows = RowCount;
            var columns = ColumnWidths();
            var heights = RowHeights(columns);
            if (_nextBodyRow < 0 || opts.GetDouble("rewind", 0) == 1) _nextBodyRow = headerRows + 1;

            // Header rows always; then body rows while they fit, at least one per piece.
            var placed = new List<int>();
            double used = 0;
            for (int r = 1; r <= Math.Min(headerRows, rows); r++)
            {
                placed.Add(r);
                used += heights[r];
            }
            int firstBody = 0, lastBody = 0;
            int row = _nextBodyRow;
            while (row <= rows && (lastBody == 0 || used + heights[row] <= box.Height + 0.01))
            {
                placed.Add(row);
                used += heights[row];
                if (firstBody == 0) firstBody = row;
                lastBody = row;
                row++;
            }
            _nextBodyRow = row;

            X = box.Left;
            Y = box.Top;
            Width = columns.Sum();
            Height = used;
            FirstBodyRow = firstBody;
            LastBodyRow = lastBody;

            var rowTop = new Dictionary<int, double>();
            double y = box.Top;
            foreach (var r in placed)
            {
                rowTop[r] = y;
                y += heights[r];
            }

            foreach (var cell in Cells.Where(c => rowTop.ContainsKey(c.Row)).OrderBy(c => c.Row).ThenBy(c => c.Column))
            {
                double x = box.Left + Enumerable.Range(1, cell.Column - 1).Sum(i => columns[i]);
                double h = Enumerable.Range(cell.Row, cell.RowSpan).Where(rowTop.ContainsKey).Sum(r => heights[r]);
                var rect = new XRect(x, rowTop[cell.Row], SpanWidth(columns, cell), h);
                DrawCell(canvas, cell, rect);
            }

            return row > rows ? "_stop" : "_boxfull";
        }

        private void DrawCell(Canvas canvas, TableCell cell, XRect rect)
        {
            cell.MatchBox?.Place(canvas, rect);
            var inner = new XRect(rect.X + cell.Margin, rect.Y + cell.Margin,
                                  Math.Max(0, rect.Width - 2 * cell.Margin), Math.Max(0, rect.Height - 2 * cell.Margin));
            if (cell.Image >= 0)
                _lib.PlaceImage(canvas, cell.Image, inner, cell.FitImage ?? new OptList("fitmethod=meet position=center"));
            if (cell.TextFlow >= 0)
                _lib.GetTextFlow(cell.TextFlow).Fit(canvas, inner, cell.FitTextFlow ?? new OptList(""), true);
            else if (!string.IsNullOrEmpty(cell.Text))
                _lib.DrawTextLine(canvas, cell.Text, inner, cell.TextOptions ?? new OptList(""));
        }
    }
}
