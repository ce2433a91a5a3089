using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;
using JetBrains.Annotations;
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Thrown for data processing errors
    /// </summary>
    [Serializable]
    public class DataProcessingException : Exception, IErrorMessageForClientProvider
    {
        /// <summary>
        /// Null is kept here, but ClientMessage exposes it as an empty string.
        /// </summary>
        private readonly string clientMessage;

        /// <summary>
        /// ShowMessageForClient stays false here, so GetErrorMessageForClient returns an empty
        /// string.
        /// </summary>
        public DataProcessingException()
        {
        }

        /// <summary>
        /// Also leaves ShowMessageForClient false, so the client gets an empty string rather than
        /// this message.
        /// </summary>
        public DataProcessingException(string message, [CanBeNull] Exception innerException = null)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initialize a new instance of the data processing exception class
        /// </summary>
        /// <param name="message">
        /// The message that describes the error
        /// </param>
        /// <param name="clientMessage">
        /// Exception message to be showed for a client. If it's null or empty, the message is showed instead.
        /// </param>
        /// <param name="innerException">
        /// The exception that is the cause of the current exception
        /// </param>
        public DataProcessingException(string message, [CanBeNull] string clientMessage, [CanBeNull] Exception innerException = null)
            : this(message, clientMessage, true, innerException)
        {
        }

        /// <summary>
        /// Initialize a new instance of the data processing exception class
        /// </summary>
        /// <param name="message">
        /// The message that describes the error
        /// </param>
        /// <param name="showMessageForClient">
        /// Indicates that message should be show for client.
        /// If this parameter is false the message will be not showed.
        /// </param>
        /// <param name="innerException">    
        /// The exception that is the cause of the current exception
        /// </param>
        public DataProcessingException(string message, bool showMessageForClient, Exception innerException = null)
            : this(message, null, showMessageForClient, innerException)
        {
        }


        /// <summary>
        /// Initialize a new instance of the data processing exception class
        /// </summary>
        /// <param name="message">
        /// The message that describes the error
        /// </param>
        /// <param name="clientMessage">
        /// Exception message to be showed for a client. If it's null or empty, the message is showed instead.
        /// </param>
        /// <param name="showMessageForClient">
        /// Indicates that message should be show for client.
        /// If this parameter is false the message will be not showed.
        /// </param>
        /// <param name="innerException">    
        /// The exception that is the cause of the current exception
        /// </param>
        private DataProcessingException(string message, [CanBeNull] string clientMessage, bool showMessageForClient, [CanBeNull] Exception innerException)
            : base(message, innerException)
        {
            // Null or empty means Message is used for the client when showing is enabled.
            this.clientMessage = clientMessage;
            // This is the only place the flag is set. The public overload that takes clientMessage
            // always passes true, and the overload that takes the flag always passes a null
            // clientMessage.
            ShowMessageForClient = showMessageForClient;
        }

        /// <summary>
        /// Points that message for client should be showed
        /// </summary>
        public bool ShowMessageForClient { get; }

        /// <summary>
        /// Initialize a new instance of the data processing exception class for serialization
        /// </summary>
        /// <param name="info">SerializationInfo</param>
        /// <param name="context">StreamingContext</param>
        protected DataProcessingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            clientMessage = info.GetString(nameof(ClientMessage));
            ShowMessageForClient = info.GetBoolean(nameof(ShowMessageForClient));
        }

        /// <summary>
        /// Stores the client message and show flag together with the base exception data
        /// </summary>
        /// <param name="info">SerializationInfo</param>
        /// <param name="context">StreamingContext</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(ClientMessage), clientMessage);
            info.AddValue(nameof(ShowMessageForClient), ShowMessageForClient);
        }

        /// <summary>
        /// Gets the message that describes the error for client
        /// </summary>
        public string ClientMessage => clientMessage ?? string.Empty;
      
        /// <summary>
        /// Returns error meesage for client. If it's empty it will be considered that this
        /// exception and  all other errors data have not to transferred.
        /// </summary>
        public string GetErrorMessageForClient()
        {
            // When the flag is false, the result is always empty. Otherwise ClientMessage falls
            // back to Message, as the parameter docs describe for a null or empty client message.
            return !ShowMessageForClient ? string.Empty : ClientMessage.Or(Message);
        }
    }
}
