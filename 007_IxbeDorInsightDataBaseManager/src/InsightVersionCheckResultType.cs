/*
 * Results of a version check as a data contract. Each member is sent by its name, so renaming any
 * of the eight changes what the other side reads.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataBaseManager;

[DataContract]
public enum InsightVersionCheckResultType
{
    [EnumMember]
    SupportedVersion,
    [EnumMember]
    NotSupportedVersion,
    [EnumMember]
    NotSupportedFixPack,
    [EnumMember]
    UnconfirmedSupport,

    // Names the service (012/035) reads
    [EnumMember]
    FixPackRequired,
    [EnumMember]
    MajorUpgrade,
    [EnumMember]
    NotSupported,
    [EnumMember]
    Ok
}
