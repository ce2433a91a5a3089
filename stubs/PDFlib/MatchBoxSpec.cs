// Part of the PDFlib stand-in: a matchbox option list (named rectangle around placed content,
// with optional fill and border).
using PdfSharp.Drawing;

namespace PDFlib_dotnet
{
    internal class MatchBoxSpec
    {
        public MatchBoxSpec(OptList opts)
        {
            Name = OptList.Unbrace(opts.Get("name", ""));
            FillColor = OptList.ParseColor(opts.Get("fillcolor", "none"));
            StrokeColor = OptList.ParseColor(opts.Get("strokecolor", "none"));
            BorderWidth = opts.GetDouble("borderwidth", 0);
            BoxWidth = opts.Get("boxwidth");
            BoxHeight = opts.Has("boxheight") ? OptList.Unbrace(opts.Get("boxheight")) : "capheight none";
            OffsetLeft = opts.GetDouble("offsetleft", 0);
            OffsetRight = opts.GetDouble("offsetright", 0);
            OffsetTop = opts.GetDouble("offsettop", 0);
            OffsetBottom = opts.GetDouble("offsetbottom", 0);
        }

        public string Name { get; }
        public XColor? FillColor { get; }
        public XColor? StrokeColor { get; }
        public double BorderWidth { get; }
        public string BoxWidth { get; }
        public string BoxHeight { get; }
        public double OffsetLeft { get; }
        public double OffsetRight { get; }
        public double OffsetTop { get; }
        public double OffsetBottom { get; }

        /// <summary>
        /// The box with its offsets applied (offsets follow the top-down coordinates).
        /// </summary>
        public XRect Apply(XRect rect)
        {
            double left = rect.Left + OffsetLeft, right = rect.Right + OffsetRight;
            double top = rect.Top + OffsetTop, bottom = rect.Bottom + OffsetBottom;
            return new XRect(new XPoint(left, top), new XPoint(right, bottom));
        }

        /// <summary>
        /// Fills and strokes the box as its options ask, and records it on the canvas by name.
        /// </summary>
        public void Place(Canvas canvas, XRect rect)
        {
            rect = Apply(rect);
            if (FillColor.HasValue)
            {
                var brush = new XSolidBrush(FillColor.Value);
                canvas.Draw(g => g.DrawRectangle(brush, rect));
            }
            if (StrokeColor.HasValue && BorderWidth > 0)
            {
                var pen = new XPen(StrokeColor.Value, BorderWidth);
                canvas.Draw(g => g.DrawRectangle(pen, rect));
            }
            canvas.AddMatchBox(Name, rect);
        }
    }
}
