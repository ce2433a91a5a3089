/*
 * Exception raised for gpg failures, such as a process that does not start, a rejected exit code
 * or a kill that is not supported, with the standard constructors including serialization.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataFileProcessor.FtpDownloader
{
    [Serializable]
    internal class GpgClientException : Exception
    {
        public GpgClientException()
        {
        }

        public GpgClientException(string message) : base(message)
        {
        }

        public GpgClientException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected GpgClientException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
