/*
 * Adds a field path to a FilterItem, so one operator and its values apply to the field named by
 * FieldPath. The parameterless constructor leaves the path null and the operator Unknown.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Components;


namespace IxbeDor.Insight.DataDefs.Alerts
{
    [DataContract]
    public class FieldCondition : FilterItem
    {
        public FieldCondition()
        {
        }

        public FieldCondition(string fieldPath, EFilterType operatorType, object[] values)
            : base(operatorType, values)
        {
            _fieldPath = fieldPath;
        }

        private string _fieldPath;
        [DataMember]
        public string FieldPath
        {
            get
            {
                return _fieldPath;
            }
            set
            {
                _fieldPath = value;
            }
        }
    }
}
