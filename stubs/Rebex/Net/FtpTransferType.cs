// Stand-in for Rebex.Net.FtpTransferType (paid Rebex.Ftp).
namespace Rebex.Net
{
    public enum FtpTransferType
    {
        Ascii,
        Binary
    }
}
