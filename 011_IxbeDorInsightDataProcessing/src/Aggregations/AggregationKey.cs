using System;
using System.Collections.Generic;
using System.Text;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Represents the key identifying an aggregation.
    /// </summary>
    public sealed class AggregationKey : IEquatable<AggregationKey>
    {
        #region constructors

        /// <summary>
        /// Time-aware constructor: delegates the base validation, then checks and assigns the
        /// time-specific parts. The weight is passed on as the field, so the base rule allowing a
        /// field only for First, Last and Average applies to it.
        /// </summary>
        public AggregationKey(AggregationKind aggregation
            , AggregationKind? aggregationByTime
            , DimensionMetadata value = null
            , DimensionMetadata weight = null
            , DimensionMetadata time = null
            , bool isWeightAggregated = false)
            // Delegate
            : this(aggregation, value, weight, constantValue: null, percentile: 0d, isWeightAggregated)
        {
            // Ensure time is specified for time variants of Min/Max.
            if (aggregationByTime == AggregationKind.First || aggregationByTime == AggregationKind.Last)
                if (time == null) { throw new ArgumentNullException(nameof(time)); }

            // Assign Fields
            ByTimeAggregationKind = aggregationByTime;
            // Time is stored even when the by-time kind is neither First nor Last; it still takes
            // part in equality.
            Time = time;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AggregationKey" /> class.
        /// </summary>
        /// <param name="aggregation">
        /// The aggregation.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="field">
        /// The field.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <para><paramref name="value"/> is <c>null</c> while <paramref name="aggregation"/> is not <see cref="AggregationKind.CountAll"/>.</para>
        /// <para>-or-</para>
        /// <para><paramref name="field"/> is <c>null</c> while <paramref name="aggregation"/> is <see cref="AggregationKind.First"/> or <see cref="AggregationKind.Last"/>.</para>
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// <paramref name="field"/> is specified while <paramref name="aggregation"/> is not <see cref="AggregationKind.First"/>, <see cref="AggregationKind.Last"/> nor <see cref="AggregationKind.Average"/>.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// <paramref name="constantValue"/> is specified while <paramref name="aggregation"/> is not <see cref="AggregationKind.Const"/>.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// <paramref name="percentile"/> is specified while <paramref name="aggregation"/> is not <see cref="AggregationKind.Percentile"/>.
        /// </exception>
        public AggregationKey(AggregationKind aggregation
            , DimensionMetadata value = null
            , DimensionMetadata field = null
            , object constantValue = null
            , double percentile = 0d
            , bool isWeightAggregated = false)
        {
            // Validate arguments.
            if (aggregation != AggregationKind.CountAll && value == null) { throw new ArgumentNullException(nameof(value)); }
            // First and Last need a field to order by; without one there is no defined first or
            // last element.
            if (aggregation == AggregationKind.First || aggregation == AggregationKind.Last)
                if (field == null) { throw new ArgumentNullException(nameof(field)); }
            // Average reuses Field as its weight dimension, which is why it is the third kind
            // allowed a field.
            if (aggregation != AggregationKind.First && aggregation != AggregationKind.Last && aggregation != AggregationKind.Average && field != null)
                throw new ArgumentException(String.Format("Field {0} specified for unsupported aggregation {1}.", field, aggregation), nameof(field));
            // A null constant cannot be told apart from "not specified", so Const with a null
            // value passes and is stored as null.
            if (aggregation != AggregationKind.Const && constantValue != null)
                throw new ArgumentException(String.Format("ConstantValue \"{0}\" specified for unsupported aggregation {1}.", constantValue, aggregation), nameof(constantValue));
            // Zero doubles as "no percentile", so Percentile with rank 0 is accepted, and
            // non-percentile keys always carry 0.
            if (aggregation != AggregationKind.Percentile && percentile != 0d)
                throw new ArgumentException(String.Format("PercentileRank \"{0}\" specified for unsupported aggregation {1}.", percentile, aggregation), nameof(percentile));

            // Assign Fields.
            this.AggregationKind = aggregation;
            this.Value = value;
            this.Field = field;
            this.ConstantValue = constantValue;
            this.PercentileRank = percentile;
            this.IsWeightAggregated = isWeightAggregated;
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets attribute <c>Aggreation</c>, the aggreation kind to perform for this dimension.
        /// </summary>
        /// <value>
        /// The aggregation kind.
        /// </value>
        public AggregationKind AggregationKind { get; private set; }

        /// <summary>
        /// Gets if the aggregation was a time based aggregation, the underlying aggregation kind to the time aggregation.
        /// </summary>
        /// <value>
        /// The aggregation kind by time.
        /// </value>
        public AggregationKind? ByTimeAggregationKind { get; private set; }

        /// <summary>
        /// Gets attribute <c>Value</c>, the dimension to differentiate the aggregate calculation by.
        /// </summary>
        /// <value>
        /// The dimension.
        /// </value>
        public DimensionMetadata Value { get; private set; }

        /// <summary>
        /// Gets attribute <c>Field</c>, the sub-dimension to differentiate the aggregate value by.
        /// </summary>
        /// <value>
        /// The sub-dimension.
        /// </value>
        public DimensionMetadata Field { get; private set; }

        /// <summary>
        /// Gets attribute <c>Time</c>, the time dimension to make the aggregate value relative.
        /// </summary>
        /// <value>
        /// The time dimension.
        /// </value>
        public DimensionMetadata Time { get; private set; }

        /// <summary>
        /// Gets attribute <c>ConstantValue</c>, the constant value to map for this aggregation.
        /// </summary>
        /// <value>
        /// The constant value.
        /// </value>
        public object ConstantValue { get; private set; }

        /// <summary>
        /// Gets attribute <c>Percentile</c>, the percentile to determine the aggregate value by.
        /// </summary>
        /// <value>
        /// The percentile.
        /// </value>
        public double PercentileRank { get; private set; }
        
       /// <summary>
        /// Gets attribute <c>WeightAggreated</c>, weather to apply the weighted average or apply a aggregation to the weight dimension.
        /// </summary>
        /// <value>
        /// The weight aggregated.
        /// </value>
        public bool IsWeightAggregated { get; private set; }
        #endregion

        #region methods

        #region static

        /// <summary>
        /// Returns one shared instance. It compares equal to any other plain CountAll key, so
        /// identity is not required for cache hits.
        /// </summary>
        public static AggregationKey CountAll()
        {
            // There is only one CountAll instance.
            return CountAllInstance;
        }

        /// <summary>
        /// Builds a new instance because the by-time kind and time dimension make it differ from
        /// the shared CountAll key.
        /// </summary>
        public static AggregationKey CountAll(AggregationKind? aggregationByTime, DimensionMetadata time)
        {
            // Ensure time is specified for time variants of Min/Max.
            if (aggregationByTime == AggregationKind.First || aggregationByTime == AggregationKind.Last)
                if (time == null) { throw new ArgumentNullException(nameof(time)); }

            // Retrurn aggregation
            return new AggregationKey(AggregationKind.CountAll, aggregationByTime, null, null, time);
        }

        public static AggregationKey Count(DimensionMetadata value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            // Retrurn aggregation
            return new AggregationKey(AggregationKind.Count, value);
        }

        public static AggregationKey Count(DimensionMetadata value, AggregationKind? aggregationByTime, DimensionMetadata time)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            // Ensure time is specified for time variants of Min/Max.
            if (aggregationByTime == AggregationKind.First || aggregationByTime == AggregationKind.Last)
                if (time == null) { throw new ArgumentNullException(nameof(time)); }

            // Retrurn aggregation
            return new AggregationKey(AggregationKind.Count, aggregationByTime, value, time: time);
        }

        public static AggregationKey CountDistinct(DimensionMetadata value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Return aggregation.
            return new AggregationKey(AggregationKind.CountDistinct, value);
        }

        /// <summary>
        /// The order-by dimension is stored in Field and appears as "with ..." in ToString.
        /// </summary>
        public static AggregationKey First(DimensionMetadata value, DimensionMetadata orderBy)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            if (orderBy == null) throw new ArgumentNullException(nameof(orderBy));

            // Return aggregation.
            return new AggregationKey(AggregationKind.First, value, orderBy);
        }

        public static AggregationKey Last(DimensionMetadata value, DimensionMetadata orderBy)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            if (orderBy == null) throw new ArgumentNullException(nameof(orderBy));

            // Return aggregation.
            return new AggregationKey(AggregationKind.Last, value, orderBy);
        }

        /// <summary>
        /// Value is not checked for null; see the constructor rule on constant values.
        /// </summary>
        public static AggregationKey Const(object value)
        {
            // Return aggregation.
            return new AggregationKey(AggregationKind.Const, constantValue: value);
        }
        
        public static AggregationKey Range(DimensionMetadata value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Return aggregation.
            return new AggregationKey(AggregationKind.Range, value);
        }

        public static AggregationKey Min(DimensionMetadata value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Return aggregation.
            return new AggregationKey(AggregationKind.Min, value);
        }

        /// <summary>
        /// With both optional arguments omitted this produces a key equal to the one from
        /// Min(value).
        /// </summary>
        public static AggregationKey Min(DimensionMetadata value, AggregationKind? aggregationByTime = null, DimensionMetadata time = null)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // Ensure time is specified for time variants of Min/Max.
            if (aggregationByTime == AggregationKind.First || aggregationByTime == AggregationKind.Last)
                if (time == null) { throw new ArgumentNullException(nameof(time)); }

            // Return aggregation.
            return new AggregationKey(AggregationKind.Min, aggregationByTime, value, time: time);
        }

        public static AggregationKey Max(DimensionMetadata value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Return aggregation.
            return new AggregationKey(AggregationKind.Max, value);
        }

        public static AggregationKey Max(DimensionMetadata value, AggregationKind? aggregationByTime, DimensionMetadata time)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // Ensure time is specified for time variants of Min/Max.
            if (aggregationByTime == AggregationKind.First || aggregationByTime == AggregationKind.Last)
                if (time == null) { throw new ArgumentNullException(nameof(time)); }

            // Return aggregation.
            return new AggregationKey(AggregationKind.Max, aggregationByTime, value, time: time);
        }

        public static AggregationKey Percentile(DimensionMetadata value, double percentile)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Return aggregation.
            return new AggregationKey(AggregationKind.Percentile, value, percentile: percentile);
        }

        public static AggregationKey Sum(DimensionMetadata value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Return aggregation.
            return new AggregationKey(AggregationKind.Sum, value);
        }

        public static AggregationKey Sum(DimensionMetadata value, AggregationKind? aggregationByTime, DimensionMetadata time)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // Ensure time is specified for time variants of Min/Max.
            if (aggregationByTime == AggregationKind.First || aggregationByTime == AggregationKind.Last)
                if (time == null) { throw new ArgumentNullException(nameof(time)); }

            // Return aggregation.
            return new AggregationKey(AggregationKind.Sum, aggregationByTime, value, time: time);
        }

        public static AggregationKey Spread(DimensionMetadata value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Return aggregation.
            return new AggregationKey(AggregationKind.Spread, value);
        }

        /// <summary>
        /// Weight becomes Field, so Average(v, w) and Average(v, w, true) are different keys.
        /// </summary>
        public static AggregationKey Average(DimensionMetadata value, DimensionMetadata weight = null, bool isWeightAggregated = false)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Return aggregation.
            return new AggregationKey(AggregationKind.Average, value, weight, null, 0d, isWeightAggregated);
        }

        public static AggregationKey Average(DimensionMetadata value, DimensionMetadata weight, AggregationKind? aggregationByTime, DimensionMetadata time, bool isWeightAggregated = false)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // Ensure time is specified for time variants of Min/Max.
            if (aggregationByTime == AggregationKind.First || aggregationByTime == AggregationKind.Last)
                if (time == null) { throw new ArgumentNullException(nameof(time)); }

            // Return aggregation.
            return new AggregationKey(AggregationKind.Average, aggregationByTime, value, weight, time, isWeightAggregated);
        }

        public static AggregationKey StdDev(DimensionMetadata value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Return aggregation.
            return new AggregationKey(AggregationKind.StdDev, value);
        }
        
        public static AggregationKey Median(DimensionMetadata value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Return aggregation.
            return new AggregationKey(AggregationKind.Median, value);
        }

        #endregion

        #region object

        /// <summary>
        /// Used in log output. Example: a Percentile key with rank 0.9 renders as "Percentile =
        /// 90.00 % by &lt;key&gt; : &lt;type&gt;", with the percent format depending on the current
        /// culture.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();

            // Append unit.
            builder.Append(this.AggregationKind.ToString());
            switch (this.AggregationKind)
            {
                // Const and Percentile carry extra data that distinguishes keys, so it is appended
                // to the text.
                case AggregationKind.Const: builder.Append(" = ").Append(this.ConstantValue != null ? this.ConstantValue.ToString() : "<Null>"); break;
                case AggregationKind.Percentile: builder.Append(" = ").Append(this.PercentileRank.ToString("P")); break;
            }

            // Append aggregationBy if evaluated.
            if (this.ByTimeAggregationKind != null)
            {
                // This repeats AggregationKind, not ByTimeAggregationKind, inside the parentheses.
                builder.Append(" (").Append(this.AggregationKind.ToString());
                // The time dimension is only printed for First and Last by-time kinds, although it
                // may be set for others.
                if (this.ByTimeAggregationKind == AggregationKind.First || this.ByTimeAggregationKind == AggregationKind.Last)
                {
                    if (this.Time != null)
                    {
                        builder.AppendFormat(" by {0} : {1}", this.Time.Key, this.Time.Type);
                    }
                }
                builder.Append(')');
            }

            // Append dimension.
            if(this.Value != null)
            {
                builder.AppendFormat(" by {0} : {1}", this.Value.Key, this.Value.Type);
            }

            // Append sub-dimension(s).
            if (this.Field != null)
            {
                builder.AppendFormat(" with {0} : {1}", this.Field.Key, this.Field.Type);
            }

            // Return value.
            return builder.ToString();
        }

        #endregion

        #region IEquatable<AggregationKey>

        /// <summary>
        /// A non-AggregationKey argument becomes null and goes through the comparer.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as AggregationKey);
        }

        /// <summary>
        /// Must stay consistent with Equals, since both use the same comparer, because the
        /// memoization cache relies on hashing.
        /// </summary>
        public override int GetHashCode()
        {
            return EqualityComparer.GetHashCode(this);
        }

        public bool Equals(AggregationKey other)
        {
            return EqualityComparer.Equals(this, other);
        }

        #endregion

        #region Comparissons

        public static bool operator ==(AggregationKey left, AggregationKey right)
        {
            // Object.Equals handles null on either side before calling the overridden Equals, so
            // "key == null" does not recurse.
            return Object.Equals(left, right);
        }

        public static bool operator !=(AggregationKey left, AggregationKey right)
        {
            return !(left == right);
        }

        #endregion

        #endregion

        #region fields

        /// <summary>
        /// Dimensions compare by Key and Type only, so two distinct metadata objects with the same
        /// key and type make equal aggregation keys.
        /// </summary>
        private static readonly IEqualityComparer<DimensionMetadata> DimensionKeyAndTypeEqualityComparer = Comparers.Create((DimensionMetadata dimension) =>
        {
            return dimension != null
                ? Tuple.Create(dimension.Key, dimension.Type)
                : null;
        });

        /// <summary>
        /// Every property a constructor can set is listed here. A new key property must be added
        /// too, or different aggregations would share a cache entry.
        /// </summary>
        private static readonly IEqualityComparer<AggregationKey> EqualityComparer = new ComparerBuilder<AggregationKey>()
            .AddEquality(item => item.AggregationKind)
            .AddEquality(item => item.ByTimeAggregationKind)
            .AddEquality(item => item.Value, DimensionKeyAndTypeEqualityComparer)
            .AddEquality(item => item.Field, DimensionKeyAndTypeEqualityComparer)
            .AddEquality(item => item.Time, DimensionKeyAndTypeEqualityComparer)
            .AddEquality(item => item.ConstantValue)
            .AddEquality(item => item.PercentileRank)
            .AddEquality(item => item.IsWeightAggregated)
            .ToEqualityComparer();

        /// <summary>
        /// Static initialization runs the CountAll constructor path, which needs no value
        /// dimension.
        /// </summary>
        private static readonly AggregationKey CountAllInstance = new AggregationKey(AggregationKind.CountAll);
        #endregion
    }
}
