/*
 * Builds the plan-search parameters for an object query and decides whether a candidate plan can
 * serve it. Create reads the query parameters and the object metadata, merges drill-down
 * dimensions, the drill-down filter field, record series names, custom linked fields and user
 * filter keys into one field list for the base class, and keeps the depended processes that have
 * no custom filter links as RequestedProceses. IsPlanAppropriateCore checks the time dimension
 * first, then the linked processes, and appends the reason for a rejection to the log. Equality
 * covers the four fields this class adds, through the static comparer plugged into the base
 * class's EqualsCore and GetHashCodeCore hooks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.Common;

namespace Ixbedor.Insight.Node
{
    /// <summary>
    /// Schema for searching 'ObjectQuery' query plans.
    /// </summary>
    internal class ObjectQueryPlanFinderParameters : PlanFinderParameters
    {
        #region Constructors

        private ObjectQueryPlanFinderParameters(
            ObjectSource objectSource,
            DateTimeRange timeInterval,
            IEnumerable<string> drillDowns,
            IEnumerable<string> dimensions,
            IEnumerable<KeyValuePair<string, IEnumerable<FilterValue>>> allFilters,
            bool isRecord,
            string defaultTime,
            string timeDimensionId,
            IEnumerable<ObjectId> requestedProceses)
            : base(objectSource, timeInterval, drillDowns, dimensions, allFilters)
        {
            // A null collection is rejected, but an empty one is allowed and means the plan need
            // not link any process.
            if (requestedProceses == null)
            {
                throw new ArgumentNullException("requestedProceses");
            }

            IsRecord = isRecord;
            DefaultTime = defaultTime;
            TimeDimensionId = timeDimensionId;
            // Copying into a hash set collapses duplicate IDs; equality then compares this set
            // without regard to order.
            RequestedProceses = requestedProceses.ToHashSet().AsReadOnly();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether query is a record query.
        /// </summary>
        public bool IsRecord { get; }

        /// <summary>
        /// Gets default time.
        /// </summary>
        public string DefaultTime { get; }

        /// <summary>
        /// Gets time dimension ID.
        /// </summary>
        public string TimeDimensionId { get; }

        /// <summary>
        /// Gets required processes.
        /// </summary>
        public ReadOnlyHashSet<ObjectId> RequestedProceses { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Creates <see cref="ObjectQueryPlanFinderParameters"/> for <see cref="ObjectQuery"/>.
        /// </summary>
        /// <param name="metadataService"><see cref="MetadataService"/>.</param>
        /// <param name="parameters"><see cref="ObjectQueryParameters"/>.</param>
        /// <returns><see cref="ObjectQueryPlanFinderParameters"/>.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Method is easy to understand.")]
        public static ObjectQueryPlanFinderParameters Create(
            MetadataService metadataService,
            ObjectQueryParameters parameters)
        {
            if (metadataService == null)
            {
                throw new ArgumentNullException("metadataService");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            // ObjectSource needs a concrete object ID, so a query without one cannot be searched
            // for.
            if (!parameters.ObjectId.HasValue)
            {
                throw new ArgumentException("parameters.ObjectId == null", "parameters");
            }

            var objectSource = new ObjectSource(parameters.SourceId, parameters.ObjectId.Value);
            // Only drill-downs whose key is a dimension contribute, and only their DimensionId
            // values are kept.
            var drillDowns = parameters.DrillDowns
                .Where(drillDown => drillDown.Key.IsDimension)
                .Select(drillDown => drillDown.Key.DimensionId)
                .ToList();
            // Yields either no field or exactly one: the dimension ID of the drill-down filter.
            var drillDownFilterFieldIds = parameters.DrillDownFilter == null
                ? Enumerable.Empty<string>()
                : Sequence.Single(parameters.DrillDownFilter.DimensionId());
            var isRecord = parameters.IsRecordQuery();
            // Series source names count as required fields only for record queries, and series
            // with a null or empty source name are skipped.
            var serieses = isRecord
                ? parameters.Serieses.Where(series => !string.IsNullOrEmpty(series.Source.Name)).Select(series => series.Source.Name)
                : Enumerable.Empty<string>();
            var metadata = metadataService.GetMetadata(objectSource.SourceId, objectSource.ObjectId);
            // Materialized because the user filters are used twice: as filter values in
            // dimensionFilters and as keys in allFilters.
            var userFilters = PlanFinderHelper.GetUserFilters(metadata, parameters.UserFilters).ToList();
            var dimensionFilters = PlanFinderHelper.GetDimensionFilters(parameters.DimensionIdFilters, parameters.Serieses).Concat(userFilters);
            // A default time exists only for record queries and is the key of the metadata's time
            // field, or null when the metadata has none.
            var defaultTime = isRecord ? metadata.Time?.Key : null;
            var timeDimensionId = parameters.TimeDimensionId.Or(defaultTime);
            // Materialized as a list because RemoveAll below removes entries from it in place.
            var allDependedObjectIds = parameters
                .GetDependedProcesses(metadataService)
                .ToList();
            // Each depended process that has custom filter links adds the keys of those links as
            // required fields; for example a process with links keyed "Region" and "Year" adds
            // both names.
            var linkedFieldFilters = allDependedObjectIds
                .Select(processId =>
                    new
                    {
                        processId,
                        customLinks = parameters.ProcessFilterFieldLinks.GetValueOrDefault(processId, null),
                    })
                .Where(a => a.customLinks != null)
                .SelectMany(a => a.customLinks.Keys, (a, link) => link)
                .ToList();
            var allFilters = drillDowns
                .Concat(drillDownFilterFieldIds)
                .Concat(serieses)
                .Concat(linkedFieldFilters)
                .Concat(userFilters.Select(item => item.Key));

            // Processes with custom filter links are reached through the fields added above, so
            // they are removed here and IsAppropriateByLinkedProcesses does not demand them in the
            // plan's LinkedProcesses.
            allDependedObjectIds.RemoveAll(
                processId => parameters.ProcessFilterFieldLinks.ContainsKey(processId));

            // The merged field list is passed in the base constructor's dimensions position and
            // the dimension and user filters in its filters position.
            return new ObjectQueryPlanFinderParameters(
                objectSource, parameters.TimeInterval, drillDowns, allFilters, dimensionFilters, isRecord, defaultTime, timeDimensionId, allDependedObjectIds);
        }

        private bool IsAppropriateByTimeDimension(ObjectPlan objectPlan, LogBuilder log)
        {
            if (objectPlan == null)
            {
                throw new ArgumentNullException("objectPlan");
            }

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            // Applies only to record queries with a time dimension set. The plan fails if it lacks
            // that dimension, or if the dimension is not the default time and is also missing from
            // the plan's TimeFields; with DefaultTime "Date", "Date" needs only the dimension,
            // while "ShipDate" must appear in both Dimensions and TimeFields.
            if (IsRecord && !string.IsNullOrEmpty(TimeDimensionId) &&
                (!objectPlan.Dimensions.Contains(TimeDimensionId) ||
                    (TimeDimensionId != DefaultTime && !objectPlan.TimeFields.Contains(TimeDimensionId))))
            {
                log.AppendFormat("Time dimension \"{0}\" not found.", TimeDimensionId);
                return false;
            }

            return true;
        }

        private bool IsAppropriateByLinkedProcesses(PlanFinderPlan plan, LogBuilder log)
        {
            if (plan == null)
            {
                throw new ArgumentNullException("plan");
            }

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            // With no requested processes there is nothing to check, so every plan passes.
            if (!RequestedProceses.Any())
            {
                return true;
            }

            var objectPlan = plan.ObjectPlan;
            var linkedProcesses = plan.LinkedProcesses;
            // A requested process counts as covered when it is in the plan's LinkedProcesses or is
            // the plan's own object; for requests {A, B} on a plan of object A with no links, only
            // B is reported.
            var nonLinkedObjects = RequestedProceses
                .Where(processId => !linkedProcesses.Contains(processId) && objectPlan.ObjectId != processId)
                .ToList();
            if (nonLinkedObjects.Any())
            {
                log.AppendFormat(
                    "There are no fields linked to the following processes: {0}.", 
                    string.Join(", ", nonLinkedObjects));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether plan is appropriate.
        /// </summary>
        /// <param name="plan"><see cref="PlanFinderPlan"/>.</param>
        /// <param name="log"><see cref="LogBuilder"/>.</param>
        /// <returns><b>True</b> if plan is appropriate, otherwise, <b>false</b>.</returns>
        protected override bool IsPlanAppropriateCore(PlanFinderPlan plan, LogBuilder log)
        {
            if (plan == null)
            {
                throw new ArgumentNullException("plan");
            }

            // The && short-circuits, so the linked-process check runs only after the time check
            // passes, and the log then holds at most one of the two failure reasons.
            return IsAppropriateByTimeDimension(plan.ObjectPlan, log)
                && IsAppropriateByLinkedProcesses(plan, log);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">Object to compare.</param>
        /// <returns><b>True</b> if specified object is equal, otherwise, <b>false</b>.</returns>
        protected override bool EqualsCore(PlanFinderParameters other)
        {
            // Parameters of any other type, or null, are never equal to this instance.
            var otherCasted = other as ObjectQueryPlanFinderParameters;
            return otherCasted != null && EqualityComparer.Equals(this, otherCasted);
        }

        /// <summary>
        /// Returns the hash code for current instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        protected override int GetHashCodeCore()
        {
            return EqualityComparer.GetHashCode(this);
        }

        #endregion

        #region Static

        /// <summary>
        /// Schema for <see cref="ObjectQueryPlanFinderParameters"/>.
        /// </summary>
        private static readonly EqualityComparer<ObjectQueryPlanFinderParameters> EqualityComparer = new ComparerBuilder<ObjectQueryPlanFinderParameters>()
            .AddEquality(item => item.IsRecord)
            .AddEquality(item => item.DefaultTime)
            .AddEquality(item => item.TimeDimensionId)
            .AddEquality(item => (IEnumerable<ObjectId>)item.RequestedProceses, Comparers.Set<ObjectId>())
            .ToEqualityComparer();

        #endregion
    }
}
