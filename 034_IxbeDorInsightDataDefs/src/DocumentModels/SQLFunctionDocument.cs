/*
 * Serializable definition of an SQL function: its arguments, representations, type and category.
 * Equality and hashing use only Name. Two definitions with the same name are therefore equal even
 * if their arguments differ, and they collide as dictionary keys. Representations is a lookup
 * built lazily from RepresentationsList.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.Common.JsonConverters;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [Serializable]
    [DataContract]
    [JsonIncludeType]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "SQLFunction", DocumentBuilder = typeof(Builders.SQLFunctionDocumentBuilder))]
    public class SQLFunctionDocument : InsightObject, ISQLFunctionDefinition
    {
        private string _description;
        private List<string> _arguments = new List<string>();
        private bool _params;
        private EFunctionType _functionType;
        private string _localAnalog;
        private bool _hide;
        /// <summary>
        /// New functions fall into the "Common" category unless FunctionCategory is set.
        /// </summary>
        private string _category = "Common";

        public SQLFunctionDocument()
        {
        }

        public SQLFunctionDocument(string name)
            : base(Guid.NewGuid(), name)
        {
        }

        [DataMember]
        public List<Pair<string, string>> RepresentationsList { get; set; } = new List<Pair<string, string>>();

        [System.Xml.Serialization.XmlIgnore]
        public bool StandartFunction => false;

        private Dictionary<string, string> _representations;

        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<string, string> Representations
        {
            get
            {
                // The dictionary is built once and cached. Later changes to RepresentationsList or
                // its replacement are not reflected. A duplicate First key makes ToDictionary
                // throw ArgumentException.
                if (_representations == null)
                {
                    _representations = RepresentationsList.ToDictionary(pair => pair.First, pair => pair.Second);
                }

                return _representations;
            }
        }

        [DataMember]
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
            }
        }

        [DataMember]
        public List<string> Arguments
        {
            get { return this._arguments; }
            set { this._arguments = value; }
        }

        [DataMember]
        public EFunctionType FunctionType
        {
            get { return this._functionType; }
            set { this._functionType = value; }
        }

        [DataMember]
        public bool Params
        {
            get { return this._params; }
            set { this._params = value; }
        }

        [DataMember]
        [JsonIgnore]
        public string LocalAnalog
        {
            get { return _localAnalog; }
            set { _localAnalog = value; }
        }

        [DataMember]
        [JsonIgnore]
        public bool Hide
        {
            get { return _hide; }
            set { _hide = value; }
        }

        [DataMember]
        public string FunctionCategory
        {
            get { return _category; }
            set { _category = value; }
        }

        public override string ToString()
        {
            string argumentsRepresentation = string.Join(", ", _arguments);

            // Two spaces separate the name from the argument list. For example, "Sum" with
            // arguments x and y gives "Sum  (x, y)".
            return string.Format("{0}  ({1})", this.Name, argumentsRepresentation);
        }

        public override bool Equals(object obj)
        {
            // Reference comparison, as both operands are typed as object here.
            if (this == obj) { return true; }

            var definition = obj as SQLFunctionDocument;
            if (definition == null)
            {
                return false;
            }

            return object.Equals(Name, definition.Name);
        }

        public override int GetHashCode()
        {
            // Consistent with Equals: a null name hashes to 0, and otherwise the name's own hash
            // code is used.
            return Name == null ? 0 : Name.GetHashCode();
        }

        public override string GetObjectType()
        {
            return "SQLFunction";
        }
    }
}
