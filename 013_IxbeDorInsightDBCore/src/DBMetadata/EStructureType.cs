/*
 * Lists the member kinds that IWSItem.AddtoTypePath records for each step: class, method, property
 * or field, each marked for data contract serialization.
 */
using System;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DBCore.DBMetadata;

[Serializable]
[DataContract]
public enum EStructureType
{
    [EnumMember]
    Class,
    [EnumMember]
    Method,
    [EnumMember]
    Property,
    [EnumMember]
    Field
}
