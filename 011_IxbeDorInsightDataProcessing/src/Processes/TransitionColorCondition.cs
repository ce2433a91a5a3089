/*
 * Stores a color rule for transitions: a filter on a duration, the time statistic it applies to
 * and the color to use. Instances come only from Create or from data-contract deserialization,
 * since the constructor and setters are private. IsSatisfy tests one statistic value against the
 * filter. The static comparer treats two rules as equal when filter, kind and color all match.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DBCore;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class TransitionColorCondition
    {
        [NotNull]
        public static EqualityComparer<TransitionColorCondition> EqualityComparer { get; } = new ComparerBuilder<TransitionColorCondition>()
            .AddEquality(item => item.Filter)
            .AddEquality(item => item.TimeStatisticsKind)
            .AddEquality(item => item.Color)
            .ToEqualityComparer()
            ;

        [DataMember]
        public FilterValue Filter { get; private set; }

        [DataMember]
        public TimeStatisticsKind TimeStatisticsKind { get; private set; }

        [DataMember]
        public string Color { get; private set; }

        private TransitionColorCondition() { }

        public static TransitionColorCondition Create(EFilterType filterType, TimeSpan value1, TimeSpan? value2, TimeStatisticsKind timeStatisticsKind, string color)
        {
            // With value2, the filter is built from both values; otherwise it is built from value1
            // alone, and filterType decides how they are compared.
            var filterValue = value2.HasValue ? new FilterValue(filterType, value1, value2.Value) : new FilterValue(filterType, value1);
            return new TransitionColorCondition {Filter = filterValue, TimeStatisticsKind = timeStatisticsKind, Color = color};
        }

        /// <summary>
        /// A null value returns false without consulting Filter.
        /// </summary>
        public bool IsSatisfy(TimeSpan? value)
            => value.HasValue && Filter.IsSatisfy(value.Value, EDatabaseType.Unknown_Database, null);

        public override string ToString()
            => new LogBuilder()
                .Value(nameof(this.Filter), this.Filter)
                .Value(nameof(this.TimeStatisticsKind), this.TimeStatisticsKind)
                .Value(nameof(this.Color), this.Color)
                .ToString()
                ;
    }
}
