/*
 * Serializable choice between analyzing a manifest or a project; each member's Description
 * attribute holds its display text.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    [Serializable]
    [DataContract]
    public enum ManifestAnalizingType
    {
        [Description("Manifest")]
        [EnumMember]
        Manifest,

        [Description("Project")]
        [EnumMember]
        Project
    }
}
