/*
 * User-facing error types: two data-contract classes that carry only a message, and
 * WrongPasswordException, a throwable InsightException tagged as WrongPassword.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Exceptions;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Derives from no exception type; Message is its only data contract member.
    /// </summary>
    [DataContract]
    public class UserRightsException
    {
        #region Properties
        [DataMember]
        public string Message { get; set; }
        #endregion

        #region Constructors
        public UserRightsException(string message)
        {
            Message = message;
        }
        #endregion
    }

    #region WrongPasswordExceptionFault
    [DataContract]
    public class WrongPasswordExceptionFault
    {
        #region Fields
        private string _message;
        #endregion

        #region Properties
        /// <summary>
        /// The DataMember attribute sits on the property, so serialization reads and writes
        /// _message through the getter and setter.
        /// </summary>
        [DataMember]
        public string Message
        {
            get => _message;
            set => _message = value;
        }
        #endregion

        #region Constructors
        public WrongPasswordExceptionFault(string message)
        {
            _message = message;
        }
        #endregion
    }
    #endregion WrongPasswordExceptionFault

    public class WrongPasswordException : IxbeDor.Insight.Common.Exceptions.InsightException
    {
        public WrongPasswordException(String message)
            : base(message, InsightExceptionType.WrongPassword)
        {
        }
    }
}
