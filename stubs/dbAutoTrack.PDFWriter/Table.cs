// Stand-in for dbAutoTrack.PDFWriter.Table (dbAutoTrack PDFWriter table: column widths, rows of
// cells, padding and borders; Width and Height follow from the content).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using dbAutoTrack.PDFWriter.Graphics;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace dbAutoTrack.PDFWriter
{
    public class Table
    {
        public Table() : this(null)
        {
        }

        public Table(TableStyle style)
        {
            Style = style;
        }

        public TableStyle Style { get; set; }
        public List<float> Columns { get; } = new List<float>();
        public List<Row> Rows { get; } = new List<Row>();
        public Border Border { get; set; }
        public float CellPadding { get; set; }

        public float Width => Columns.Sum();

        public float Height => (float)Rows.Sum(RowHeight);

        private double SpanWidth(int column, int span)
        {
            return Columns.Skip(column).Take(span).Sum();
        }

        private IEnumerable<(Cell Cell, int Column)> Placed(Row row)
        {
            int column = 0;
            foreach (var cell in row.Cells)
            {
                yield return (cell, column);
                column += cell.ColSpan;
            }
        }

        private double RowHeight(Row row)
        {
            double height = 0;
            foreach (var (cell, column) in Placed(row))
            {
                var style = cell.Style ?? row.Style ?? Style;
                double pad = cell.Padding ? CellPadding : 0;
                double width = Math.Max(0, SpanWidth(column, cell.ColSpan) - 2 * pad - ImageWidth(cell));
                double content = Layout(cell, style, width).Height;
                if (cell.Image != null) content = Math.Max(content, cell.ImageHeight);
                height = Math.Max(height, content + 2 * pad);
            }
            return height;
        }

        private static double ImageWidth(Cell cell)
        {
            if (cell.Image == null || cell.Image.Height == 0) return 0;
            return cell.ImageHeight * cell.Image.Width / (double)cell.Image.Height;
        }

        private static TextLayout Layout(Cell cell, TableStyle style, double width)
        {
            var paragraph = new TextLayout.Paragraph { Alignment = style?.Alignment ?? TextAlignment.Left };
            paragraph.Runs.Add(new TextLayout.Run { Text = cell.Text ?? "", Style = style?.AsTextStyle(), Link = cell.Url });
            return new TextLayout(new[] { paragraph }, width, style?.WordWrap ?? true);
        }

        /// <summary>
        /// Draws the rows from (x, y) down; with a height limit, rows that would pass it are left out.
        /// </summary>
        internal void Draw(XGraphics g, PdfPage page, double x, double y, double? maxHeight)
        {
            double top = y;
            foreach (var row in Rows)
            {
                double height = RowHeight(row);
                if (maxHeight.HasValue && top + height > y + maxHeight.Value + 0.01) break;
                foreach (var (cell, column) in Placed(row))
                {
                    var style = cell.Style ?? row.Style ?? Style;
                    var rect = new XRect(x + SpanWidth(0, column), top, SpanWidth(column, cell.ColSpan), height);
                    DrawCell(g, page, cell, style, rect);
                }
                top += height;
            }

            if (Border != null && Border.Width > 0)
                g.DrawRectangle(new XPen((Border.Color ?? PDFColor.Black).ToXColor(), Border.Width), x, y, Width, top - y);
        }

        private void DrawCell(XGraphics g, PdfPage page, Cell cell, TableStyle style, XRect rect)
        {
            if (style?.BackColor != null && style.FillBackground)
                g.DrawRectangle(new XSolidBrush(style.BackColor.ToXColor()), rect);

            var state = g.Save();
            if (style?.Clipping ?? false) g.IntersectClip(rect);
            double pad = cell.Padding ? CellPadding : 0;
            var inner = new XRect(rect.X + pad, rect.Y + pad, Math.Max(0, rect.Width - 2 * pad), Math.Max(0, rect.Height - 2 * pad));

            double imageWidth = ImageWidth(cell);
            if (cell.Image != null && imageWidth > 0)
            {
                var imageRect = new XRect(inner.X, inner.Y + (inner.Height - cell.ImageHeight) / 2, imageWidth, cell.ImageHeight);
                if (cell.PictureAlignment == PictureAlignment.Center && string.IsNullOrEmpty(cell.Text))
                    imageRect.X = inner.X + (inner.Width - imageWidth) / 2;
                using (var ms = new MemoryStream())
                {
                    cell.Image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    ms.Position = 0;
                    g.DrawImage(XImage.FromStream(ms), imageRect);
                }
                inner = new XRect(inner.X + imageWidth, inner.Y, Math.Max(0, inner.Width - imageWidth), inner.Height);
            }

            var layout = Layout(cell, style, inner.Width);
            double textTop = inner.Y;
            var v = style?.VAlignment ?? ContentAlignment.MiddleLeft;
            if (v == ContentAlignment.MiddleLeft || v == ContentAlignment.MiddleCenter || v == ContentAlignment.MiddleRight)
                textTop += (inner.Height - layout.Height) / 2;
            else if (v == ContentAlignment.BottomLeft || v == ContentAlignment.BottomCenter || v == ContentAlignment.BottomRight)
                textTop += inner.Height - layout.Height;
            layout.Draw(g, page, inner.X, textTop, inner.Width);
            g.Restore(state);

            var border = style?.CellBorder ?? Border;
            if (border != null && border.Width > 0)
                g.DrawRectangle(new XPen((border.Color ?? PDFColor.Black).ToXColor(), border.Width), rect);
        }
    }
}
