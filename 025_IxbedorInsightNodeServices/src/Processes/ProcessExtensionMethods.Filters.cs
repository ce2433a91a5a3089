/*
 * Filters lazily narrow instance and step sequences with a calculation context's predicates, and
 * build per-process row filters for a row container. The two Where-based methods hand back the
 * input unchanged when the context reports no filters of that kind. ToContainerProcessValueFilters
 * gathers process ids from the expanded reader process filters and from every drill-down key (ids,
 * values, series) that names a process. It then drops the container's own object id and ids the
 * metadata does not link, removes duplicates, and creates one RowContainerProcessFilter per
 * remaining id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node.Services.Processes
{
    internal static partial class ProcessExtensionMethods
    {
        public static IEnumerable<TInstanceModel> WithInstanceFilters<TInstanceModel, TStepModel>(
            this IEnumerable<TInstanceModel> instances,
            ProcessCalculationContext<TInstanceModel, TStepModel> context)
        {
            if (instances == null) throw new ArgumentNullException(nameof(instances));
            if (context == null) throw new ArgumentNullException(nameof(context));

            // Returning the source itself skips evaluating a predicate per item when no instance
            // filters exist.
            if (!context.HasInstanceFilters) return instances;

            // Where is deferred, so the predicate runs only when the caller enumerates, and again
            // on each enumeration.
            return instances.Where(instance => context.IsSatisfyInstanceFilters(instance));
        }

        public static IEnumerable<TStepModel> WithStepsFilters<TInstanceModel, TStepModel>(
            this IEnumerable<TStepModel> steps,
            ProcessCalculationContext<TInstanceModel, TStepModel> context)
        {
            if (steps == null) throw new ArgumentNullException(nameof(steps));
            if (context == null) throw new ArgumentNullException(nameof(context));

            // As with instances, no step filters means the original sequence flows through
            // untouched.
            if (!context.HasStepFilters) return steps;

            return steps.Where(step => context.IsSatisfyStepFilters(step));
        }
    }

    internal static partial class ProcessExtensionMethods
    {
        public static IEnumerable<RowContainerProcessFilter<TModel>> ToContainerProcessValueFilters<TModel>(
            this ProcessFilterValuesCollection processFilterValues,
            RowContainer<TModel> container,
            ObjectMetadata objectMetadata,
            ProcessReaderParameters processFilter,
            IEnumerable<KeyValuePair<DrillDownKey, ItemCollection<FilterValue>>> ids,
            IEnumerable<KeyValuePair<DrillDownKey, ItemCollection<FilterValue>>> values,
            IEnumerable<KeyValuePair<DrillDownKey, ItemCollection<FilterValue>>> seriesFilters,
            IDictionary<ObjectId, ItemDictionary<string, string>> fieldLinks = null)
        {
            if (processFilterValues == null) throw new ArgumentNullException(nameof(processFilterValues));
            if (container == null) throw new ArgumentNullException(nameof(container));

            // One filter context is shared by every filter created below; its ObjectId is excluded
            // from the process ids.
            var processFilterContext = RowContainerProcessFilterContext<TModel>.Create(container);

            // Series filters are materialized because they are read twice: when collecting
            // drill-down process ids and inside each ProcessFilterKey.
            var seriesFilterList = seriesFilters.ToReadOnlyList();

            // A null processFilter contributes no ids instead of throwing.
            var filterProcessIds = processFilter?.ExpandProcessFilters().Select(item => item.ObjectId) ?? Enumerable.Empty<ObjectId>();

            var drillDownProcessIds = from filter in ids.Concat(values).Concat(seriesFilterList)
                                      where filter.Key.IsProcess
                                      select filter.Key.ProcessId;

            // The id set is built when this method runs, and ToHashSet removes duplicates. For
            // example, drill-down ids A, A and C, where C is the container's object and A is
            // linked, leave only A. That set yields a single filter, looked up by A plus the
            // series filters. The Select projection is deferred, so filters are created each time
            // the result is enumerated.
            return from processId in filterProcessIds
                       .Concat(drillDownProcessIds)
                       .Where(objectId => objectId != processFilterContext.ObjectId && objectMetadata.IsLinkedToProcess(objectId))
                       .ToHashSet()
                   let key = ProcessFilterKey.Create(processId, filters: seriesFilterList)
                   let filters = processFilterValues[key]
                   let links = fieldLinks?.GetValueOrDefault(processId)
                   select RowContainerProcessFilter<TModel>.Create(
                       processFilterContext,
                       processId,
                       filters,
                       links);
        }
    }
}
