/*
 * Data kinds for values, serialized both as a data contract and through the Serializable
 * attribute, and marked Translatable. Members differ by number only, so near-synonyms such as
 * None, Empty, Unknown and Undefined, or Num, Number and Numeric, are distinct values that compare
 * unequal.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Each member is a data kind whose Description text is the name shown; the members carry no
    /// explicit values, so they number 0 to 19 in declaration order.
    /// </summary>
    [DataContract]
    [Serializable]
    [Translatable]
    public enum ETypeKind
    {
        /// <summary>
        /// String is 0, so it is the value of any ETypeKind field that was never set.
        /// </summary>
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
        Binary,

        [EnumMember]
        [Description("Nop")]
        Nop,

        [EnumMember]
        [Description("None")]
        None,

        [EnumMember]
        [Description("Empty")]
        Empty,

        [EnumMember]
        [Description("Unknown")]
        Unknown,

        [EnumMember]
        [Description("Object")]
        Object,

        [EnumMember]
        [Description("Enum string")]
        EnumString,

        [EnumMember]
        [Description("Text char")]
        TextChar,

        [EnumMember]
        [Description("Duration")]
        Duration,

        [EnumMember]
        [Description("Raw")]
        Raw,

        [EnumMember]
        [Description("Error")]
        Error,

        [EnumMember]
        [Description("Simple")]
        Simple,

        /// <summary>
        /// LastIndex is 19 but is not the last member. The unnumbered members after it continue
        /// from 20.
        /// </summary>
        [EnumMember]
        [Description("Last index")]
        LastIndex,

        // Names the service (012/035) reads
        [EnumMember]
        Coordinate,
        [EnumMember]
        Image,
        [EnumMember]
        Link,
        [EnumMember]
        Metric,
        [EnumMember]
        Num,
        [EnumMember]
        Number,
        [EnumMember]
        Numeric,
        /// <summary>
        /// Undefined is the final member, at 27. The members from Coordinate onward carry no
        /// Description attribute.
        /// </summary>
        [EnumMember]
        Undefined
    }
}
