/*
 * Describes one filter step as an operator type plus an array of operand values, and serves as the
 * data-contract base of FieldCondition. The int indexer returns null when reading past the end and
 * grows the array on writes, so values can be filled by position.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    [KnownType(typeof(FieldCondition))]
    [XmlInclude(typeof(FieldCondition))]
    public class FilterItem
    {
        public FilterItem()
        {
            OperatorType = EFilterType.Unknown;
        }

        public FilterItem(Common.TypeUtils.EFilterType operatorType, object[] values)
        {
            OperatorType = operatorType;
            Values = values;
        }

        /// <summary>
        /// A null value yields a null array, not an array holding one null.
        /// </summary>
        public FilterItem(Common.TypeUtils.EFilterType operatorType, object value)
            : this(operatorType, value != null ? new[] { value } : null)
        { }

        private Common.TypeUtils.EFilterType _operatorType = Common.TypeUtils.EFilterType.Unknown;
        [DataMember]
        public Common.TypeUtils.EFilterType OperatorType
        {
            get { return _operatorType; }
            set { _operatorType = value; }
        }

        private object[] _values;
        [DataMember]
        public object[] Values
        {
            get { return _values; }
            set { _values = value; }
        }

        public object this[int index]
        {
            get
            {
                // A null array or an index past the end returns null, the same result as a stored
                // null.
                if ((_values != null) && (_values.Count() > index))
                {
                    return _values[index];
                }

                return null;
            }
            set
            {
                // Setting index 2 on a null array creates a length-3 array. On a length-1 array it
                // copies the one value into a new length-3 array and leaves index 1 null. A
                // negative index throws.
                if (_values == null)
                {
                    _values = new object[index + 1];
                }
                else if (_values.Count() <= index)
                {
                    var newValues = new object[index + 1];
                    Array.Copy(_values, newValues, _values.Count());
                    _values = newValues;
                }

                _values[index] = value;
            }
        }
    }
}
