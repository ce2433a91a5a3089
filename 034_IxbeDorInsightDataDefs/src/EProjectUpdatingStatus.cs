/*
 * Project update states pinned from 0 to 2; Queued follows Importing, so its value is 3.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    public enum EProjectUpdatingStatus
    {
        [EnumMember]
        Normal = 0,

        [EnumMember]
        Updating = 1,

        [EnumMember]
        Importing = 2,

        // Names the service (012/035) reads
        [EnumMember]
        Queued
    }
}
