using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels.DBMappings
{
    /// <summary>
    /// A SQL function (by its template name) the field's column is wrapped in when read.
    /// </summary>
    [DataContract]
    [Serializable]
    public class FieldTransformation
    {
        public FieldTransformation()
        {
        }

        public FieldTransformation(string fieldId, string function)
        {
            FieldId = fieldId;
            Function = function;
        }

        [DataMember, XmlAttribute]
        public string FieldId { get; set; }

        [DataMember, XmlAttribute]
        public string Function { get; set; }
    }
}
