// Stand-in for dbAutoTrack.PDFWriter.Border (dbAutoTrack PDFWriter border: width, colour, style).
using dbAutoTrack.PDFWriter.Graphics;

namespace dbAutoTrack.PDFWriter
{
    public class Border
    {
        public Border(float width, PDFColor color, LineStyle style)
        {
            Width = width;
            Color = color;
            Style = style;
        }

        public float Width { get; set; }
        public PDFColor Color { get; set; }
        public LineStyle Style { get; set; }
    }
}
