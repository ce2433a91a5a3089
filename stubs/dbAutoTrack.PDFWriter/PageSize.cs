// Stand-in for dbAutoTrack.PDFWriter.PageSize (an enumeration of the paid dbAutoTrack PDFWriter library).
namespace dbAutoTrack.PDFWriter
{
    public enum PageSize
    {
        A0,
        A1,
        A2,
        A3,
        A4,
        A5,
        B4,
        B5,
        Executive,
        Folio,
        Ledger,
        Legal,
        Letter,
        Quarto,
        Size10x14,
        Statement,
        Tabloid
    }
}
