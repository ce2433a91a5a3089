// Part of the dbAutoTrack PDFWriter stand-in: breaks styled text into lines of a given width and
// draws them (PDFsharp fonts and measuring).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using dbAutoTrack.PDFWriter.Graphics;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace dbAutoTrack.PDFWriter
{
    internal class TextLayout
    {
        private static readonly object MeasureLock = new object();
        private static XGraphics _measure;

        internal class Run
        {
            public string Text;
            public TextStyle Style;
            public string Link;
        }

        internal class Paragraph
        {
            public TextAlignment Alignment;
            public readonly List<Run> Runs = new List<Run>();
        }

        private class Piece
        {
            public string Text;
            public XFont Font;
            public TextStyle Style;
            public string Link;
            public double Width;
            public bool Space;
        }

        private class Line
        {
            public readonly List<Piece> Pieces = new List<Piece>();
            public double Width, Ascent, Height;
            public TextAlignment Alignment;
        }

        private readonly List<Line> _lines = new List<Line>();

        public TextLayout(IEnumerable<Paragraph> paragraphs, double width, bool wrap)
        {
            foreach (var paragraph in paragraphs)
            {
                var line = NewLine(paragraph.Alignment);
                foreach (var run in paragraph.Runs)
                {
                    var font = Font(run.Style);
                    foreach (var token in Tokens(run.Text ?? ""))
                    {
                        if (token == "\n")
                        {
                            Finish(line, font);
                            line = NewLine(paragraph.Alignment);
                            continue;
                        }
                        var piece = new Piece { Text = token, Font = font, Style = run.Style, Link = run.Link, Width = Measure(token, font), Space = token == " " };
                        if (!piece.Space && wrap && line.Pieces.Any(p => !p.Space) && line.Width + piece.Width > width + 0.001)
                        {
                            while (line.Pieces.Count > 0 && line.Pieces.Last().Space)
                            {
                                line.Width -= line.Pieces.Last().Width;
                                line.Pieces.RemoveAt(line.Pieces.Count - 1);
                            }
                            Finish(line, font);
                            line = NewLine(paragraph.Alignment);
                        }
                        if (piece.Space && line.Pieces.Count == 0 && _lines.Count > 0 && wrap) continue;
                        line.Pieces.Add(piece);
                        line.Width += piece.Width;
                    }
                }
                Finish(line, paragraph.Runs.Count > 0 ? Font(paragraph.Runs.Last().Style) : null);
            }
        }

        public double Height => _lines.Sum(l => l.Height);

        private Line NewLine(TextAlignment alignment)
        {
            var line = new Line { Alignment = alignment };
            _lines.Add(line);
            return line;
        }

        private static void Finish(Line line, XFont fallback)
        {
            foreach (var font in line.Pieces.Select(p => p.Font).DefaultIfEmpty(fallback).Where(f => f != null))
            {
                line.Ascent = Math.Max(line.Ascent, font.Metrics.Ascent * font.Size / font.Metrics.UnitsPerEm);
                line.Height = Math.Max(line.Height, font.GetHeight());
            }
        }

        private static IEnumerable<string> Tokens(string text)
        {
            int i = 0;
            while (i < text.Length)
            {
                if (text[i] == '\r' || text[i] == '\n')
                {
                    i += text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n' ? 2 : 1;
                    yield return "\n";
                }
                else if (text[i] == ' ' || text[i] == '\t')
                {
                    i++;
                    yield return " ";
                }
                else
                {
                    int start = i;
                    while (i < text.Length && " \t\r\n".IndexOf(text[i]) < 0) i++;
                    yield return text.Substring(start, i - start);
                }
            }
        }

        public static XFont Font(TextStyle style)
        {
            var flags = XFontStyleEx.Regular;
            var fs = style?.Font?.Style ?? FontStyle.Regular;
            if (fs.HasFlag(FontStyle.Bold)) flags |= XFontStyleEx.Bold;
            if (fs.HasFlag(FontStyle.Italic)) flags |= XFontStyleEx.Italic;
            if (fs.HasFlag(FontStyle.Strikeout)) flags |= XFontStyleEx.Strikeout;
            if (fs.HasFlag(FontStyle.Underline) || (style?.Underline ?? false)) flags |= XFontStyleEx.Underline;
            double size = style == null || style.FontSize <= 0 ? 10 : style.FontSize;
            return new XFont(FontResolver.Family(style?.Font?.FamilyName ?? "Helvetica"), size, flags);
        }

        public static double Measure(string text, XFont font)
        {
            lock (MeasureLock)
            {
                if (_measure == null)
                    _measure = XGraphics.CreateMeasureContext(new XSize(100000, 100000), XGraphicsUnit.Point, XPageDirection.Downwards);
                return _measure.MeasureString(text, font).Width;
            }
        }

        /// <summary>
        /// Draws the lines from (x, y) downward inside the width; backgrounds of styled runs first.
        /// </summary>
        public void Draw(XGraphics g, PdfPage page, double x, double y, double width)
        {
            double top = y;
            foreach (var line in _lines)
            {
                double lx = line.Alignment == TextAlignment.Right ? x + width - line.Width
                          : line.Alignment == TextAlignment.Center ? x + (width - line.Width) / 2 : x;
                double baseline = top + line.Ascent;
                foreach (var piece in line.Pieces)
                {
                    if (piece.Style?.BackColor != null)
                        g.DrawRectangle(new XSolidBrush(piece.Style.BackColor.ToXColor()), lx, top, piece.Width, line.Height);
                    if (!piece.Space)
                        g.DrawString(piece.Text, piece.Font, new XSolidBrush((piece.Style?.TextColor ?? PDFColor.Black).ToXColor()), lx, baseline, XStringFormats.BaseLineLeft);
                    if (piece.Link != null && page != null && Uri.TryCreate(piece.Link, UriKind.Absolute, out _))
                    {
                        // Link rectangles are given in PDF's bottom-up page coordinates.
                        double h = page.Height.Point;
                        page.AddWebLink(new PdfRectangle(new XPoint(lx, h - top - line.Height), new XPoint(lx + piece.Width, h - top)), piece.Link);
                    }
                    lx += piece.Width;
                }
                top += line.Height;
            }
        }
    }
}
