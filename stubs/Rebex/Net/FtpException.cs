// Stand-in for Rebex.Net.FtpException (paid Rebex.Ftp): a failed FTP operation; server refusals
// read "<server text> (<reply code>).".
using System;

namespace Rebex.Net
{
    [Serializable]
    public class FtpException : Exception
    {
        public FtpException(string message, FtpExceptionStatus status, Exception inner = null) : base(message, inner)
        {
            Status = status;
        }

        public FtpExceptionStatus Status { get; }
    }
}
