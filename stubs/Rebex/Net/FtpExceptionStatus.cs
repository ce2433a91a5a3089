// Stand-in for Rebex.Net.FtpExceptionStatus (paid Rebex.Ftp): why an FTP operation failed.
namespace Rebex.Net
{
    public enum FtpExceptionStatus
    {
        UnclassifiableError,
        ConnectFailure,
        ProtocolError,
        Timeout,
        OperationAborted
    }
}
