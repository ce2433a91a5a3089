// Stand-in for dbAutoTrack.PDFWriter.SizeMode (an enumeration of the paid dbAutoTrack PDFWriter library).
namespace dbAutoTrack.PDFWriter
{
    public enum SizeMode
    {
        Normal,
        Stretch,
        Fit,
        AspectFill
    }
}
