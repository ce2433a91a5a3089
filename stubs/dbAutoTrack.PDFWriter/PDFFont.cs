// Stand-in for dbAutoTrack.PDFWriter.PDFFont (dbAutoTrack PDFWriter font: a family and style, from
// a System.Drawing font or a standard font).
using System.Drawing;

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
    }
}
