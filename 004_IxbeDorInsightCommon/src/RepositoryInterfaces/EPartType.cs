/*
 * Document part kinds numbered 0 (Document) to 8 (DBMappingSourceStatement), usable by both data
 * contract and Serializable serialization. Any is simply 4, because the enum has no Flags
 * attribute.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common.RepositoryInterfaces
{
    [DataContract]
    [Serializable]
    public enum EPartType
    {
        [EnumMember]
		Document = 0,

        [EnumMember]
		Statement,

        [EnumMember]
		Mapping,

        [EnumMember]
		Dimension,

        [EnumMember]
        Any,

        [EnumMember]
        ProcessStep,

        [EnumMember]
        Scope,

        [EnumMember]
        Related,

        [EnumMember]
        DBMappingSourceStatement
	}
}
