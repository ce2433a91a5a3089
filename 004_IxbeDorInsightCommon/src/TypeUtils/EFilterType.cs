/*
 * Filter comparison and combination kinds, numbered by position from Unknown 0 to None 31.
 * Descriptions give the display form: most are words, while the comparison operators use symbol
 * characters written as Unicode escapes. Because Unknown is 0, it is the value of an unset field.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.Common.TypeUtils
{
    [DataContract]
    [Translatable]
    public enum EFilterType
    {
        [EnumMember]
        [Description("")]
        Unknown = 0,

        [EnumMember]
        [Description("=")]
        Equal,

        [EnumMember]
        [Description("\u2260")]
        NotEqual,

        [EnumMember]
        [Description("Between")]
        Between,

        [EnumMember]
        [Description("Range")]
        Range,

        [EnumMember]
        [Description("\u003C")]
        Less,

        [EnumMember]
        [Description("\u2264")]
        LessOrEqual,

        [EnumMember]
        [Description("\u003E")]
        Greater,

        [EnumMember]
        [Description("\u2265")]
        GreaterOrEqual,

        [EnumMember]
        [Description("Starts")]
        Starts,

        [EnumMember]
        [Description("Ends")]
        Ends,

        [EnumMember]
        [Description("Includes")]
        Includes,

        [EnumMember]
        [Description("Equals no case")]
        EqualsIgnoreCase,

        [EnumMember]
        [Description("Like")]
        Like,

        /// <summary>
        /// And (14) and Or (15) combine conditions but sit among the comparison members, so the two
        /// groups share one numeric range and can't be told apart by value range.
        /// </summary>
        [EnumMember]
        [Description("And")]
        And,

        [EnumMember]
        [Description("Or")]
        Or,
		
		[EnumMember]
        [Description("Is not null")]
        IsNotNull,

        [EnumMember]
        [Description("Is null")]
        IsNull,

        [EnumMember]
        [Description("Where in")]
        WhereIn,

        [EnumMember]
        [Description("Where not in")]
        WhereNotIn,

        [EnumMember]
        [Description("Not like")]
        NotLike,

        [EnumMember]
        [Description("Is included in all of")]
        IsIncludedInAllOf,

        [EnumMember]
        [Description("Not included in any of")]
        NotIncludedInAnyOf,

        [EnumMember]
        [Description("Is included in one of")]
        IsIncludedInOneOf,

        [EnumMember]
        [Description("Not included in one of")]
        NotIncludedInOneOf,

        // Names the service (012/035) reads
        [EnumMember]
        Contains,
        /// <summary>
        /// The members after NotIncludedInOneOf continue by position: Contains is 25,
        /// DoesNotContain 26, and so on through None at 31.
        /// </summary>
        [EnumMember]
        DoesNotContain,
        [EnumMember]
        DoesNotHaveAny,
        [EnumMember]
        Empty,
        [EnumMember]
        HaveAny,
        [EnumMember]
        IsNullOrEmpty,
        /// <summary>
        /// None is last at 31 and is distinct from Unknown 0. IsNull 17, Empty 28 and IsNullOrEmpty
        /// 30 are also separate values.
        /// </summary>
        [EnumMember]
        None
    }
}
