/*
 * Exception for a failed database operation that carries a separate UserMessage besides the
 * technical message and inner exception. The serialization constructor reads the value back and
 * GetObjectData writes it, both under the same key, so it survives runtime serialization; it is
 * also a data member for data contract serialization.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// A database operation failed. UserMessage is the text that may be shown to a user; Message
    /// keeps the technical details.
    /// </summary>
    [Serializable]
    [DataContract]
    public class IxbeDorDBException : Exception
    {
        public IxbeDorDBException()
        {
        }

        public IxbeDorDBException(string message)
            : base(message)
        {
        }

        public IxbeDorDBException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public IxbeDorDBException(string message, string userMessage, Exception innerException)
            : base(message, innerException)
        {
            UserMessage = userMessage;
        }

        protected IxbeDorDBException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key must match the one GetObjectData adds, otherwise reading the serialized data
            // fails for a missing entry.
            UserMessage = info.GetString(nameof(UserMessage));
        }

        [DataMember]
        public string UserMessage { get; set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(UserMessage), UserMessage);
        }
    }
}
