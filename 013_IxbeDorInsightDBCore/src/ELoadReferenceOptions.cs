/*
 * Selects which references to load: all of them, only dead ones, or only alive ones.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DBCore;

[Serializable]
[DataContract]
public enum ELoadReferenceOptions
{
    [EnumMember]
    All,
    [EnumMember]
    Dead,
    [EnumMember]
    Alive
}
