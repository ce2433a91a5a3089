/*
 * Problem severities: None is 0, Information 1, Warning 2 and Error 3. Warn comes last as 4, so it
 * sorts above Error numerically.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    public enum EProblemLevel
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        Information,

        [EnumMember]
        Warning,

        [EnumMember]
        Error,

        // Names the service (012/035) reads
        [EnumMember]
        Warn
    }
}
