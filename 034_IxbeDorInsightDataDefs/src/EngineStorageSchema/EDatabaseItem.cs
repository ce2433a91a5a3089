/*
 * Kinds of database item: tables, columns, indexes, properties and document properties, numbered 0
 * to 4 and written by name in data contracts.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
    [DataContract]
    public enum EDatabaseItem
    {
        [EnumMember]
        Table,
        [EnumMember]
        Column,
        [EnumMember]
        Index,
        [EnumMember]
        Property,
        [EnumMember]
        DocumentProperty
    }
}
