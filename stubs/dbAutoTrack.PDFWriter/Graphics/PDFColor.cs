// Stand-in for dbAutoTrack.PDFWriter.Graphics.PDFColor (a colour of the paid dbAutoTrack PDFWriter
// library), with the named colours the code uses.
namespace dbAutoTrack.PDFWriter.Graphics
{
    public class PDFColor
    {
        public PDFColor(int r, int g, int b)
        {
            R = r;
            G = g;
            B = b;
        }

        public int R { get; }
        public int G { get; }
        public int B { get; }

        public static PDFColor Black => new PDFColor(0, 0, 0);
        public static PDFColor White => new PDFColor(255, 255, 255);
        public static PDFColor Blue => new PDFColor(0, 0, 255);
        public static PDFColor Gray => new PDFColor(128, 128, 128);
        public static PDFColor DarkGray => new PDFColor(169, 169, 169);
        public static PDFColor LightGray => new PDFColor(211, 211, 211);
        public static PDFColor PaleGreen => new PDFColor(152, 251, 152);
        public static PDFColor PaleVioletRed => new PDFColor(219, 112, 147);

        internal PdfSharp.Drawing.XColor ToXColor()
        {
            return PdfSharp.Drawing.XColor.FromArgb(R, G, B);
        }
    }
}
