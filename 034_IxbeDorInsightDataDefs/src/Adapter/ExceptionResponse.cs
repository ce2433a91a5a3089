using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Sent back instead of the answer when the receiver failed; only the message travels.
    /// </summary>
    [DataContract]
    public class ExceptionResponse : TransportCommand
    {
        public ExceptionResponse()
        {
        }

        public ExceptionResponse(string message)
        {
            Message = message;
        }

        public ExceptionResponse(string message, Exception exception)
            : this(message)
        {
            Exception = exception;
        }

        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Kept on the sender's side only.
        /// </summary>
        [JsonIgnore]
        public Exception Exception { get; private set; }
    }
}
