/*
 * Roles of a field in an external select list: key, external constraint, mapped field or
 * expression, usable with both data-contract and binary serialization.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalFields
{
    [DataContract]
    [Serializable]
    public enum ESelectListFieldType
    {
        [EnumMember]
        Key,
        [EnumMember]
        ExternalConstraint,
        [EnumMember]
        Mapped,
        [EnumMember]
        Expression
    }
}
