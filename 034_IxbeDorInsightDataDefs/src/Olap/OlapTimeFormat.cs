using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataDefs.Olap
{
    /// <summary>
    /// How the member captions of an OLAP time level of one interval read (from
    /// OlapTimeFormat.xml): the interval, the pattern (expression) and what the value is.
    /// Equal formats have equal interval, expression and value type.
    /// </summary>
    [Serializable]
    [DataContract]
    public class OlapTimeFormat : IEquatable<OlapTimeFormat>
    {
        public OlapTimeFormat()
        {
        }

        public OlapTimeFormat(ETimeInterval interval, string expression, EOlapTimeFormatValueType valueType)
        {
            Interval = interval;
            Expression = expression;
            ValueType = valueType;
        }

        [DataMember]
        public ETimeInterval Interval { get; set; }

        [DataMember]
        public string Expression { get; set; }

        [DataMember]
        public EOlapTimeFormatValueType ValueType { get; set; }

        public bool Equals(OlapTimeFormat other)
        {
            return other != null && other.Interval == Interval && other.ValueType == ValueType && string.Equals(other.Expression, Expression);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as OlapTimeFormat);
        }

        public override int GetHashCode()
        {
            return ((int)Interval * 397) ^ ((int)ValueType * 31) ^ (Expression != null ? Expression.GetHashCode() : 0);
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", Interval, Expression);
        }
    }
}
