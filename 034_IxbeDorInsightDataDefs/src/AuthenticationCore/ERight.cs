using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Rights
    /// </summary>
    [Flags]
    [DataContract( Namespace = "LoginServiceNS" )]
    public enum ERight
    {
        /// <summary>
        /// No right
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// All right
        /// </summary>
        [EnumMember]
        All = 1,

        /// <summary>
        /// ReadOnly
        /// </summary>
        [EnumMember]
        ReadOnly = 2
    }
}
