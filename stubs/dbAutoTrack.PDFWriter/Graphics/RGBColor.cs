// Stand-in for dbAutoTrack.PDFWriter.Graphics.RGBColor (dbAutoTrack PDFWriter colour from red,
// green and blue, 0-255).
namespace dbAutoTrack.PDFWriter.Graphics
{
    public class RGBColor : PDFColor
    {
        public RGBColor(int r, int g, int b) : base(r, g, b)
        {
        }
    }
}
