using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Each member is a data kind whose Description text is the name shown; the members carry no
    /// explicit values, so they number 0 to 7 in declaration order.
    /// </summary>
    [DataContract]
    [Serializable]
    [Translatable]
    public enum ETypeKind
    {
        [EnumMember]
        [Description("String")]
        String,

        [EnumMember]
        [Description("Int")]
        Int,

        [EnumMember]
        [Description("Float")]
        Float,

        [EnumMember]
        [Description("Bool")]
        Bool,

        [EnumMember]
        [Description("DateTime")]
        DateTime,

        [EnumMember]
        [Description("Guid")]
        Guid,

        [EnumMember]
        [Description("Text")]
        Text,

        [EnumMember]
        [Description("Binary")]
        Binary
    }
}
