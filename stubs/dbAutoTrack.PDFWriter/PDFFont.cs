// Stand-in for dbAutoTrack.PDFWriter.PDFFont (dbAutoTrack PDFWriter font: a family and style, from
// a System.Drawing font or a standard font).
using System.Drawing;
using PdfSharp.Drawing;

namespace dbAutoTrack.PDFWriter
{
    public class PDFFont
    {
        public PDFFont(Font font, bool embed)
        {
            FamilyName = font.Name;
            Style = font.Style;
            Embed = embed;
        }

        public PDFFont(StandardFonts font, FontStyle style)
        {
            switch (font)
            {
                case StandardFonts.Times: FamilyName = "Times New Roman"; break;
                case StandardFonts.Courier: FamilyName = "Courier New"; break;
                default: FamilyName = "Helvetica"; break;
            }
            Style = style;
            Embed = true;
        }

        public string FamilyName { get; }
        public FontStyle Style { get; }
        public bool Embed { get; }

        /// <summary>
        /// Width in points of the text in this font at the size (measured by PDFsharp).
        /// </summary>
        public float GetTextWidth(string text, float fontSize)
        {
            return (float)TextLayout.Measure(text ?? string.Empty, ToXFont(fontSize));
        }

        /// <summary>
        /// Line height in points of this font at the size.
        /// </summary>
        public float Height(float fontSize)
        {
            return (float)ToXFont(fontSize).GetHeight();
        }

        private XFont ToXFont(float fontSize)
        {
            var flags = XFontStyleEx.Regular;
            if (Style.HasFlag(FontStyle.Bold)) flags |= XFontStyleEx.Bold;
            if (Style.HasFlag(FontStyle.Italic)) flags |= XFontStyleEx.Italic;
            return new XFont(FontResolver.Family(FamilyName), fontSize <= 0 ? 10 : fontSize, flags);
        }
    }
}
