/*
 * Selects which process instances count as falling inside a time interval. Default's display text
 * states its rule: created before To, and either last modified at or after From or not yet
 * finished. The other members match when the start, the finish, either one, or both lie inside the
 * interval.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    [Translatable]
    public enum EIntervalMatching
    {
        [EnumMember]
        [Description("Default ('Creation date' < To AND ('Last modification date' ≥ From OR 'process is not finished'))")]
        Default,

        [EnumMember]
        [Description("All instances that start or finish within the interval")]
        Intersected,

        [EnumMember]
        [Description("Only instances that start within the interval")]
        Started,

        [EnumMember]
        [Description("Only instances that finish within the interval")]
        Finished,

        [EnumMember]
        [Description("Only instances that start and finish within the interval")]
        Included,
    }
}
