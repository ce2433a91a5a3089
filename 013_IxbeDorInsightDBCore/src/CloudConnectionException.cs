namespace IxbeDor.Insight.DBCore
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A base class for exceptions related to the connection to Insight/Cloud.
    /// </summary>
    public abstract class CloudConnectionException : Exception
    {
        #region Field region

        /// <summary>
        /// Assigned only by the three constructors that take connection information, each of which
        /// rejects null. The serialization constructor leaves it unset, so it is null on a
        /// deserialized instance.
        /// </summary>
        private readonly CloudConnectionInformation _connection;

        #endregion //Field region

        #region Constructor region

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudConnectionException"/> class. 
        /// </summary>
        /// <param name="connectionInformation">Defines the connection for which a problem occurred.</param>
        protected CloudConnectionException(CloudConnectionInformation connectionInformation)
        {
            // The base constructor has already run at this point, so the message is stored before
            // this check throws. Each constructor repeats the check because none of them chains to
            // another.
            if (connectionInformation == null)
            {
                // ReSharper disable NotResolvedInText
                throw new ArgumentNullException("connectionInformation");
                // ReSharper restore NotResolvedInText
            }
            this._connection = connectionInformation;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudConnectionException"/> class.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="connectionInformation">Defines the connection for which a problem occurred.</param>
        protected CloudConnectionException(string message, CloudConnectionInformation connectionInformation)
            : base(message)
        {
            // A null connection throws before the field is set, so this path never yields an
            // instance without a connection.
            if (connectionInformation == null)
            {
                // ReSharper disable NotResolvedInText
                throw new ArgumentNullException("connectionInformation");
                // ReSharper restore NotResolvedInText
            }
            this._connection = connectionInformation;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudConnectionException"/> class.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="connectionInformation">Defines the connection for which a problem occurred.</param>
        /// <param name="innerException">Defines the inner exception if this exception is triggered 
        /// because of another exception instance.</param>
        protected CloudConnectionException(string message, CloudConnectionInformation connectionInformation, Exception innerException)
            : base(message, innerException)
        {
            // Only the connection is required here. The inner exception may be null, as the base
            // Exception allows.
            if (connectionInformation == null)
            {
                // ReSharper disable NotResolvedInText
                throw new ArgumentNullException("connectionInformation");
                // ReSharper restore NotResolvedInText
            }
            this._connection = connectionInformation;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudConnectionException"/> class.
        /// </summary>
        /// <param name="info">The information around serialization and deserialization.</param>
        /// <param name="context">The streaming context.</param>
        protected CloudConnectionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion //Constructor region

        #region Properties

        /// <summary>
        /// Gets the underlying connection.
        /// </summary>
        public CloudConnectionInformation Connection
        {
            // This is always the connection given at construction, because the readonly field
            // cannot be replaced afterwards.
            get { return this._connection; }
        }

        #endregion //Properties

    } //class
} //ns
