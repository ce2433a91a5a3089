/*
 * FTP transfer mode, binary or ASCII, with Binary as the default 0.
 */
namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum TransferType
    {
        Binary,
        Ascii
    }
}
