/*
 * Holds an unavailability message and an exception type as a data contract, so both values can be
 * serialized with DataContractSerializer.
 */
using IxbeDor.Insight.Common.Exceptions;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    public class ProjectUnavailableExceptionFault
    {
        private string _message;
        /// <summary>
        /// Starts as ServicesUnavailable and the constructor leaves it unchanged, so only
        /// deserialization sets another value, through the private setter.
        /// </summary>
        private InsightExceptionType _exceptionType = InsightExceptionType.ServicesUnavailable;

        public ProjectUnavailableExceptionFault(string message)
        {
            _message = message;
        }

        /// <summary>
        /// Members carry private setters because DataContractSerializer needs a set method on
        /// every DataMember property.
        /// </summary>
        [DataMember]
        public string Message
        {
            get { return _message; }
            private set { _message = value; }
        }

        [DataMember]
        public InsightExceptionType ExceptionType
        {
            get { return _exceptionType; }
            private set { _exceptionType = value; }
        }
    }
}
