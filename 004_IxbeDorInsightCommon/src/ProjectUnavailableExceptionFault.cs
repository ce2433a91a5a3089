using IxbeDor.Insight.Common.Exceptions;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    public class ProjectUnavailableExceptionFault
    {
        private string _message;
        /// <summary>
        /// Fixed at ServicesUnavailable so the fault always matches ProjectUnavailableException's
        /// type.
        /// </summary>
        private InsightExceptionType _exceptionType = InsightExceptionType.ServicesUnavailable;

        public ProjectUnavailableExceptionFault(string message)
        {
            _message = message;
        }

        /// <summary>
        /// Get-only members still serialize because DataContractSerializer reads and writes the
        /// backing field behind a DataMember property.
        /// </summary>
        [DataMember]
        public string Message
        {
            get { return _message; }
        }

        [DataMember]
        public InsightExceptionType ExceptionType
        {
            get { return _exceptionType; }
        }
    }
}
