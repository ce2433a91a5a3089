/*
 * Lists map tile themes as light and dark variants, each with full tiles, no labels or labels
 * only. Every member has display text, and the type is marked for translation.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Components.Appearances.Map
{
    [DataContract]
    [Translatable]
    public enum EMapTileTheme
    {
        [EnumMember]
        [Description("Light All")]
        LightAll,

        [EnumMember]
        [Description("Dark All")]
        DarkAll,

        [EnumMember]
        [Description("Light No Labels")]
        LightNolabels,

        [EnumMember]
        [Description("Darl No Labels")]
        DarkNolabels,

        [EnumMember]
        [Description("Light Only Labels")]
        LightOnlyLabels,

        [EnumMember]
        [Description("Dark Only Labels")]
        DarkOnlyLabels
    }
}
