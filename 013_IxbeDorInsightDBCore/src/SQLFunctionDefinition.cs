/*
 * Holds one SQL function read from the query templates file and is serializable through data
 * contract, XML and JSON, each with its own set of excluded members. Equality and hash code depend
 * on Name alone, so definitions with the same name but different arguments or representations
 * count as equal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// A function declared in the query templates file: its name, arguments and the text each
    /// DBMS renders it with. Representation holds the text of the template last read; Representations
    /// holds it per DBMS name.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SQLFunctionDefinition : ISQLFunctionDefinition
    {
        /// <summary>
        /// Keys ignore letter case, so DBMS names that differ only in case share one entry.
        /// </summary>
        private readonly Dictionary<string, string> _representations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private List<string> _arguments = new List<string>();
        private string _category = "Common";

        public SQLFunctionDefinition()
        {
        }

        public SQLFunctionDefinition(string name, string description)
        {
            Name = name;
            Description = description;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public List<string> Arguments
        {
            get => _arguments;
            // Assigning null stores an empty list in its place.
            set => _arguments = value ?? new List<string>();
        }

        [DataMember]
        public EFunctionType FunctionType { get; set; }

        [DataMember]
        public bool Params { get; set; }

        [DataMember]
        [JsonIgnore]
        public string LocalAnalog { get; set; }

        [DataMember]
        [JsonIgnore]
        public bool Hide { get; set; }

        [DataMember]
        public string FunctionCategory
        {
            get => _category;
            set => _category = value;
        }

        /// <summary>
        /// Without DataMember, this and the members below are also left out of data contract
        /// serialization.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string Representation { get; set; }

        /// <summary>
        /// Names of the DBMS templates that render this function.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public List<string> DbmsNames { get; } = new List<string>();

        /// <summary>
        /// Only a getter, so entries are added to this one dictionary; XML skips it while JSON
        /// writes it.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> Representations => _representations;

        [XmlIgnore]
        [JsonIgnore]
        public bool StandartFunction => true;

        public override string ToString()
        {
            // Example: name "LEFT" with arguments s and n gives "LEFT  (s, n)", two spaces before
            // the parenthesis.
            return $"{Name}  ({string.Join(", ", _arguments)})";
        }

        public override bool Equals(object obj)
        {
            var definition = obj as SQLFunctionDefinition;
            // The static object.Equals compares the names ordinally and case-sensitively, and
            // treats two null names as equal.
            return definition != null && Equals(Name, definition.Name);
        }

        public override int GetHashCode()
        {
            // Consistent with Equals: equal names give equal hashes, and a null name hashes to 0.
            return Name == null ? 0 : Name.GetHashCode();
        }
    }
}
