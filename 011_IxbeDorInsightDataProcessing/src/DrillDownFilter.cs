/*
 * Describes one drill-down filter as an immutable value: a filter type, a positive count, a
 * drill-down column, an ordering aggregation and an optional list of values. The constructors
 * check and store every part. WithDrillDown and WithValues build modified copies rather than
 * changing an instance. Equality and hashing use only the filter type, count, drill-down and
 * order-by. Two filters that differ only in HasValues or Values are therefore equal and hash
 * alike.
 */
namespace IxbeDor.Insight.DataProcessing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.Diagnostics;

    using IxbeDor.Insight.Common;

    /// <summary>
    /// Every property has a private setter that only the constructor assigns, so an instance does
    /// not change after construction.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{FilterType} {Count} {DrillDown.Name} by {OrderBy.Name}")]
    public sealed class DrillDownFilter : IEquatable<DrillDownFilter>
    {
        #region Constants

        /// <summary>
        /// Shared by Equals and GetHashCode so both judge DrillDown the same way.
        /// </summary>
        private static readonly IEqualityComparer<ColumnScopeDrillDown> DrillDownComparer = ReaderParametersComparers.ColumnScopeDrillDown;

        /// <summary>
        /// Shared by Equals and GetHashCode so both judge OrderBy the same way.
        /// </summary>
        private static readonly IEqualityComparer<ColumnAggregation>    OrderByComparer   = ReaderParametersComparers.ColumnAggregation;

        /// <summary>
        /// One empty list shared by every filter that keeps no values, so those filters allocate no
        /// list of their own.
        /// </summary>
        private static readonly ReadOnlyCollection<object>              EmptyValues       = new ReadOnlyCollection<object>(new object[0]);

        #endregion
        #region Constructors
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count"/> is less than or equal to zero.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="drilldown"/> is null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="orderBy"/> is null.</exception>
        /// <seealso cref="WithDrillDown"/>
        /// <seealso cref="WithValues"/>
        public DrillDownFilter(DrillDownFilterType filterType, int count, ColumnScopeDrillDown drilldown, ColumnAggregation orderBy,
                               IEnumerable<object> values)
            : this(filterType, count, drilldown, orderBy, true, values) { }

        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count"/> is less than or equal to zero.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="drilldown"/> is null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="orderBy"/> is null.</exception>
        /// <seealso cref="WithDrillDown"/>
        /// <seealso cref="WithValues"/>
        /// <seealso cref="HasValues"/>
        public DrillDownFilter(DrillDownFilterType filterType, int count, ColumnScopeDrillDown drilldown, ColumnAggregation orderBy,
                               bool hasValues = false, IEnumerable<object> values = null)
        {
            // Count must be at least 1; a count of 0 or -5 throws before any property is set.
            if (count <= 0) { throw new ArgumentOutOfRangeException(nameof(count), count, nameof(count) + " <= 0"); }

            if (drilldown   == null)        { throw new ArgumentNullException(nameof(drilldown)); }
            if (orderBy     == null)        { throw new ArgumentNullException(nameof(orderBy)); }
            
            this.FilterType = filterType;
            this.Count      = count;
            this.DrillDown  = drilldown;
            this.OrderBy    = orderBy;
            this.HasValues  = hasValues;
            // The values are copied into a new read-only list here, so later changes to the
            // caller's sequence are not seen. When hasValues is false the given values are
            // dropped, and a null sequence with hasValues true also yields the shared empty list.
            this.Values     = this.HasValues && values != null ? values.ToList().AsReadOnly() : EmptyValues;
        }
        #endregion
        #region Operators: Equality

        public static bool operator ==(DrillDownFilter left, DrillDownFilter right)
        {
            // object.Equals returns true for two nulls and false for one null before it calls the
            // Equals override, so a null operand is never dereferenced.
            return Equals(left, right);
        }

        public static bool operator !=(DrillDownFilter left, DrillDownFilter right)
        {
            return !(left == right);
        }

        #endregion
        #region Properties

        public DrillDownFilterType FilterType { get; private set; }

        public int          Count       { get; private set; }

        public ColumnScopeDrillDown DrillDown   { get; private set; }

        public ColumnAggregation    OrderBy     { get; private set; }

        public bool                 HasValues   { get; private set; }

        public ReadOnlyCollection<object> Values { get; private set; }

        #endregion
        #region Methods
        /// <exception cref="ArgumentNullException"><paramref name="drilldown"/> is null.</exception>
        public DrillDownFilter WithDrillDown(ColumnScopeDrillDown drilldown)
        {
            if (drilldown == null)                  { throw new ArgumentNullException(nameof(drilldown)); }
            // Reference check only; an equal but distinct drill-down still builds a new filter.
            if ((object) drilldown == this.DrillDown)   { return this; }

            // HasValues and the current Values carry over, and the constructor copies Values into
            // a fresh list.
            return new DrillDownFilter(this.FilterType, this.Count, drilldown, this.OrderBy, this.HasValues, Values);
        }

        public DrillDownFilter WithValues(IEnumerable<object> values)
        {
            // Goes through the values constructor, so the result always has HasValues true, even
            // when values is null and Values ends up empty.
            return new DrillDownFilter(this.FilterType, this.Count, this.DrillDown, this.OrderBy, values);
        }

        #endregion
        #region Methods: Overrides

        public override bool Equals(object obj) => this.Equals(obj as DrillDownFilter);

        public override int GetHashCode()
        {
            // Combines the same four parts that Equals compares, each passed through
            // Comparers.RotateRight with its own amount from 0 to 3 and joined by XOR; Values is
            // left out, as in Equals.
            return Comparers.RotateRight(this.FilterType.GetHashCode(), 0) ^
                   Comparers.RotateRight(this.Count, 1) ^
                   Comparers.RotateRight(DrillDownComparer.GetHashCode(this.DrillDown), 2) ^
                   Comparers.RotateRight(OrderByComparer.GetHashCode(this.OrderBy), 3);
        }

        #endregion
        #region Methods: IEquatable

        public bool Equals(DrillDownFilter other)
        {
            // The other != null test goes through operator !=, which reaches object.Equals(other,
            // null) and returns without calling back into this method.
            return other != null &&
                other.FilterType == this.FilterType &&
                other.Count == this.Count &&
                DrillDownComparer.Equals(other.DrillDown, this.DrillDown) &&
                OrderByComparer.Equals(other.OrderBy, this.OrderBy);
        }

        #endregion
    }
}
