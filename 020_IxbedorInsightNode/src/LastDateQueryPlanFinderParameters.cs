using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.Common;

namespace Ixbedor.Insight.Node
{
    /// <summary>
    /// Schema for searching 'LastDate' query plans.
    /// </summary>
    internal class LastDateQueryPlanFinderParameters : IPlanFinderParameters
    {
        #region Constructors

        /// <summary>
        /// Filters are copied into read-only sets, so later changes to the caller's sequences do
        /// not affect matching or equality. A duplicate filter key makes ToDictionary throw
        /// ArgumentException. Duplicate values under one key collapse into one entry.
        /// </summary>
        private LastDateQueryPlanFinderParameters(ObjectSource objectSource, IEnumerable<KeyValuePair<string, IEnumerable<FilterValue>>> filters)
        {
            if (objectSource == null)
            {
                throw new ArgumentNullException("objectSource");
            }

            if (filters == null)
            {
                throw new ArgumentNullException("filters");
            }

            ObjectSource = objectSource;
            // A null comparer means the default equality of FilterValue decides which values count
            // as duplicates. The same comparer rule is used by FiltersComparer below.
            Filters = filters
                .ToDictionary(
                item => item.Key,
                item => item.Value
                    .ToHashSet(null)
                    .AsReadOnly())
                    .AsReadOnly();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets source.
        /// </summary>
        public ObjectSource ObjectSource { get; }

        /// <summary>
        /// Gets filters.
        /// </summary>
        public ReadOnlyDictionary<string, ReadOnlyHashSet<FilterValue>> Filters { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Creates <see cref="LastDateQueryPlanFinderParameters"/> for <see cref="ObjectWithTimeDimensionSelectionQuery"/>.
        /// </summary>
        /// <param name="metadataService"><see cref="MetadataService"/>.</param>
        /// <param name="sourceId">Source identifier.</param>
        /// <param name="objectId">Object identifier.</param>
        /// <param name="userFilters">Object user filters.</param>
        /// <returns><see cref="LastDateQueryPlanFinderParameters"/>.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Method is easy to understand.")]
        public static LastDateQueryPlanFinderParameters Create(
            MetadataService metadataService,
            SourceId sourceId,
            ObjectId objectId,
            UserFilterValues userFilters)
        {
            if (metadataService == null)
            {
                throw new ArgumentNullException("metadataService");
            }

            var objectSource = new ObjectSource(sourceId, objectId);
            // Only user filters are taken into account. A last-date query has no drill-downs,
            // series or time interval that could narrow the plan choice.
            var filters = PlanFinderHelper.GetUserFilters(metadataService.GetMetadata(sourceId, objectId), userFilters);

            return new LastDateQueryPlanFinderParameters(objectSource, filters);
        }

        /// <summary>
        /// Analyzes plan.
        /// </summary>
        /// <param name="plan"><see cref="PlanFinderPlan"/>.</param>
        /// <returns><see cref="PlanFinderResult"/>.</returns>
        public PlanFinderResult AnalyzePlan(PlanFinderPlan plan)
        {
            if (plan == null)
            {
                throw new ArgumentNullException("plan");
            }

            // The log is read only when a check fails. A successful result gets no failure
            // details.
            var log = new LogBuilder();
            // An appropriate plan gets the default rating of zeros. A rejected plan carries the
            // log text and -1 ratings from the failure constructor.
            return IsPlanAppropriate(plan.ObjectPlan, log)
                ? new PlanFinderResult(plan)
                : new PlanFinderResult(plan, log.ToString());
        }

        /// <summary>
        /// Returns a value indicating whether object plan is appropriate using time, dimensions and filters.
        /// </summary>
        /// <param name="objectPlan"><see cref="ObjectPlan"/>.</param>
        /// <param name="log"><see cref="LogBuilder"/>.</param>
        /// <returns><b>True</b> if plan is appropriate, otherwise, <b>false</b>.</returns>
        private bool IsPlanAppropriate(ObjectPlan objectPlan, LogBuilder log)
        {
            // The checks short-circuit in this order, so the log holds only the reason from the
            // first failing check. Cheaper or more specific checks should stay first if the log is
            // to name them.
            return IsAppropriateByTime(objectPlan, log)
                && PlanFinderHelper.IsAppropriateByDimensions(objectPlan, Filters.Keys, log)
                && PlanFinderHelper.IsAppropriateByFilters(objectPlan, Filters, log);
        }

        /// <summary>
        /// A last date can only be found in a plan whose date range is open on the right. A plan
        /// with a closed right bound may not hold the newest data.
        /// </summary>
        private bool IsAppropriateByTime(ObjectPlan objectPlan, LogBuilder log)
        {
            if (objectPlan == null)
            {
                throw new ArgumentNullException("objectPlan");
            }

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            if (!objectPlan.DateRange.IsRightInfinity)
            {
                // The message is written only on rejection. The returned value below repeats the
                // same test, so the log and the result always agree.
                log.AppendFormat("To calculate last date query right bound of the plan should be Infinity. Plan date range = [{0}].", objectPlan.DateRange);
            }

            return objectPlan.DateRange.IsRightInfinity;
        }

        /// <summary>
        /// Returns value indicating whether specified object is equal to this instance.
        /// </summary>
        /// <param name="obj">Object to compare.</param>
        /// <returns><b>True</b> if specified object is equal, otherwise, <b>false</b>.</returns>
        public override bool Equals(object obj)
        {
            // A null obj, or an object of another type, becomes null after the cast, and the
            // comparer then decides the result.
            return EqualityComparer.Equals(this, obj as LastDateQueryPlanFinderParameters);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            return EqualityComparer.GetHashCode(this);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">Object to compare.</param>
        /// <returns><b>True</b> if specified object is equal, otherwise, <b>false</b>.</returns>
        public bool Equals(IPlanFinderParameters other)
        {
            var otherCasted = other as LastDateQueryPlanFinderParameters;
            // Parameters of another concrete type are never equal, even when they share the same
            // source and filters.
            return otherCasted != null && EqualityComparer.Equals(this, otherCasted);
        }

        #endregion

        #region Static

        /// <summary>
        /// Null comparers fall back to the default equality. Filter values are compared as sets, so
        /// the order of values within a key does not affect equality.
        /// </summary>
        private static readonly IEqualityComparer<ReadOnlyDictionary<string, ReadOnlyHashSet<FilterValue>>> FiltersComparer = Comparers.DictionaryReadOnly<string, ReadOnlyHashSet<FilterValue>>((IEqualityComparer<string>)null, Comparers.Set((IEqualityComparer<FilterValue>)null));

        /// <summary>
        /// Equality and the hash code rest only on ObjectSource and Filters. Any new property that
        /// changes plan matching must be added here as well.
        /// </summary>
        private static readonly EqualityComparer<LastDateQueryPlanFinderParameters> EqualityComparer =
            new ComparerBuilder<LastDateQueryPlanFinderParameters>()
            .AddEquality(item => item.ObjectSource)
            .AddEquality(item => item.Filters, FiltersComparer)
            .ToEqualityComparer();

        #endregion
    }
}
