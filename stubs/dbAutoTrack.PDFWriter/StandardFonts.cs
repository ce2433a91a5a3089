// Stand-in for dbAutoTrack.PDFWriter.StandardFonts (an enumeration of the paid dbAutoTrack PDFWriter library).
namespace dbAutoTrack.PDFWriter
{
    public enum StandardFonts
    {
        Normal,
        Helvetica,
        Times,
        Courier
    }
}
