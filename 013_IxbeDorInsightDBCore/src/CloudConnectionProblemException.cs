namespace IxbeDor.Insight.DBCore
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An exception that is thrown when a connection problem occurred.
    /// </summary>
    public class CloudConnectionProblemException : CloudConnectionException
    {
        #region Field region

        /// <summary>
        /// An enum field holds any value of its underlying type, so a problem code outside the
        /// defined members is stored without complaint.
        /// </summary>
        private readonly ECloudConnectionProblem _problem;

        #endregion //Field region

        #region Constructor region

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudConnectionProblemException"/> class. 
        /// </summary>
        /// <param name="connectionInformation">Defines the connection for which a problem occurred.</param>
        /// <param name="problem">Defines the problem that has been detected.</param>
        public CloudConnectionProblemException(CloudConnectionInformation connectionInformation, ECloudConnectionProblem problem)
            : base(connectionInformation)
        {
            // Reached only after the base constructor has accepted a non-null connection. The
            // problem value itself is not validated.
            this._problem = problem;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudConnectionProblemException"/> class. 
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="connectionInformation">Defines the connection for which a problem occurred.</param>
        /// <param name="problem">Defines the problem that has been detected.</param>
        public CloudConnectionProblemException(string message, CloudConnectionInformation connectionInformation, ECloudConnectionProblem problem)
            : base(message, connectionInformation)
        {
            // Same rule as above: the connection is checked by the base, and the problem is stored
            // as given.
            this._problem = problem;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudConnectionProblemException"/> class. 
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="connectionInformation">Defines the connection for which a problem occurred.</param>
        /// <param name="problem">Defines the problem that has been detected.</param>
        /// <param name="innerException">Defines the inner exception if this exception is triggered 
        /// because of another exception instance.</param>
        public CloudConnectionProblemException(string message, CloudConnectionInformation connectionInformation, ECloudConnectionProblem problem, Exception innerException)
            : base(message, connectionInformation, innerException)
        {
            // The inner exception is passed to the base. Only the connection is checked for null.
            this._problem = problem;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudConnectionProblemException"/> class.
        /// </summary>
        /// <param name="info">The information around serialization and deserialization.</param>
        /// <param name="context">The streaming context.</param>
        public CloudConnectionProblemException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion //Constructor region

        #region Properties

        /// <summary>
        /// Gets the exact problem in the connection.
        /// </summary>
        public ECloudConnectionProblem Problem
        {
            // On an instance built by the serialization constructor, this is the enum's default
            // (zero) value, because that constructor never assigns it.
            get { return this._problem; }
        }

        #endregion //Properties

    } //class
} //ns
