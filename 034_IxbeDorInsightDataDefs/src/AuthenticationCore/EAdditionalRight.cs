using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Addition right
    /// </summary>
    [Flags]
    [DataContract( Namespace = "LoginServiceNS" )]
    public enum EAdditionalRight
    {
        ///<summary>
        ///use the right defined for the user
        ///</summary>
        [EnumMember]
        AsDefined = 0,
        
        ///<summary>
        ///enabled with any circumstances
        ///</summary>
        [EnumMember]
        Always = 1,

        ///<summary>
        ///disabled with any circumstances
        ///</summary>
        [EnumMember]
        Never = 2,
        
        ///<summary>
        ///enabled if some settings are defined (for example length of passwords for password change right or lock out intervals for failed auth attempts right)
        ///</summary>
        [EnumMember] OnlyWhenConfigured = 3
    }
}
