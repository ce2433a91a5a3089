/*
 * Exception for a record type that has no mapping to its ideal type. It offers the usual message,
 * inner-exception and serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common.Exceptions
{
    public class IncompleteEventMapping : Exception
    {
        /// <summary>
        /// Puts the Guid into the message in its default format.
        /// </summary>
        public IncompleteEventMapping(Guid realEventType)
            :base(string.Format("The Record type {0} doesn't contain map to ideal type", realEventType))
        {

        }

        public IncompleteEventMapping(string message) : base(message)
        {
        }

        public IncompleteEventMapping()
        {
        }

        public IncompleteEventMapping(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public IncompleteEventMapping(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
