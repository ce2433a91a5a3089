// Stand-in for the drawing surface of a dbAutoTrack.PDFWriter.Page (Page.Graphics): rectangles,
// lines, images, text boxes, text areas and tables, kept until Document.Generate renders them.
using System;
using System.Drawing;
using System.IO;
using System.Net;
using dbAutoTrack.PDFWriter.Graphics;
using PdfSharp.Drawing;

namespace dbAutoTrack.PDFWriter
{
    public class PageGraphics
    {
        private readonly Page _page;

        internal PageGraphics(Page page)
        {
            _page = page;
        }

        public void DrawRectangle(float x, float y, float width, float height, LineStyle lineStyle, PDFColor lineColor, PDFColor fillColor, GraphicsMode mode)
        {
            DrawRectangle(x, y, width, height, 1, lineStyle, lineColor, fillColor, mode);
        }

        public void DrawRectangle(float x, float y, float width, float height, float lineWidth, LineStyle lineStyle, PDFColor lineColor, PDFColor fillColor, GraphicsMode mode)
        {
            _page.Commands.Add((g, p) =>
            {
                if (mode != GraphicsMode.Stroke && fillColor != null)
                    g.DrawRectangle(new XSolidBrush(fillColor.ToXColor()), x, y, width, height);
                if (mode != GraphicsMode.Fill && lineColor != null && lineWidth > 0)
                    g.DrawRectangle(new XPen(lineColor.ToXColor(), lineWidth), x, y, width, height);
            });
        }

        public void DrawLine(float x1, float y1, float x2, float y2, float thickness, LineStyle lineStyle, PDFColor color)
        {
            _page.Commands.Add((g, p) => g.DrawLine(new XPen((color ?? PDFColor.Black).ToXColor(), thickness), x1, y1, x2, y2));
        }

        public void DrawImage(Image image, float x, float y, float width, float height, SizeMode sizeMode)
        {
            DrawImage(image, x, y, width, height, PictureAlignment.TopLeft, sizeMode);
        }

        public void DrawImage(Uri image, float x, float y, float width, float height, PictureAlignment pictureAlignment, SizeMode sizeMode)
        {
            using (var client = new WebClient())
            {
                DrawImage(client.DownloadData(image), x, y, width, height, pictureAlignment, sizeMode);
            }
        }

        public void DrawImage(Image image, float x, float y, float width, float height, PictureAlignment pictureAlignment, SizeMode sizeMode)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                DrawImage(ms.ToArray(), x, y, width, height, pictureAlignment, sizeMode);
            }
        }

        private void DrawImage(byte[] data, float x, float y, float width, float height, PictureAlignment alignment, SizeMode sizeMode)
        {
            var image = XImage.FromStream(new MemoryStream(data));
            _page.Commands.Add((g, p) =>
            {
                double w = image.PointWidth, h = image.PointHeight;
                double sx = w > 0 ? width / w : 1, sy = h > 0 ? height / h : 1;
                switch (sizeMode)
                {
                    case SizeMode.Stretch: w = width; h = height; break;
                    case SizeMode.Fit: w *= Math.Min(sx, sy); h *= Math.Min(sx, sy); break;
                    case SizeMode.AspectFill: w *= Math.Max(sx, sy); h *= Math.Max(sx, sy); break;
                }
                double px = alignment == PictureAlignment.Center ? x + (width - w) / 2 : x;
                double py = alignment == PictureAlignment.Center ? y + (height - h) / 2 : alignment == PictureAlignment.BottomLeft ? y + height - h : y;
                var state = g.Save();
                g.IntersectClip(new XRect(x, y, width, height));
                g.DrawImage(image, px, py, w, h);
                g.Restore(state);
            });
        }

        /// <summary>
        /// Text in a box: background of the style, margin inside, centred vertically.
        /// </summary>
        public void DrawTextBox(float x, float y, float width, float height, string text, TextStyle style, TextAlignment alignment, bool rightToLeft, float margin)
        {
            var paragraph = new TextLayout.Paragraph { Alignment = alignment };
            paragraph.Runs.Add(new TextLayout.Run { Text = text, Style = style });
            var layout = new TextLayout(new[] { paragraph }, Math.Max(0, width - 2 * margin), style?.WordWrap ?? true);
            _page.Commands.Add((g, p) =>
            {
                if (style?.BackColor != null)
                    g.DrawRectangle(new XSolidBrush(style.BackColor.ToXColor()), x, y, width, height);
                layout.Draw(g, p, x + margin, y + (height - layout.Height) / 2, Math.Max(0, width - 2 * margin));
            });
        }

        public void DrawTextArea(float x, float y, TextArea textArea)
        {
            var layout = textArea.Layout();
            _page.Commands.Add((g, p) => layout.Draw(g, p, x + textArea.LeftPad, y + textArea.TopPad, Math.Max(0, textArea.Width - textArea.LeftPad - textArea.RightPad)));
        }

        public void DrawTable(float x, float y, Table table)
        {
            _page.Commands.Add((g, p) => table.Draw(g, p, x, y, null));
        }

        public void DrawTable(float x, float y, float height, Table table)
        {
            _page.Commands.Add((g, p) => table.Draw(g, p, x, y, height));
        }
    }
}
