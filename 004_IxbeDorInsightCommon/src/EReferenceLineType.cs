/*
 * Bit-flag set of reference line kinds. None is 0 and each line kind has its own bit from 1 to 16,
 * so kinds combine, e.g. Average | Min | Max gives 1 + 8 + 16 = 25.
 */
using System;
using IxbeDor.Insight.Common.Attributes;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    [Flags]
    public enum EReferenceLineType
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        [Description("Average")]
        Average = 1,

        [EnumMember]
        [Description("StdDev Min")]
        StdDevMin = 2,

        [EnumMember]
        [Description("StdDev Max")]
        StdDevMax = 4,

        [EnumMember]
        [Description("Min")]
        Min = 8,

        [EnumMember]
        [Description("Max")]
        Max = 16,
    }
}
