/*
 * Device view types: PC is 0, Tablet 1 and Phone 2.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    public enum EViewType
    {
        [EnumMember]
        PC = 0,

        [EnumMember]
        Tablet,

        [EnumMember]
        Phone
    }
}
