/*
 * Describes a calculation parameter as a document, marked for XML document serialization under the
 * "Parameter" category and for data-contract serialization. It keeps a type name, a value-type
 * kind and a default value declared as object, so it can carry a value of any kind.
 */
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.CalculationParameters
{
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "Parameter")]
    [DataContract]
    public class Parameter : DocumentBase
    {
        private string _type;
        private object _defaultValue;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the instance before it sets
        /// the properties from the document.
        /// </summary>
        public Parameter()
        {
        }

        public Parameter(Guid id, string name)
            : base(id, name)
        {
        }

        [DataMember]
        [XmlElement("Type")]
        [NotNull]
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Type of the value; DefaultValue holds a value of it (String when the document had no
        /// default).
        /// </summary>
        [DataMember]
        [XmlElement("ValueType")]
        public Common.ETypeKind ValueType { get; set; }

        [XmlElement("DefaultValue")]
        [DataMember]
        [NotNull]
        public object DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }
    }
}
