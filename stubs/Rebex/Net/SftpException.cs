// Stand-in for Rebex.Net.SftpException (paid Rebex.Sftp): a failed SFTP operation.
using System;

namespace Rebex.Net
{
    [Serializable]
    public class SftpException : Exception
    {
        public SftpException(string message, SftpExceptionStatus status, Exception inner = null) : base(message, inner)
        {
            Status = status;
        }

        public SftpExceptionStatus Status { get; }
    }
}
