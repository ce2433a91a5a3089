// Stand-in for dbAutoTrack.PDFWriter.Graphics.TextStyle (dbAutoTrack PDFWriter text run style).
namespace dbAutoTrack.PDFWriter.Graphics
{
    public class TextStyle
    {
        public TextStyle(PDFFont font, float fontSize, PDFColor textColor, PDFColor backColor = null, bool underline = false, bool wordWrap = true)
        {
            Font = font;
            FontSize = fontSize;
            TextColor = textColor;
            BackColor = backColor;
            Underline = underline;
            WordWrap = wordWrap;
        }

        public PDFFont Font { get; set; }
        public float FontSize { get; set; }
        public PDFColor TextColor { get; set; }
        public PDFColor BackColor { get; set; }
        public bool Underline { get; set; }
        public bool WordWrap { get; set; }
    }
}
