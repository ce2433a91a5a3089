// Stand-in for Rebex.Net.SftpExceptionStatus (paid Rebex.Sftp): why an SFTP operation failed.
namespace Rebex.Net
{
    public enum SftpExceptionStatus
    {
        UnclassifiableError,
        ConnectFailure,
        ProtocolError,
        Timeout,
        OperationAborted
    }
}
