using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// For one metric operand of a derived metric's formula, the ids of the operand metric's
    /// dimensions the derived metric uses.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DerivedMetricDimensionInfo
    {
        private DimensionIdCollection _dimensions = new DimensionIdCollection();

        [XmlAttribute, DataMember]
        public Guid OperandId { get; set; }

        [XmlArray, DataMember]
        public DimensionIdCollection Dimensions
        {
            get { return _dimensions; }
            set { _dimensions = value ?? new DimensionIdCollection(); }
        }
    }
}
