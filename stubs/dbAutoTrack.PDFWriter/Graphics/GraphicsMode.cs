// Stand-in for dbAutoTrack.PDFWriter.Graphics.GraphicsMode (dbAutoTrack PDFWriter: stroke, fill or
// both).
namespace dbAutoTrack.PDFWriter.Graphics
{
    public enum GraphicsMode
    {
        Stroke,
        Fill,
        FillAndStroke
    }
}
