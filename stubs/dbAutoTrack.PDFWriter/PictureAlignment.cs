// Stand-in for dbAutoTrack.PDFWriter.PictureAlignment (an enumeration of the paid dbAutoTrack PDFWriter library).
namespace dbAutoTrack.PDFWriter
{
    public enum PictureAlignment
    {
        Center,
        Left,
        BottomLeft,
        TopLeft
    }
}
