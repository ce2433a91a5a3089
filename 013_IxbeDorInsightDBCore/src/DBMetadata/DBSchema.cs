/*
 * Defines metadata contracts: a source that lists the tables for a connection, and an item with a
 * name, an in or out direction, a type and a path of structure steps, where the type can be
 * resolved from a string id and the item can be cloned.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DBCore.DBMetadata;

[DataContract]
public enum EWSParameterType
{
    [EnumMember]
    In,
    [EnumMember]
    Out
}

public interface INotSQLSchema
{
    List<DBTable> GetMetaData(ConnectionInformation connectionInfo);
}

public interface IWSItem
{
    string Name { get; set; }
    EWSParameterType ParameterType { get; set; }

    System.Type Type { get; set; }
    List<StructureType> TypePath { get; set; }
    string TypeString { get; set; }

    Func<string, Type> GetTypeById { get; set; }
    void AddtoTypePath(string name, EStructureType type);
    IWSItem Clone();
}
