/*
 * Models a filter on one dimension: a dimension id, a list of values, and whether those values are
 * included or excluded. DimensionFilterValues groups DimensionFilterValue items, each holding an
 * id plus a display value. A group can also be read as a time filter, with its value ids parsed
 * into intervals and combined. Equality works differently at the two levels: a group compares by
 * dimension id and filter type only, ignoring its values, while a single value compares by id but
 * sorts by display text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.DataService
{
    [DataContract]
    public class DimensionFilterValues
    {
        public DimensionFilterValues()
        {
        }

        public DimensionFilterValues(string dimensionId)
        {
            _dimensionId = dimensionId;
        }

        /// <summary>
        /// A null value leaves the list empty rather than adding a null entry.
        /// </summary>
        public DimensionFilterValues(string dimensionId, DimensionFilterValue dimensionValue)
        {
            _dimensionId = dimensionId;
            if (dimensionValue != null)
            {
                _values.Add(dimensionValue);
            }
        }

        /// <summary>
        /// Elements are appended when the constructor runs, so later changes to the passed sequence
        /// don't reach this list; a null sequence leaves it empty.
        /// </summary>
        public DimensionFilterValues(string dimensionId, IEnumerable<DimensionFilterValue> dimensionValues)
        {
            _dimensionId = dimensionId;
            if (dimensionValues != null)
            {
                _values.AddRange(dimensionValues);
            }
        }

        [DataMember]
        [JsonProperty(PropertyName = "id")]
        public string DimensionId
        {
            get { return _dimensionId; }
            set { _dimensionId = value; }
        }

        [DataMember]
        public List<DimensionFilterValue> Values
        {
            get { return _values; }
            // The setter keeps the given list itself, and GetIds, GetTimeAggregation and
            // ToStringRepresentation all read it, so it must not be null.
            set { _values = value; }
        }
        
        [DataMember]
        public EFilterType FilterType
        {
            get { return _filterType; }
            set { _filterType = value; }
        }

        public IEnumerable<string> GetIds()
        {
            // Select is deferred, so the ids reflect the list at enumeration time, not at call
            // time.
            return _values.Select(value => value.Id);
        }

        public bool IsTimeFilter
        {
            get
            {
                ETimeInterval dimensionInterval;
                // True for the literal "Global DateTime", or when the id parses as an
                // ETimeInterval name or number that appears in Constants.TimeDrillDownIntervals;
                // parsing is case-sensitive.
                return _dimensionId == "Global DateTime" ||
                       Enum.TryParse(_dimensionId, out dimensionInterval) && Constants.TimeDrillDownIntervals.Any(interval => interval == dimensionInterval);
            }
        }

        private string _dimensionId;
        private List<DimensionFilterValue> _values = new List<DimensionFilterValue>();
        /// <summary>
        /// New filters default to including their values.
        /// </summary>
        private EFilterType _filterType = EFilterType.WhereIn;

        public DateTimeInterval GetTimeAggregation()
        {
            // Every value id must parse as a DateTimeInterval; because Select is lazy, parsing
            // happens only when Envelop enumerates the sequence.
            var intervals = _values.Select(value => DateTimeInterval.Parse(value.Id));
            return intervals.Envelop();
        }

        public bool Equals(DimensionFilterValues other)
        {
          if (ReferenceEquals(null, other)) return false;
          // Values are not compared, so two filters on the same dimension and type but with
          // different values are equal; GetHashCode uses the same two fields.
          return String.Equals(_dimensionId, other._dimensionId) && _filterType.Equals(other._filterType);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so an instance of a derived type never equals one
            // of this type.
            if (obj.GetType() != GetType()) return false;
            return Equals((DimensionFilterValues) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Overflow wraps instead of throwing; a null id contributes 0.
                return ((_dimensionId != null ? _dimensionId.GetHashCode() : 0)*397) ^ _filterType.GetHashCode();
            }
        }

        public static bool operator ==(DimensionFilterValues left, DimensionFilterValues right)
        {
            // object.Equals returns true for two nulls and false for one null, and otherwise calls
            // the overridden Equals.
            return Equals(left, right);
        }

        public static bool operator !=(DimensionFilterValues left, DimensionFilterValues right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return _dimensionId;
        }

        public string ToStringRepresentation()
        {
            if (Values.Count == 0)
            {
                return "No filter";
            }
            // Join uses each value's ToString, which is its representation; for values A and B
            // under WhereNotIn the result is "Not in (A,B)".
            var joinedValues = string.Join(",", Values);
            return FilterType == EFilterType.WhereNotIn ? string.Format("Not in ({0})", joinedValues) : joinedValues;
        }
    }

    [DataContract]
    public class DimensionFilterValue : IComparable, IComparable<DimensionFilterValue>
    {
        public DimensionFilterValue()
        {
        }

        public DimensionFilterValue(CellData cell) 
            : this(cell.Id,cell.Value)
        {
        }

        public DimensionFilterValue(DimensionFilterValue value)
            : this(value.Id, value.Value)
        {
        }

        /// <summary>
        /// The id serves as both the key and the displayed text.
        /// </summary>
        public DimensionFilterValue(string id) 
            : this(id,id)
        {
        }

        public DimensionFilterValue(string id, string value)
        {
            _id = id;
            _value = value;
        }

        [DataMember]
        [DisplayName("Id")]
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        [DisplayName("Value")]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public string GetRepresentation()
        {
            // A null or empty Value falls back to Id, and both null gives an empty string; for Id
            // "7" and Value "", the result is "7".
            return !String.IsNullOrEmpty(_value) ? _value : _id ?? String.Empty;
        }

        public bool Equals(DimensionFilterValue other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Only Id counts, so the same id with different display values is equal.
            return Equals(other._id, _id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof (DimensionFilterValue)) return false;
            return Equals((DimensionFilterValue) obj);
        }

        public override int GetHashCode()
        {
            return _id != null ? _id.GetHashCode() : 0;
        }

        public int CompareTo(object obj)
        {
            if (obj is DimensionFilterValue)
            {
                return CompareTo((DimensionFilterValue) obj);
            }
            throw new ArgumentException("Object is not a DimensionFilterValue.", "obj");
        }

        public int CompareTo(DimensionFilterValue other)
        {
            // Ordering uses display text rather than id, so two unequal values with the same Value
            // compare as 0; other must not be null.
            return GetRepresentation().CompareTo(other.GetRepresentation());
        }

        private string _id;
        
        private string _value;

        public override string ToString()
        {
            return GetRepresentation();
        }
    }
}
