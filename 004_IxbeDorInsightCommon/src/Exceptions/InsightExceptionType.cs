/*
 * Enumerates error kinds as a data contract whose members all carry EnumMember, so each one is
 * serialized by its declared name.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.Common.Exceptions
{
  [DataContract]
  public enum InsightExceptionType
  {
    [EnumMember]
    WrongProjectImportFormat,
    [EnumMember]
    WrongAdminImportFormat,
    [EnumMember]
    CantConnectToScheduler,
    [EnumMember]
    TrialLicenceExpired,
    [EnumMember]
    LicenceNotFound,
    [EnumMember]
    UnknownSession,
    [EnumMember]
    ServicesUnavailable,
    [EnumMember]
    WrongPassword,
    [EnumMember]
    SecurityException,
    [EnumMember]
    WSCallHandledExceprion,
    [EnumMember]
    ConnectionFailed,
    [EnumMember]
    TooManyRows,

    // Names the service (012/035) reads
    [EnumMember]
    ConnectionError,
    /// <summary>
    /// Implicit values count on from 0, so ErrorInFileFormat is 13 and UserHasntRights is 17.
    /// Moving a member changes its number but not its serialized name.
    /// </summary>
    [EnumMember]
    ErrorInFileFormat,
    [EnumMember]
    IncorrectFormat,
    [EnumMember]
    LicenseException,
    [EnumMember]
    LicenseProvider_Failed_To_Get_Trial_License,
    [EnumMember]
    UserHasntRights
  }
}
