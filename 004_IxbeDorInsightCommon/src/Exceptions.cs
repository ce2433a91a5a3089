/*
 * License and session error types. LicenseException and its subclass are plain data-contract
 * classes carrying a message and an expiry flag, with the standard message texts kept as
 * constants. UnknownSessionException is a throwable InsightException tagged with its error type.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Exceptions;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Derives from no exception type; Message and IsExpired are its data contract members, and a
    /// deserialized copy is built without running either constructor.
    /// </summary>
    [DataContract]
    public class LicenseException
    {
        #region Properties
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public bool IsExpired { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// The one-argument form sets IsExpired to true, so MaximumNamedUsersException also carries
        /// IsExpired = true alongside the violation text.
        /// </summary>
        public LicenseException(string message) : this(message, true)
        {
        }

        public LicenseException(string message, bool isExpired)
        {
            Message = message;
            IsExpired = isExpired;
        }
        #endregion

        #region Fields
        public const string ExpiredLicenseMessage = "Your license has been expired.";
        public const string ViolationLicenseMessage = "Your License has been violated.";
        public const string CorruptedLicenseMessage = "Your license is corrupted.";
        public const string ActionExpiredMessage = "Current license has been expired for the requested action.";
        public const string NotAllowedActionMessage = "Current license does not allow the requested action.";
        /// <summary>
        /// Holds a {0} placeholder, so it needs string.Format before use.
        /// </summary>
        public const string DataSourcesCountExceededMessage = "You exceeded the maximum number of licenses data sources – {0}. " +
                                                               "Please contact your administrator.";
        #endregion
    }

    [DataContract]
    public class MaximumNamedUsersException : LicenseException
    {
        public MaximumNamedUsersException() : base(ViolationLicenseMessage)
        {
        }
    }

    public class UnknownSessionException : InsightException
    {
        public UnknownSessionException(String message)
            : base(message, InsightExceptionType.UnknownSession)
        {
        }
    }
}
