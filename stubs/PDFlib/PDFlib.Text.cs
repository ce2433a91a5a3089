// Stand-in for PDFlib_dotnet.PDFlib (see PDFlib.cs): fonts, single text lines and textflows.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;

namespace PDFlib_dotnet
{
    public partial class PDFlib
    {
        private readonly Dictionary<int, (string Face, FontFile File)> _fonts = new Dictionary<int, (string, FontFile)>();
        private readonly Dictionary<int, TextFlow> _textFlows = new Dictionary<int, TextFlow>();
        private int _nextFont;
        private int _nextTextFlow;
        private static readonly object MeasureLock = new object();
        private static XGraphics _measure;

        /// <summary>
        /// Loads a font by name: a FontOutline mapping (often to a virtual file), a file of that
        /// name in the search path, or an installed font family. A family that is not installed is
        /// substituted by an installed sans-serif face, as Linux font configuration does.
        /// </summary>
        public int load_font(string fontname, string encoding, string optlist)
        {
            var opts = new OptList(optlist);
            string key = null;
            FontFile font = null;
            if (_fontOutlines.TryGetValue(fontname, out var outline))
            {
                var data = ReadFile(outline);
                if (data == null) return Fail("load_font", $"Font file '{outline}' for font '{fontname}' not found", opts);
                font = FontFile.Read(data);
                key = "outline:" + outline + ":" + data.Length;
            }
            else
            {
                foreach (var name in new[] { fontname, fontname + ".ttf", fontname + ".otf", fontname + ".woff" })
                {
                    var data = ReadFile(name);
                    if (data == null || (font = FontFile.Read(data)) == null) continue;
                    key = "file:" + name + ":" + data.Length;
                    break;
                }
                if (font == null)
                {
                    var system = FontStore.Instance.FindSystemFont(fontname, true);
                    font = system.Font;
                    key = "system:" + system.Path;
                }
            }

            if (font == null) return Fail("load_font", $"Font '{fontname}' not found or not readable", opts);
            var face = FontStore.Instance.Register(key, font);
            int handle = _nextFont++;
            _fonts[handle] = (face, font);
            return handle;
        }

        public void close_font(int font)
        {
            _fonts.Remove(font);
        }

        /// <summary>
        /// familyname (a string index for get_string), weight, italicangle.
        /// </summary>
        public double info_font(int font, string keyword, string optlist)
        {
            if (!_fonts.TryGetValue(font, out var f)) throw Error("info_font", $"Invalid font handle {font}");
            switch (keyword.ToLowerInvariant())
            {
                case "familyname":
                case "fontname": return AddString(f.File.FamilyName);
                case "weight": return f.File.Weight;
                case "italicangle": return f.File.ItalicAngle;
                default: return -1;
            }
        }

        /// <summary>
        /// textwidth (and height, ascender, descender, capheight) of a single line of text.
        /// </summary>
        public double info_textline(string text, string keyword, string optlist)
        {
            var style = new TextStyle();
            style.Apply(new OptList(optlist));
            var m = Metrics(style);
            switch (keyword.ToLowerInvariant())
            {
                case "width":
                case "textwidth": return MeasureWidth(text ?? "", style);
                case "height": return m.Ascent + m.Descent;
                case "ascender": return m.Ascent;
                case "descender": return m.Descent;
                case "capheight": return m.CapHeight;
                default: return 0;
            }
        }

        public int add_textflow(int textflow, string text, string optlist)
        {
            TextFlow flow;
            if (textflow == -1)
            {
                flow = new TextFlow(this);
                textflow = _nextTextFlow++;
                _textFlows[textflow] = flow;
            }
            else
            {
                flow = GetTextFlow(textflow);
            }
            flow.Add(text, new OptList(optlist));
            return textflow;
        }

