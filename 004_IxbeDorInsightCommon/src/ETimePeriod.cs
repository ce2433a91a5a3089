/*
 * Reporting periods numbered by position from 0 (Day) to 12 (Custom), with the whole enum marked
 * Translatable. Five members, WTD, MTD, QTD, YTD and Custom, also carry UnTranslatable, and each
 * of these five has a Description equal to its member name. The other members have descriptive
 * phrases instead.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    [Translatable]
    public enum ETimePeriod
    {
        [EnumMember]
        [Description("Current day")]
        Day = 0,

        [EnumMember]
        [Description("Previous day")]
        PD,

        [EnumMember]
        [Description("WTD")]
        [UnTranslatable]
        WTD,

        [EnumMember]
        [Description("Last week")]
        PW,

        [EnumMember]
        [Description("Last 7 days")]
        L7D,

        [EnumMember]
        [Description("MTD")]
        [UnTranslatable]
        MTD,

        [EnumMember]
        [Description("Previous month")]
        PM,

        [EnumMember]
        [Description("Last 30 days")]
        L30D,

        [EnumMember]
        [Description("QTD")]
        [UnTranslatable]
        QTD,

        [EnumMember]
        [Description("Previous quarter")]
        PQ,

        [EnumMember]
        [Description("YTD")]
        [UnTranslatable]
        YTD,

        [EnumMember]
        [Description("Last 12 months")]
        L12M,

        /// <summary>
        /// Custom is last at 12. Inserting a period before it would shift Custom and every later
        /// stored integer.
        /// </summary>
        [EnumMember]
        [Description("Custom")]
        [UnTranslatable]
        Custom
    }

}
