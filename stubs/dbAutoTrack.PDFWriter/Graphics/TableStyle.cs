// Stand-in for dbAutoTrack.PDFWriter.Graphics.TableStyle (dbAutoTrack PDFWriter style of a table
// row or cell: font, colours, alignment, borders).
using System.Drawing;

namespace dbAutoTrack.PDFWriter.Graphics
{
    public class TableStyle
    {
        public TableStyle(PDFFont font, float fontSize, PDFColor textColor,
            TextAlignment alignment = TextAlignment.Left, ContentAlignment vAlignment = ContentAlignment.MiddleLeft,
            bool wordWrap = true, PDFColor backColor = null, Border cellBorder = null, bool underlined = false,
            PDFColor border = null, bool fillBackground = true, bool clipping = false)
        {
            Font = font;
            FontSize = fontSize;
            TextColor = textColor;
            Alignment = alignment;
            VAlignment = vAlignment;
            WordWrap = wordWrap;
            BackColor = backColor;
            CellBorder = cellBorder;
            Underlined = underlined;
            BorderColor = border;
            FillBackground = fillBackground;
            Clipping = clipping;
        }

        public PDFFont Font { get; set; }
        public float FontSize { get; set; }
        public PDFColor TextColor { get; set; }
        public TextAlignment Alignment { get; set; }
        public ContentAlignment VAlignment { get; set; }
        public bool WordWrap { get; set; }
        public PDFColor BackColor { get; set; }
        public Border CellBorder { get; set; }
        public bool Underlined { get; set; }
        public PDFColor BorderColor { get; set; }
        public bool FillBackground { get; set; }
        public bool Clipping { get; set; }

        internal TextStyle AsTextStyle()
        {
            return new TextStyle(Font, FontSize, TextColor, null, Underlined, WordWrap);
        }
    }
}
