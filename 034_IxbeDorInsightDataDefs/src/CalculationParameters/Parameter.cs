using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.CalculationParameters
{
    /// <summary>
    /// Serialized both through XML attributes and as a data contract, so each stored property
    /// carries both XmlElement and DataMember.
    /// </summary>
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "Parameter")]
    [DataContract]
    public class Parameter : DocumentBase
    {
        private string _type;
        private double? _defaultValue;

        /// <summary>
        /// XmlSerializer needs a parameterless constructor to create instances when reading
        /// documents.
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

        [XmlElement("DefaultValue")]
        [DataMember]
        [NotNull]
        public double? DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }
    }
}
