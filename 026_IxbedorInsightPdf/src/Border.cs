/*
 * Holds line width, radius, colour and style for cell and table borders, with zero width, empty
 * colour and solid lines by default; Clone ignores deep and copies the members shallowly.
 */
namespace Ixbedor.Insight.Pdf
{
    public class Border : ICloneable<Border>
    {
        public Border() : this(0.0, PdfColor.Empty, LineStyle.Solid)
        {
        }

        public Border(double lineWidth, PdfColor color, LineStyle style)
        {
            LineWidth = lineWidth;
            Color = color;
            Style = style;
        }

        public double LineWidth { get; set; }

        public double Radius { get; set; }

        public PdfColor Color { get; set; }

        public LineStyle Style { get; set; }

        public Border Clone(bool deep = false)
        {
            return (Border) MemberwiseClone();
        }
    }
}
