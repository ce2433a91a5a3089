// Part of the PDFlib stand-in: a textflow (text with inline options that is broken into lines and
// fitted into boxes, continuing where the previous fit stopped).
using System;
using System.Collections.Generic;
using System.Linq;
using PdfSharp.Drawing;

namespace PDFlib_dotnet
{
    internal class TextFlow
    {
        private readonly PDFlib _lib;
        private TextStyle _style = new TextStyle();
        private MatchBoxSpec _matchBox;

        public TextFlow(PDFlib lib)
        {
            _lib = lib;
        }

        public List<TextAtom> Atoms { get; } = new List<TextAtom>();

        public int Position { get; private set; }

        public double TextHeight { get; private set; }

        public double TextEndY { get; private set; }

        // Where the previous fit stopped at a "return" option: the next fit without rewind goes on
        // below the text placed so far, moved as far as the caller moved the box.
        private bool _stoppedAtReturn;
        private XRect _lastBox;

        public void Add(string text, OptList opts)
        {
            _style = _style.Clone();
            _style.Apply(opts);
            if (opts.Has("matchbox"))
            {
                var mb = OptList.Unbrace(opts.Get("matchbox"));
                _matchBox = mb.Equals("end", StringComparison.OrdinalIgnoreCase) ? null : new MatchBoxSpec(new OptList(mb));
            }

            if ((opts.GetBool("nextparagraph", false) || opts.GetBool("nextline", false)) && Atoms.Count > 0)
                Atoms.Add(new TextAtom { Kind = AtomKind.Break, Style = _style });

            if (opts.Has("return"))
                Atoms.Add(new TextAtom { Kind = AtomKind.Return, Text = OptList.Unbrace(opts.Get("return")), Style = _style });

            text = text ?? "";
            if (text.Length == 0 && _matchBox?.BoxWidth != null)
            {
                double width = OptList.ParseLength(_matchBox.BoxWidth, 0, 0);
                Atoms.Add(new TextAtom { Kind = AtomKind.Box, Style = _style, MatchBox = _matchBox, Width = width });
            }

            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '\r' || c == '\n')
                {
                    Atoms.Add(new TextAtom { Kind = AtomKind.Break, Style = _style, MatchBox = _matchBox });
                    i += c == '\r' && i + 1 < text.Length && text[i + 1] == '\n' ? 2 : 1;
                }
                else if (c == ' ' || c == '\t')
                {
                    // Tabs become plain spaces here, where PDFlib moves the text to tab positions.
                    Atoms.Add(new TextAtom { Kind = AtomKind.Space, Text = " ", Style = _style, MatchBox = _matchBox, Width = _lib.MeasureWidth(" ", _style) });
                    i++;
                }
                else
                {
                    int start = i;
                    while (i < text.Length && text[i] != ' ' && text[i] != '\t' && text[i] != '\r' && text[i] != '\n') i++;
                    var word = text.Substring(start, i - start);
                    Atoms.Add(new TextAtom { Kind = AtomKind.Word, Text = word, Style = _style, MatchBox = _matchBox, Width = _lib.MeasureWidth(word, _style) });
                }
            }
        }

        private class Line
        {
            public readonly List<TextAtom> Atoms = new List<TextAtom>();
            public double Width;
            public double Leading, Ascent, Descent, CapHeight, FontSize;
            public string ReturnName;
            public string Alignment = "left";

            public void Measure(PDFlib lib, TextStyle style)
            {
                var m = lib.Metrics(style);
                Leading = Math.Max(Leading, style.LeadingValue);
                Ascent = Math.Max(Ascent, m.Ascent);
                Descent = Math.Max(Descent, m.Descent);
                CapHeight = Math.Max(CapHeight, m.CapHeight);
                FontSize = Math.Max(FontSize, style.FontSize);
            }
        }

        private Line NextLine(ref int pos, double width)
        {
            var line = new Line();
            var pending = new List<TextAtom>();
            TextStyle last = pos < Atoms.Count ? Atoms[pos].Style : _style;
            while (pos < Atoms.Count && Atoms[pos].Kind == AtomKind.Space) pos++;
            while (pos < Atoms.Count)
            {
                var atom = Atoms[pos];
                last = atom.Style;
                if (atom.Kind == AtomKind.Break)
                {
                    pos++;
                    break;
                }
                if (atom.Kind == AtomKind.Return)
                {
                    if (line.Atoms.Count == 0)
                    {
                        line.ReturnName = atom.Text;
                        pos++;
                    }
                    break;
                }
                if (atom.Kind == AtomKind.Space)
                {
                    pending.Add(atom);
                    pos++;
                    continue;
                }

                double pendingWidth = pending.Sum(a => a.Width);
                if (line.Atoms.Count > 0 && line.Width + pendingWidth + atom.Width > width + 0.001)
                    break;

                line.Atoms.AddRange(pending);
                line.Width += pendingWidth;
                pending.Clear();
                line.Atoms.Add(atom);
                line.Width += atom.Width;
                pos++;
            }

            foreach (var atom in line.Atoms) line.Measure(_lib, atom.Style);
            if (line.Atoms.Count == 0) line.Measure(_lib, last);
            line.Alignment = (line.Atoms.FirstOrDefault()?.Style ?? last).Alignment;
            return line;
        }

        private static double Distance(Line line, string keyword, double @default)
        {
            switch ((keyword ?? "").ToLowerInvariant())
            {
                case "leading": return line.Leading;
                case "ascender": return line.Ascent;
                case "capheight": return line.CapHeight;
                // The x-height is taken as 70% of the cap height here, while PDFlib uses the
                // font's own x-height.
                case "xheight": return line.CapHeight * 0.7;
                case "fontsize": return line.FontSize;
                case "descender": return line.Descent;
                case "none": return 0;
                default: return OptList.ParseLength(keyword, line.FontSize, @default);
            }
        }

        /// <summary>
        /// Height the whole flow takes at this width, without drawing and without moving on.
        /// </summary>
        public double Measure(double width, OptList opts)
        {
            int saved = Position;
            Fit(null, new XRect(0, 0, width, 1e7), opts, true);
            Position = saved;
            return TextHeight;
        }

        /// <summary>
        /// Fits lines from the current position into the box. Returns "_stop" when all text is
        /// placed, "_boxfull" when the box is full, or the name of a "return" option reached.
        /// </summary>
        public string Fit(Canvas canvas, XRect box, OptList opts, bool restart = false)
        {
            // Only rewind=1 is honoured. PDFlib also accepts rewind=-1 to go back to where the
            // previous fit started.
            if (restart || opts.GetDouble("rewind", 0) == 1) Position = 0;
            bool blind = canvas == null || opts.GetBool("blind", false);
            string firstLineDist = OptList.Unbrace(opts.Get("firstlinedist", "leading"));
            string lastLineDist = OptList.Unbrace(opts.Get("lastlinedist", "none"));
            // Values other than center and bottom, justify among them, leave the text at the top.
            // PDFlib spreads the lines over the box for justify.
            string verticalAlign = OptList.Unbrace(opts.Get("verticalalign", "top")).ToLowerInvariant();

            var placed = new List<(Line Line, double Baseline)>();
            int pos = Position;
            string result;
            double start = box.Top;
            if (_stoppedAtReturn && Position > 0)
                start = Math.Max(box.Top, TextEndY + (box.Top - _lastBox.Top));
            double baseline = start, lastBottom = start;
            while (true)
            {
                if (pos >= Atoms.Count)
                {
                    result = "_stop";
                    break;
                }
                int save = pos;
                var line = NextLine(ref pos, box.Width);
                if (line.ReturnName != null)
                {
                    result = line.ReturnName;
                    break;
                }
                double lineBaseline = placed.Count == 0 ? start + Distance(line, firstLineDist, line.Leading) : baseline + line.Leading;
                double bottom = lineBaseline + Distance(line, lastLineDist, 0);
                if (bottom > box.Bottom + 0.01)
                {
                    pos = save;
                    // A box too small for even the first line also gives _boxfull here, with
                    // nothing placed. PDFlib reports _boxempty in that case.
                    result = "_boxfull";
                    break;
                }
                placed.Add((line, lineBaseline));
                baseline = lineBaseline;
                lastBottom = bottom;
            }

            Position = pos;
            _stoppedAtReturn = result != "_stop" && result != "_boxfull";
            _lastBox = box;
            double height = lastBottom - box.Top;
            double dy = 0;
            if (verticalAlign == "center") dy = Math.Max(0, (box.Height - height) / 2);
            else if (verticalAlign == "bottom") dy = Math.Max(0, box.Height - height);
            TextHeight = height;
            TextEndY = lastBottom + dy;

            if (!blind)
            {
                foreach (var (line, lineBaseline) in placed)
                    DrawLine(canvas, box, line, lineBaseline + dy);
            }
            return result;
        }

        private void DrawLine(Canvas canvas, XRect box, Line line, double baseline)
        {
            double x;
            switch (line.Alignment)
            {
                // Justify and any other alignment are drawn as left here, while PDFlib stretches
                // justified lines to the box width.
                case "right": x = box.Right - line.Width; break;
                case "center": x = box.Left + (box.Width - line.Width) / 2; break;
                default: x = box.Left; break;
            }

            // Matchboxes first, so that their fill lies under the text.
            MatchBoxSpec current = null;
            double segStart = 0, segEnd = 0, cx = x;
            foreach (var atom in line.Atoms)
            {
                if (atom.MatchBox != current)
                {
                    if (current != null) PlaceMatchBox(canvas, current, line, baseline, segStart, segEnd);
                    current = atom.MatchBox;
                    segStart = cx;
                }
                cx += atom.Width;
                segEnd = cx;
            }
            if (current != null) PlaceMatchBox(canvas, current, line, baseline, segStart, segEnd);

            cx = x;
            foreach (var atom in line.Atoms)
            {
                if (atom.Kind == AtomKind.Word && atom.Style.FillColor.HasValue && atom.Style.FontSize > 0)
                {
                    var font = _lib.GetXFont(atom.Style);
                    var brush = new XSolidBrush(atom.Style.FillColor.Value);
                    string text = atom.Text;
                    double px = cx;
                    canvas.Draw(g => g.DrawString(text, font, brush, px, baseline, XStringFormats.BaseLineLeft));
                }
                cx += atom.Width;
            }
        }

        private void PlaceMatchBox(Canvas canvas, MatchBoxSpec spec, Line line, double baseline, double left, double right)
        {
            var parts = (spec.BoxHeight ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            double up = parts.Length > 0 ? Distance(line, parts[0], line.CapHeight) : line.CapHeight;
            double down = parts.Length > 1 ? Distance(line, parts[1], 0) : 0;
            spec.Place(canvas, new XRect(new XPoint(left, baseline - up), new XPoint(right, baseline + down)));
        }
    }
}
