using IxbeDor.Insight.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Specifies a filter that is used to filter before a drilldown is performed.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing", Name = "DrillDownFilter")]
    [DebuggerDisplay("{" + nameof(FilterType) + "} {" + nameof(Count) + "} {" + nameof(DrillDown) + ".Key.DimensionId} by {" + nameof(Series) + ".Name}")]
    public sealed class TopBottomFilter :
        IEquatable<TopBottomFilter>
    {
        /// <summary>
        /// One shared empty list serves every filter that has no values, which avoids allocating a
        /// new one each time.
        /// </summary>
        private static readonly ReadOnlyCollection<object> EmptyValues =
            Sequence.EmptyReadOnlyList<object>();

        /// <summary>
        /// Built once per type and covers every member. Values is compared without regard to order,
        /// so the same items listed in a different order count as equal.
        /// </summary>
        private static readonly EqualityComparer<TopBottomFilter> EqualityComparer =
            new ComparerBuilder<TopBottomFilter>().
            AddEquality<DrillDownFilterType>(item => item.FilterType).
            AddEquality<int>                (item => item.Count     ).
            AddEquality<int>                (item => item.StartIndex).
            AddEquality<QueryDrillDown>     (item => item.DrillDown ).
            AddEquality<QuerySeries>        (item => item.Series    ).
            AddEquality<bool>               (item => item.HasValues ).
            AddEqualityUnordered            (item => item.Values    ).ToEqualityComparer();

        /// <summary>
        /// Initializes a new instance of the <see cref="TopBottomFilter"/> class.
        /// </summary>
        /// <param name="type">
        /// The type of the drill-down filtering.
        /// <para>
        /// This argument must either be <see cref="DrillDownFilterType.Top"/>
        /// or <see cref="DrillDownFilterType.Bottom"/>.
        /// </para>
        /// </param>
        /// <param name="drilldown">
        /// The drilldown on to which the drilldown filtering should be applied.
        /// </param>
        /// <param name="series">
        /// The <see cref="QuerySeries"/> whose data values are used to filter
        /// the drilldown.
        /// </param>
        /// <param name="count">
        /// The number of items to filter in to the drilldown.
        /// <para>
        /// Must be a number greater than zero.
        /// </para>
        /// </param>
        /// <param name="startIndex">
        /// The zero-based index of the first item in the drilldown to filter in.
        /// <para>
        /// Must be a number greater or equal to zero.
        /// </para>
        /// </param>
        /// <param name="values">
        /// Optional.
        /// <para>
        /// The values being filtered in to the drilldown or <see langword="null"/>
        /// if the values are unknown.
        /// </para>
        /// </param>
        public TopBottomFilter(DrillDownFilterType type, int count, int startIndex, QueryDrillDown drilldown, QuerySeries series, IEnumerable<object> values) :
            this(type, count, startIndex, drilldown, series, true, values)
        {
        }
        /// <summary>
        /// Validates the arguments in order and throws on the first one that fails. Timed
        /// drill-downs are rejected outright, so this filter applies only to non-timed keys.
        /// </summary>
        public TopBottomFilter(DrillDownFilterType type, int count, int startIndex, QueryDrillDown drilldown, QuerySeries series, bool hasValues = false, IEnumerable<object> values = null)
        {
            if (type != DrillDownFilterType.Top &&
                type != DrillDownFilterType.Bottom)
            {
                throw new ArgumentOutOfRangeException(
                    "type",
                    type,
                    "type != DrillDownFilterType.Top && " +
                    "type != DrillDownFilterType.Bottom");
            }
            if (count <= 0)
            {
                throw new ArgumentOutOfRangeException(
                    "count",
                    count,
                    "count <= 0");
            }
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException(
                    "startIndex",
                    startIndex,
                    "count < 0");
            }
            if (drilldown == null)
            {
                throw new ArgumentNullException("drilldown");
            }
            // Runs after the null check so that drilldown.Key is only read on a non-null
            // drill-down.
            if (drilldown.Key.IsTimed)
            {
                throw new ArgumentException(
                    "drilldown.Key.IsTimed == true",
                    "drilldown");
            }
            if (series == null)
            {
                throw new ArgumentNullException("series");
            }

            FilterType = type;
            DrillDown = drilldown;
            Series = series;
            Count = count;
            StartIndex = startIndex;
            HasValues = hasValues;
            // Values is never null. It is empty unless hasValues is true and values is non-null,
            // and any values passed while hasValues is false are dropped. The input is copied, so
            // later changes to the caller's sequence do not alter this filter.
            Values = HasValues && values != null ?
                     values.ToList().AsReadOnly() :
                     EmptyValues;
        }
        /// <summary>
        /// Gets the type of filtering that will be used by this instance.
        /// </summary>
        [DataMember]
        public DrillDownFilterType FilterType
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the <see cref="QueryDrillDown"/> in the query specification of
        /// <see cref="Series"/> on which the drilldown filtering will be performed.
        /// </summary>
        [DataMember]
        public QueryDrillDown DrillDown
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the <see cref="QuerySeries"/> whose data are used to filter the
        /// drilldown.
        /// </summary>
        /// <value>
        /// Must not be <see langword="null"/>.
        /// </value>
        [DataMember]
        public QuerySeries Series
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the number of values to filter into the drilldown.
        /// </summary>
        /// <value>
        /// Greater than zero.
        /// </value>
        [DataMember]
        public int Count
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the zero-based index of the first item within the drilldown
        /// to filter in.
        /// </summary>
        /// <value>
        /// Greater or equal to zero.
        /// </value>
        [DataMember]
        public int StartIndex
        {
            get;
            private set;
        }
        /// <summary>
        /// Distinguishes values known to be empty (true with no items) from values that are unknown
        /// (false).
        /// </summary>
        [DataMember]
        public bool HasValues
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the values being filtered into the drilldown.
        /// </summary>
        [DataMember]
        public ReadOnlyCollection<object> Values
        {
            get;
            private set;
        }
        /// <summary>
        /// Returns this instance when the same series object is passed, so callers can rely on
        /// reference equality when nothing has changed. The passed series still goes through the
        /// null check in the constructor.
        /// </summary>
        public TopBottomFilter WithSeries(QuerySeries series)
        {
            return ReferenceEquals(series, Series) ?
                   this :
                   new TopBottomFilter(FilterType, Count, StartIndex, DrillDown, series, HasValues, Values);
        }
        /// <summary>
        /// A null startIndex keeps the current start. For example, WithSize(10) on a filter with
        /// count 5 and start 3 gives count 10 and start 3.
        /// </summary>
        public TopBottomFilter WithSize(int count, int? startIndex = null)
        {
            // Returns this instance when neither value changes, so no new object is allocated.
            if (count      == Count &&
                (startIndex ?? StartIndex) == StartIndex)
            {
                return this;
            }

            // The new count and start index are validated again by the constructor.
            return new TopBottomFilter(FilterType, count, startIndex ?? StartIndex, DrillDown, Series, HasValues, Values);
        }
        /// <summary>
        /// Always builds a new filter with HasValues set to true. Passing null gives known but
        /// empty values.
        /// </summary>
        public TopBottomFilter WithValues(IEnumerable<object> values)
        {
            return new TopBottomFilter(FilterType, Count, StartIndex, DrillDown, Series, values);
        }
        public TopBottomFilter WithoutValues()
        {
            // Clears both the flag and the list. A filter that already has no values is returned
            // unchanged.
            return HasValues ?
                   new TopBottomFilter(FilterType, Count, StartIndex, DrillDown, Series, false, null) :
                   this;
        }

        #region IEquatable<TopBottomFilter> Members

        public override bool Equals(object obj)
        {
            // Any obj that is not a TopBottomFilter becomes null, and the comparer then treats it
            // as unequal.
            return Equals(obj as TopBottomFilter);
        }
        public override int GetHashCode()
        {
            return EqualityComparer.GetHashCode(this);
        }
        public bool Equals(TopBottomFilter other)
        {
            return EqualityComparer.Equals(this, other);
        }

        #region Equality members

        public static bool operator ==(TopBottomFilter left, TopBottomFilter right)
        {
            // object.Equals handles nulls and identical references before calling the overridden
            // Equals.
            return object.Equals(left, right);
        }
        public static bool operator !=(TopBottomFilter left, TopBottomFilter right)
        {
            return !(left == right);
        }

        #endregion Equality members

        #endregion IEquatable<TopBottomFilter> Members
    }
}
