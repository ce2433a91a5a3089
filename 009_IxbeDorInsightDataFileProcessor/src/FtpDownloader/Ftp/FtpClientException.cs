/*
 * Exception type for FTP client failures, with the standard constructor set, including the
 * serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataFileProcessor.FtpDownloader.Ftp
{
    [Serializable]
    public class FtpClientException : Exception
    {
        public FtpClientException()
        {
        }

        public FtpClientException(string message) : base(message)
        {
        }

        public FtpClientException(string message, Exception inner) : base(message, inner)
        {
        }

        protected FtpClientException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
