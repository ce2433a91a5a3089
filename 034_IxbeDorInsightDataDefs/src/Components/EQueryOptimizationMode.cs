/*
 * Lists query optimization modes. Disabled comes first, so it has value 0 and is the default of an
 * unset field. The members from Default on carry no display text.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    public enum EQueryOptimizationMode
    {
        [EnumMember]
        [Description("")]
        Disabled,

        [EnumMember]
        [Description("Single")]
        Single,

        [EnumMember]
        [Description("Multi-level")]
        MultiLevel,

        // Names the service (012/035) reads
        [EnumMember]
        Default,
        [EnumMember]
        Default1,
        [EnumMember]
        Default2,
        [EnumMember]
        Enabled,
        [EnumMember]
        Unconditional
    }
}