        public string fit_textflow(int textflow, double llx, double lly, double urx, double ury, string optlist)
        {
            var opts = new OptList(optlist);
            var flow = GetTextFlow(textflow);
            bool blind = opts.GetBool("blind", false);
            var canvas = blind ? _canvas : Current("fit_textflow");
            var box = canvas == null ? new XRect(new XPoint(Math.Min(llx, urx), Math.Min(lly, ury)), new XPoint(Math.Max(llx, urx), Math.Max(lly, ury)))
                                     : Corners(canvas, llx, lly, urx, ury);
            return flow.Fit(blind ? null : canvas, box, opts);
        }

        /// <summary>
        /// textheight and textendy of the last fit.
        /// </summary>
        public double info_textflow(int textflow, string keyword)
        {
            var flow = GetTextFlow(textflow);
            switch (keyword.ToLowerInvariant())
            {
                case "textheight": return flow.TextHeight;
                case "textendy": return flow.TextEndY;
                default: return 0;
            }
        }

        public void delete_textflow(int textflow)
        {
            _textFlows.Remove(textflow);
        }

        internal TextFlow GetTextFlow(int textflow)
        {
            if (!_textFlows.TryGetValue(textflow, out var flow)) throw Error("textflow", $"Invalid textflow handle {textflow}");
            return flow;
        }

        internal XFont GetXFont(TextStyle style)
        {
            if (!_fonts.TryGetValue(style.Font, out var f))
                throw Error("textflow", style.Font < 0 ? "No font given (option 'font' missing)" : $"Invalid font handle {style.Font}");
            return new XFont(f.Face, Math.Max(style.FontSize, 0.001), style.XStyle);
        }

        internal double MeasureWidth(string text, TextStyle style)
        {
            if (string.IsNullOrEmpty(text) || style.FontSize <= 0) return 0;
            var font = GetXFont(style);
            lock (MeasureLock)
            {
                if (_measure == null)
                    _measure = XGraphics.CreateMeasureContext(new XSize(100000, 100000), XGraphicsUnit.Point, XPageDirection.Downwards);
                return _measure.MeasureString(text, font).Width;
            }
        }

        internal (double Ascent, double Descent, double CapHeight) Metrics(TextStyle style)
        {
            if (style.FontSize <= 0 || !_fonts.ContainsKey(style.Font))
                return (style.FontSize * 0.8, style.FontSize * 0.2, style.FontSize * 0.7);
            var m = GetXFont(style).Metrics;
            double scale = style.FontSize / m.UnitsPerEm;
            double cap = m.CapHeight > 0 ? m.CapHeight * scale : m.Ascent * scale * 0.7;
            return (m.Ascent * scale, Math.Abs(m.Descent) * scale, cap);
        }

        internal double TextLineHeight(OptList opts)
        {
            var style = new TextStyle();
            style.Apply(opts);
            var m = Metrics(style);
            return m.Ascent + m.Descent;
        }

        /// <summary>
        /// One line of text in a box (a table cell's text), aligned as "position" asks.
        /// </summary>
        internal void DrawTextLine(Canvas canvas, string text, XRect box, OptList opts)
        {
            var style = new TextStyle();
            style.Apply(opts);
            if (!style.FillColor.HasValue || style.FontSize <= 0) return;
            var m = Metrics(style);
            double width = MeasureWidth(text, style);
            var position = OptList.Unbrace(opts.Get("position", "left bottom")).ToLowerInvariant();
            double x = position.Contains("right") ? box.Right - width : position.Contains("center") ? box.Left + (box.Width - width) / 2 : box.Left;
            double baseline = position.Contains("top") ? box.Top + m.Ascent : position.Contains("center") ? box.Top + (box.Height + m.Ascent - m.Descent) / 2 : box.Bottom - m.Descent;
            var font = GetXFont(style);
            var brush = new XSolidBrush(style.FillColor.Value);
            canvas.Draw(g => g.DrawString(text, font, brush, x, baseline, XStringFormats.BaseLineLeft));
        }
    }
}
