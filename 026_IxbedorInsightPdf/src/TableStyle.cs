/*
 * Carries the formatting defaults for table cells; a new style has no background (PdfColor.Empty)
 * and centres text both horizontally and vertically.
 */
using System.Windows;

namespace Ixbedor.Insight.Pdf
{
    public class TableStyle : ICloneable<TableStyle>
    {
        public TableStyle(PdfFont pdfFont, int fontSize, PdfColor color)
        {
            Font = pdfFont;
            FontSize = fontSize;
            TextColor = color;
        }

        public PdfColor BackColor { get; set; } = PdfColor.Empty;

        public TextAlignment TextAlign { get; set; } = TextAlignment.Center;

        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Center;

        public PdfFont Font { get; set; }

        public float FontSize { get; set; }

        public PdfColor TextColor { get; set; }

        public Border Border { get; set; }

        public bool Underline { get; set; }

        /// <summary>
        /// MemberwiseClone copies every property, so a shallow clone shares the Border object. With
        /// deep set, the border is cloned too, so later edits to one border do not affect the
        /// other.
        /// </summary>
        public TableStyle Clone(bool deep = false)
        {
            var result = (TableStyle) MemberwiseClone();
            if (deep && result.Border != null)
                result.Border = result.Border.Clone(true);
            return result;
        }
    }
}
