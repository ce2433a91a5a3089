// Stand-in for dbAutoTrack.PDFWriter.Graphics.LineStyle (dbAutoTrack PDFWriter line dash style).
namespace dbAutoTrack.PDFWriter.Graphics
{
    public enum LineStyle
    {
        Solid
    }
}
