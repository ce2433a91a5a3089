// Stand-in for dbAutoTrack.PDFWriter.TextAlignment (an enumeration of the paid dbAutoTrack PDFWriter library).
namespace dbAutoTrack.PDFWriter
{
    public enum TextAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Justify = 3,
        Justified = 3
    }
}
