/*
 * Holds a field name and value pair for an update condition, serialized by data contract. Only the
 * constructor can set the two properties.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
    [DataContract]
    public class UpdateItemCondition
    {
        public UpdateItemCondition(string fieldName, object value)
        {
            this.FieldName = fieldName;
            this.Value = value;
        }

        [DataMember]
        public string FieldName { get; private set; }

        [DataMember]
        public object Value { get; private set; }
    }
}
