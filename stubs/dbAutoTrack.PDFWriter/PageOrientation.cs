// Stand-in for dbAutoTrack.PDFWriter.PageOrientation (an enumeration of the paid dbAutoTrack PDFWriter library).
namespace dbAutoTrack.PDFWriter
{
    public enum PageOrientation
    {
        Portrait,
        Landscape
    }
}
