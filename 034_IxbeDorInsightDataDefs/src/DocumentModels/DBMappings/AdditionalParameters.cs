using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels.DBMappings
{
    /// <summary>
    /// A named parameter passed to a source (a web service argument), with the expression that
    /// gives its value.
    /// </summary>
    [DataContract]
    [Serializable]
    public class AdditionalParameters
    {
        public AdditionalParameters()
        {
        }

        public AdditionalParameters(string name, BaseStatement expression)
        {
            Name = name;
            Expression = expression;
        }

        [DataMember, XmlAttribute]
        public string Name { get; set; }

        [DataMember]
        public BaseStatement Expression { get; set; }
    }
}
