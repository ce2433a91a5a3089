/*
 * Decides whether a storage plan can serve a request, and rates the plans that can. The request is
 * described by an object source, a time interval, drilldowns, dimensions and filters. AnalyzePlan
 * runs the time, dimension, filter and subclass checks in that order and stops at the first
 * failure. That failure's text, written into a shared LogBuilder, becomes the failed result's
 * reason. A passing plan gets a rating for its leading indexed drilldown dimensions and another
 * for its drilldown dimensions' value counts. Equality and hashing combine the shared fields,
 * compared as sets, with the subclass's EqualsCore and GetHashCodeCore.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
    internal abstract class PlanFinderParameters : IPlanFinderParameters, IEquatable<IPlanFinderParameters>
    {
        /// <summary>
        /// Called last, only after the time, dimension and filter checks have all passed; anything
        /// it appends to log becomes the failure reason.
        /// </summary>
        protected abstract bool IsPlanAppropriateCore(PlanFinderPlan plan, LogBuilder log);

        protected abstract bool EqualsCore(PlanFinderParameters other);

        protected abstract int GetHashCodeCore();

        protected PlanFinderParameters(ObjectSource objectSource, DateTimeRange timeInterval, IEnumerable<string> drilldowns, IEnumerable<string> dimensions,
            IEnumerable<KeyValuePair<string, IEnumerable<FilterValue>>> filters)
        {
            // Null collections are rejected, but empty ones are accepted and mean no drilldowns,
            // dimensions or filters.
            if (objectSource == null) throw new ArgumentNullException(nameof(objectSource));
            if (drilldowns == null) throw new ArgumentNullException(nameof(drilldowns));
            if (dimensions == null) throw new ArgumentNullException(nameof(dimensions));
            if (filters == null) throw new ArgumentNullException(nameof(filters));

            ObjectSource = objectSource;
            TimeInterval = timeInterval;
            // Copying into new hash sets drops duplicate names, so later changes to the caller's
            // sequences do not affect these parameters.
            DrillDowns = drilldowns.ToHashSet().AsReadOnly();
            Dimensions = dimensions.ToHashSet().AsReadOnly();
            // ToDictionary throws if two filters share a key; each filter's values are
            // deduplicated into a set.
            Filters = filters.ToDictionary(item => item.Key, item => item.Value.ToHashSet().AsReadOnly()).AsReadOnly();
        }

        public ObjectSource ObjectSource { get; }

        /// <summary>
        /// Required data time interval. Finder will accept only those ObjectPlan who has DateRange equal or wider.
        /// </summary>
        public DateTimeRange TimeInterval { get; }

        /// <summary>
        /// Used dimensions in drilldown only queries.
        /// If empty - no drilldowns are requested.
        /// </summary>
        public ReadOnlyHashSet<string> DrillDowns { get; }

        /// <summary>
        /// Dimensions list which QueryPlan should have. Could be empty.
        /// </summary>
        public ReadOnlyHashSet<string> Dimensions { get; }

        /// <summary>
        /// Filters that should be thrown by storage.
        /// </summary>
        public ReadOnlyDictionary<string, ReadOnlyHashSet<FilterValue>> Filters { get; }

        /// <summary>
        /// Analyzes specified plan.
        /// Uses Dimensions to check dimensions-based appropriation.
        /// Uses Filters to check filters-based appropriation.
        /// </summary>
        public PlanFinderResult AnalyzePlan(PlanFinderPlan plan)
        {
            if (plan == null)
                throw new ArgumentNullException("plan");

            // Only the first failing check gets to write here, because the checks after it are
            // skipped.
            var log = new LogBuilder();

            if (IsPlanAppropriate(plan, log))
            {
                var objectPlan = plan.ObjectPlan;

                var dimensionIndexRating = DimensionIndexRating(objectPlan);
                double filterOrderRating = FilterOrderRating(objectPlan);

                return new PlanFinderResult(plan, filterOrderRating, dimensionIndexRating);
            }
            return new PlanFinderResult(plan, log.ToString());
        }

        /// <summary>
        /// Checks if specified plan is appropriate with all predefined parameters of finder.
        /// </summary>
        private bool IsPlanAppropriate(PlanFinderPlan plan, LogBuilder log)
        {
            if (plan == null)
                throw new ArgumentNullException("plan");

            var objectPlan = plan.ObjectPlan;

            // The && chain short-circuits, so the cheaper shared checks run before the subclass
            // check, and the first false result ends evaluation.
            return IsAppropriateByTimeInterval(objectPlan, log)
                && PlanFinderHelper.IsAppropriateByDimensions(objectPlan, Dimensions, log)
                && PlanFinderHelper.IsAppropriateByFilters(objectPlan, Filters, log)
                && IsPlanAppropriateCore(plan, log);
        }

        /// <summary>
        /// Counts how many of the plan's leading dimensions, in index order, are drilldowns,
        /// stopping at the first one that is not. For example, with DrillDowns {a, c}, plan
        /// dimensions [a, b, c] and IndexingDepth 3, the limit is min(3, 2) = 2. At i = 0, a
        /// matches and the count becomes 1; at i = 1, b misses and the loop stops, giving 1.
        /// </summary>
        private int DimensionIndexRating(ObjectPlan objectPlan)
        {
            if (DrillDowns.Count == 0)
                return 0;

            var dimensionsCount = Math.Min(objectPlan.IndexingDepth, DrillDowns.Count);
            var result = 0;
            for (var i = 0; i < dimensionsCount; i++)
            {
                if (!DrillDowns.Contains(objectPlan.Dimensions[i].Key))
                    break;

                result++;
            }

            return result;
        }

        /// <summary>
        /// Sums 1/n over the drilldown dimensions the plan has, where n is the number of values the
        /// plan holds for that dimension. Drilldowns with 4 and 2 values give 0.25 + 0.5 = 0.75.
        /// Absent dimensions and dimensions with zero values add nothing, which also avoids
        /// dividing by zero.
        /// </summary>
        private double FilterOrderRating(ObjectPlan objectPlan)
        {
            return DrillDowns
                .Select(dimensionId => new
                {
                    dimensionId,
                    dimensionPlan = objectPlan.Dimensions.GetItemOrDefault(dimensionId)
                })
                .Where(a => a.dimensionPlan != null)
                .Select(a => new
                {
                    a.dimensionPlan,
                    filtersCount = a.dimensionPlan.Values.Count
                })
                .Where(a => a.filtersCount > 0)
                .Select(a => 1.0 / a.filtersCount)
                .Sum();
        }

        private bool IsAppropriateByTimeInterval(ObjectPlan objectPlan, LogBuilder log)
        {
            if (objectPlan == null)
                throw new ArgumentNullException(nameof(objectPlan));
            if (log == null)
                throw new ArgumentNullException(nameof(log));

            // The plan's own range must cover the whole requested interval; otherwise both ranges
            // are logged as the reason.
            if (!objectPlan.DateRange.Includes(TimeInterval))
            {
                log.AppendFormat("Requested time interval = [{0}], Object plan time interval = [{1}].", TimeInterval, objectPlan.DateRange);
                return false;
            }
            return true;
        }

        #region Standard methods implementation

        public override bool Equals(object obj)
        {
            return Equals(obj as IPlanFinderParameters);
        }

        public override int GetHashCode()
        {
            // XOR merges the shared-field hash with the subclass hash, matching Equals, which
            // requires both parts to be equal.
            return EqualityComparer.GetHashCode(this) ^ GetHashCodeCore();
        }

        public bool Equals(IPlanFinderParameters other)
        {
            // Any IPlanFinderParameters that is not a PlanFinderParameters compares unequal.
            var p = other as PlanFinderParameters;
            return p != null && EqualityComparer.Equals(this, p) && EqualsCore(p);
        }

        /// <summary>
        /// Filter dictionaries are compared with their value sets compared as sets, so the order of
        /// filter values does not matter.
        /// </summary>
        private static readonly IEqualityComparer<ReadOnlyDictionary<string, ReadOnlyHashSet<FilterValue>>> FiltersComparer = Comparers.DictionaryReadOnly<string, ReadOnlyHashSet<FilterValue>>(null, Comparers.Set<FilterValue>());

        /// <summary>
        /// DrillDowns and Dimensions are compared as sets, so two parameter objects listing the
        /// same names in a different order are equal.
        /// </summary>
        private static readonly EqualityComparer<PlanFinderParameters> EqualityComparer = new ComparerBuilder<PlanFinderParameters>()
            .AddEquality(item => item.ObjectSource)
            .AddEquality(item => item.TimeInterval)
            .AddEquality(item => item.DrillDowns, Comparers.Set<string>())
            .AddEquality(item => item.Dimensions, Comparers.Set<string>())
            .AddEquality(item => item.Filters, FiltersComparer)
            .ToEqualityComparer();

        #endregion 
    }
}
