/*
 * Access rights serialized under the LoginServiceNS data contract namespace; None, All and
 * ReadOnly have the explicit values 0, 1 and 2.
 */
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
        ReadOnly = 2,

        // Names the service (012/035) reads
        [EnumMember]
        Denied,
        /// <summary>
        /// Members without explicit values continue from ReadOnly: Denied is 3 and Deployment 4,
        /// counting up by one to Write at 13, so reordering them changes their numbers.
        /// </summary>
        [EnumMember]
        Deployment,
        [EnumMember]
        Develop,
        [EnumMember]
        Edit,
        [EnumMember]
        Layout,
        [EnumMember]
        NoAccess,
        [EnumMember]
        Read,
        [EnumMember]
        ReadWrite,
        [EnumMember]
        View,
        [EnumMember]
        ViewOnly,
        [EnumMember]
        Write
    }
}
