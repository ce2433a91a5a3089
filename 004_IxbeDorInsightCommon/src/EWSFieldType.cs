/*
 * Field kinds with explicit numbers from 0 (Record) to 6 (Process) and Translatable display
 * Descriptions. The fixed numbers keep stored integers stable if the members are reordered. Two
 * Descriptions, User property and Custom user property, add spaces to the member names.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    [Translatable]
    public enum EWSFieldType
    {
        [Description("Record")]
        [EnumMember]
        Record = 0,

        [Description("Metric")]
        [EnumMember]
        Metric = 1,

        [Description("Parameter")]
        [EnumMember]
        Parameter = 2,

        [Description("Dimension")]
        [EnumMember]
        Dimension = 3,

        [Description("User property")]
        [EnumMember]
        UserProperty = 4,

        [Description("Custom user property")]
        [EnumMember]
        CustomUserProperty = 5,

        [Description("Process")]
        [EnumMember]
        Process = 6
    }   
}
