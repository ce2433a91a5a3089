using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Defines auditing level
    /// </summary>
    [DataContract]
    [Flags]
    public enum ELogLevel
    {
        /// <summary>
        /// Nothing.
        /// </summary>
        [EnumMember] None = 0,

        /// <summary>
        /// Login and Logout
        /// </summary>
        [EnumMember] LoginLogout = 1,

        /// <summary>
        /// Flag value 2, so it can be combined with LoginLogout; for example LoginLogout |
        /// Navigation equals 3.
        /// </summary>
        [EnumMember] Navigation = 2,

        // Names the service (012/035) reads
        [EnumMember]
        Advanced,
        [EnumMember]
        Basic,
        [EnumMember]
        Info,
        [EnumMember]
        Service
    }
}
