/*
 * Holds an immutable set of interval options for a metric: a user-defined range, custom ranges, a
 * moving-average period and a summary type. Instances come only from Create and the With methods,
 * and Create returns the shared Default instance when every value is null or empty. Each With
 * method returns the same instance if its value is unchanged; otherwise it builds a new one
 * through Create, carrying over the other three values. Equality and hashing compare all four
 * values, with custom intervals compared through a shared collection comparer.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
    [System.Serializable]
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class MetricIntervalOptions : System.IEquatable<MetricIntervalOptions>
    {
        #region Construction

        /// <summary>
        /// Used only to build Default, which therefore has every property null.
        /// </summary>
        private MetricIntervalOptions()
        {
        }

        private MetricIntervalOptions(DateTimeRange? interval,
                                      IEnumerable<DateTimeRange> customIntervals,
                                      DateTimePeriod? movingAverage,
                                      ESummaryType? summaryType)
        {
            UserDefinedInterval = interval;
            CustomIntervals = Sequence.ToReadOnlyList(customIntervals);
            MovingAverage = movingAverage;
            SummaryType = summaryType;
        }

        #endregion

        #region Properties

        public static MetricIntervalOptions Default { get; private set;}

        /// <summary>
        /// EmitDefaultValue = false leaves null members out of the serialized data.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DateTimeRange? UserDefinedInterval { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        public ReadOnlyCollection<DateTimeRange> CustomIntervals { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTimePeriod? MovingAverage { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        public ESummaryType? SummaryType { get; private set; }

        #endregion

        #region Methods

        public static MetricIntervalOptions Create(DateTimeRange? interval,
                                                   IReadOnlyCollection<DateTimeRange> customIntervals,
                                                   DateTimePeriod? movingAverage,
                                                   ESummaryType? summaryType)
        {
            // A null or empty custom interval list counts as default, so Create(null, new
            // DateTimeRange[0], null, null) returns Default itself rather than a new object.
            bool valuesAreDefault = interval == null && (customIntervals == null || !customIntervals.Any()) && movingAverage == null && summaryType == null;
            MetricIntervalOptions options = valuesAreDefault ? Default : new MetricIntervalOptions(interval, customIntervals, movingAverage, summaryType);

            return options;
        }

        public MetricIntervalOptions WithUserDefinedInterval(DateTimeRange? interval)
        {
            if (interval == UserDefinedInterval)
            {
                return this;
            }

            // Because the current values pass through Create, clearing the last non-default value
            // yields Default again.
            return Create(interval, CustomIntervals, MovingAverage, SummaryType);
        }

        public MetricIntervalOptions WithCustomIntervals(params DateTimeRange[] intervals)
        {
            // The cast selects the IEnumerable overload; without it, the call would bind back to
            // this params overload and recurse.
            return WithCustomIntervals((IEnumerable<DateTimeRange>)intervals);
        }

        public MetricIntervalOptions WithCustomIntervals(IEnumerable<DateTimeRange> intervals)
        {
            // The input goes through Sequence.ToReadOnlyList before the comparison, so the
            // comparer sees the same collection type that would be stored.
            ReadOnlyCollection<DateTimeRange> customIntervals = Sequence.ToReadOnlyList(intervals);

            if (CustomIntervalsEqualityComparer.Equals(customIntervals, CustomIntervals))
            {
                return this;
            }

            return Create(UserDefinedInterval, customIntervals, MovingAverage, SummaryType);
        }

        public MetricIntervalOptions WithMovingAverage(DateTimePeriod? movingAverage)
        {
            if (movingAverage == MovingAverage)
            {
                return this;
            }

            return Create(UserDefinedInterval, CustomIntervals, movingAverage, SummaryType);
        }

        public MetricIntervalOptions WithSummaryType(ESummaryType? summaryType)
        {
            if (summaryType == SummaryType)
            {
                return this;
            }

            return Create(UserDefinedInterval, CustomIntervals, MovingAverage, summaryType);
        }

        #endregion

        #region System.IEquatable<MetricIntervalOptions> implementation

        public bool Equals(MetricIntervalOptions other)
        {
            bool equals = other != null &&
                          other.UserDefinedInterval == UserDefinedInterval &&
                          CustomIntervalsEqualityComparer.Equals(CustomIntervals, other.CustomIntervals) &&
                          other.MovingAverage == MovingAverage &&
                          other.SummaryType == SummaryType;
            return equals;
        }

        #endregion

        #region overrides

        public override bool Equals(object obj)
        {
            return Equals(obj as MetricIntervalOptions);
        }

        /// <summary>
        /// Null nullable members hash to 0. Each part after the first is passed through
        /// Comparers.RotateRight with a different count before the XOR.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = UserDefinedInterval.GetHashCode() ^
                           Comparers.RotateRight(CustomIntervalsEqualityComparer.GetHashCode(CustomIntervals), 1) ^
                           Comparers.RotateRight(MovingAverage.GetHashCode(), 2) ^
                           Comparers.RotateRight(SummaryType.GetHashCode(), 3);

            return hashCode;
        }

        #endregion

        #region Operators

        public static bool operator ==(MetricIntervalOptions left, MetricIntervalOptions right)
        {
            // The static object.Equals returns true for two nulls and false for a single null
            // before it calls the virtual Equals, so either operand may be null.
            return Equals(left, right);
        }

        public static bool operator !=(MetricIntervalOptions left, MetricIntervalOptions right)
        {
            return !(left == right);
        }

        #endregion

        #region Fields

        private static readonly IEqualityComparer<IReadOnlyCollection<DateTimeRange>> CustomIntervalsEqualityComparer = Comparers.CollectionReadOnly<DateTimeRange>();

        /// <summary>
        /// Static field initializers, including CustomIntervalsEqualityComparer, run before this
        /// body, so the comparer exists before Default is created.
        /// </summary>
        static MetricIntervalOptions()
        {
            Default = new MetricIntervalOptions();
        }

        #endregion
    }
}
