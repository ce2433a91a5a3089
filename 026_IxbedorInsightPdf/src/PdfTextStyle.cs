/*
 * Bundles the font, size, text and background colours, border and alignment that TextArea reads
 * when it builds a textflow run.
 */
using System.Windows;

namespace Ixbedor.Insight.Pdf
{
    public class PdfTextStyle
    {
       
        public PdfTextStyle(PdfFont pdfFont, float fontSize, PdfColor color, PdfColor backColor)
        {
            Font = pdfFont;
            Fontsize = fontSize;
            TextColor = color;
            BackColor = backColor;
        }

        public PdfTextStyle(PdfFont font, float fontsize, PdfColor textColor) : this(font, fontsize, textColor, PdfColor.Empty)
        {
        }

        public PdfColor BackColor { get; set; }

        public PdfFont Font { get; set; }

        public float Fontsize { get; set; }

        public PdfColor TextColor { get; set; }
        /// <summary>
        /// A null border makes TextArea fall back to a default Border for the run's matchbox.
        /// </summary>
        public Border Border { get; set; }
        public TextAlignment Alignment { get; set; }
    }
}
