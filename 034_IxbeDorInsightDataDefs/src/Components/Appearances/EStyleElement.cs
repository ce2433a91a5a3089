/*
 * Names the style properties that can be set, as [Flags] single bits from 1 to 32 meant to be
 * combined; for example Background | FontWeight is 2 + 8 = 10. No member is 0, so an empty set has
 * no name and prints as 0.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    [Flags]
    public enum EStyleElement
    {
        [Description("Text decoration (underline)")]
        [EnumMember]
        TextDecoration = 1,
        [EnumMember]
        [Description("Background")]
        Background = 2,
        [EnumMember]
        [Description("Text color")]
        Color = 4,
        [Description("Font weight (bold)")]
        [EnumMember]
        FontWeight = 8,
        [Description("Font style (italic)")]
        [EnumMember]
        FontStyle = 16,
        [Description("Font size")]
        [EnumMember]
        FontSize = 32
    }
}
