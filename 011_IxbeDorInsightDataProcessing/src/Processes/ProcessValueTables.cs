/*
 * Builds and runs the value queries for one set of reader parameters and keeps the results keyed
 * by process filter key. Build creates a query builder for each dependent process key. It then
 * computes the unfiltered instance results first, followed by the filtered ones, which reuse the
 * matching unfiltered result, and then the step results for process-transition drilldowns. The
 * unfiltered results are materialized first because the other two read them. The last two are lazy
 * sequences that run only when the constructor turns them into dictionaries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;


namespace IxbeDor.Insight.DataProcessing.Processes
{
    internal sealed class ProcessValueTables
    {
        public ReadOnlyDictionary<ProcessFilterKey, ProcessValueQueryBuilder> Builders { get; }

        public ReadOnlyDictionary<ProcessFilterKey, ProcessValueResult> Instances { get; }

        public ReadOnlyDictionary<ProcessFilterKey, ProcessValueResult> Steps { get; }

        private ProcessValueTables(
            IEnumerable<KeyValuePair<ProcessFilterKey, ProcessValueQueryBuilder>> builders,
            IEnumerable<KeyValuePair<ProcessFilterKey, ProcessValueResult>> instances,
            IEnumerable<KeyValuePair<ProcessFilterKey, ProcessValueResult>> steps = null)
        {
            Builders = builders.ToReadOnlyDictionary();
            Instances = instances.ToReadOnlyDictionary();
            Steps = steps.ToReadOnlyDictionary();
        }


        public static ProcessValueTables Build(ReaderParameters parameters, Project project,
            Func<DrillDownKey, ProcessDrillDownColumn> drilldownFactory = null)
        {
            // Only parameters is checked; project and drilldownFactory are passed on to the
            // builders as given.
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            // Create a queries components for all reader parameters.
            var builders = parameters
                .GetDependedProcessReaderParameters(project)
                .ToDictionary(item => item.Key, item => new ProcessValueQueryBuilder(project, item.Value))
                .AsReadOnly();

            // Collects the ids of processes referenced outside their own query: transition
            // drilldowns, process keys in series filters, and series process filters. An
            // unfiltered instance query keeps its instance id only when its process is in this
            // set. For example, a process that appears only in its own key gets skipInstanceId
            // true.
            var externalProcesses = parameters
                .DrillDowns
                .Where(item => item.Key.Kind == DrillDownKind.ProcessTransition)
                .Select(item => item.Key.ProcessId)
                .Concat(parameters
                    .Series.SelectMany(item => item.Filters)
                    .Where(a => a.Key.IsProcess)
                    .Select(a => a.Key.ProcessId))
                .Concat(parameters.Series.SelectMany(item => item.ProcessFilters,
                    (item, filter) => filter.ObjectId))
                .ToHashSet();

            // Execute instance queries.
            var instances = builders.Where(item => !item.Key.HasFilters)
                .Select(item => new { item, skipInstanceId = !externalProcesses.Contains(item.Key.ProcessId) })
                .Select(a => new { item = a, result = a.item.Value.BuildInstanceResult(a.skipInstanceId, drilldownFactory) })
                .Select(a => Pair.Create(a.item.item.Key, a.result))
                .ToDictionary()
                .AsReadOnly();

            // Execute instance queries for process filters.
            var instanceFilters = builders.Where(item => item.Key.HasFilters)
                .Select(item => new { item, instance = instances.GetValueOrDefault(item.Key.WithoutFilters()) })
                .Select(a => new
                {
                    item = a,
                    result = a.instance != null
                        ? a.item.Value.BuildInstanceResult(true, drilldownFactory, new[] { a.instance })
                        : a.item.Value.BuildInstanceResult(true, drilldownFactory, Array.Empty<ProcessValueResult>())
                })
                .Select(a => Pair.Create(a.item.item.Key, a.result));

            // Execute drilldown queries.
            var steps = parameters.DrillDowns
                .Where(item => item.Key.Kind == DrillDownKind.ProcessTransition)
                .Select(item => new { item, key = ProcessFilterKey.Create(item.Key.ProcessId) })
                .Select(a => new { a, builder = builders[a.key] })
                .Select(a => new { a, value = instances[a.a.key] })
                .Select(a => new { a, result = a.a.builder.BuildStepsResult(a.value, drilldownFactory) })
                .Select(a => Pair.Create(a.a.a.a.key, a.result));

            // Filtered queries always skip the instance id and receive either the unfiltered
            // result for the same process or an empty array. Filtered and unfiltered keys come
            // from disjoint parts of builders, so concatenating them cannot repeat a key. Step
            // queries look up builders and instances through indexers keyed by the unfiltered
            // process key, which throw KeyNotFoundException if no such builder was produced.
            return new ProcessValueTables(builders, instances.Concat(instanceFilters), steps);
        }

        /// <summary>
        /// Empty passes null for every collection, including the optional steps, and runs no
        /// queries.
        /// </summary>
        public static ProcessValueTables Empty { get; } = new ProcessValueTables(null, null);
    }
}
