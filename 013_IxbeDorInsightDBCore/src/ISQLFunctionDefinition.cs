/*
 * Describes a SQL function definition: its name, description, arguments, category, kind and
 * display flags, plus a read-only Representations map and a read-only StandartFunction flag.
 * Members carry DataMember, XmlIgnore and JsonIgnore markers that state which serializers each
 * member is meant for, and StandartFunction is marked to be skipped by both XML and JSON.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.ComponentModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DBCore;
using System.ComponentModel.Design;

public interface ISQLFunctionDefinition
{
    [XmlIgnore]
    Dictionary<string, string> Representations { get; }

    [DataMember]
    string Description { get; set; }

    [DataMember]
    string Name { get; set; }

    [DataMember]
    List<string> Arguments { get; set; }

    [DataMember]
    EFunctionType FunctionType { get; set; }

    [DataMember]
    bool Params { get; set; }

    [DataMember]
    [JsonIgnore]
    string LocalAnalog { get; set; }

    [DataMember]
    [JsonIgnore]
    bool Hide { get; set; }

    [DataMember]
    string FunctionCategory { get; set; }

    [XmlIgnore]
    [JsonIgnore]
    bool StandartFunction { get;  }
}
