/*
 * Runs a query that depends on the output of other process queries: each depended process is
 * computed first and its output is fed into the main query as process filter values. Create looks
 * up the depended process reader parameters, builds one process task per entry plus a results task
 * whose filter values hold only the keys, and keeps them as children. CalculateAsync looks the
 * reader parameters up again, computes all filters concurrently, returns null if any filter is
 * null, and otherwise builds and runs a new results task with the computed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node
{
    public sealed class NodeProcessFilterTask : NodeTask
    {
        /// <summary>
        /// Process filter tasks come before the results task in the child list passed to the base.
        /// </summary>
        private NodeProcessFilterTask(NodeCalculation calculation, ObjectQueryParameters parameters, INodeTask results,
            IReadOnlyList<INodeTask> processFilters)
            : base(calculation, parameters, Concat(processFilters, Single(results)))
        {
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }

            if (processFilters == null)
            {
                throw new ArgumentNullException("processFilters");
            }

            Results = results;
            ProcessFilters = processFilters;
        }

        private INodeTask Results { get; }
        private IReadOnlyList<INodeTask> ProcessFilters { get; }

        public static NodeProcessFilterTask Create(NodeCalculation calculation, ObjectQueryParameters parameters)
        {
            if (calculation == null)
            {
                throw new ArgumentNullException("calculation");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            // Keyed by process filter key; an empty set is rejected, since there would be nothing
            // to filter by.
            var processFilterParameters =
                GetAllProcessReaderParameters(parameters, calculation).ToList();
            if (!processFilterParameters.Any())
            {
                throw new ArgumentException("Parameters contains no depended processes", "parameters");
            }

            var filterTaks =
                processFilterParameters.Select(item => calculation.CreateProcessTask(item.Value)).ToList();
            // Each key gets values with null data and IsSteps false, so the results task can be
            // created before any filter is computed.
            var filterValues =
                processFilterParameters.Select(
                    item => new ProcessFilterValues(item.Key, null, null, null, null, false));
            var resultsParameters = CreateResultsParameters(parameters, filterValues);
            var task = calculation.CreateTask(resultsParameters);
            // A null results task makes Create return null instead of a node.
            if (task == null)
            {
                return null;
            }

            return new NodeProcessFilterTask(calculation, parameters, task, filterTaks);
        }

        protected override INodeTask UpdateChildren(Func<INodeTask, bool> predicate, Func<INodeTask, INodeTask> update)
        {
            var updater = new NodeTaskUpdater(predicate, update);
            var results = updater.UpdateTask(Results);
            // ToList enumerates the updated filters now, before IsUpdated is read below.
            var filters = updater.UpdateTasks(ProcessFilters).ToList();
            if (!updater.IsUpdated)
            {
                return this;
            }

            return new NodeProcessFilterTask(Calculation, Parameters, results, filters);
        }

        protected override async Task<ResultTable> CalculateAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Looked up again from Parameters and computed through Calculation rather than through
            // the child tasks.
            var processFilterParameters = GetAllProcessReaderParameters(Parameters, Calculation);
            var localFilters =
                await CalculateFilters(processFilterParameters, cancellationToken).ConfigureAwait(false);
            // Every filter must produce values; a single null makes the whole result null.
            if (localFilters.Any(item => item == null))
            {
                return null;
            }

            var resultParameters = CreateResultsParameters(Parameters, localFilters);
            // A new results task is created from the computed filter values and run.
            return await Calculation.CreateTask(resultParameters).CalculateAsync(cancellationToken).ConfigureAwait(false);
        }

        private Task<ProcessFilterValues[]> CalculateFilters(
            IEnumerable<KeyValuePair<ProcessFilterKey, ProcessReaderParameters>> filterParameters,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (filterParameters == null)
            {
                throw new ArgumentNullException("filterParameters");
            }

            // WhenAll runs all filters together and keeps results in input order; a failure in any
            // filter faults the returned task.
            return Task.WhenAll(filterParameters.Select(parameters => CalculateFilter(parameters, cancellationToken)));
        }

        private async Task<ProcessFilterValues> CalculateFilter(
            KeyValuePair<ProcessFilterKey, ProcessReaderParameters> parameters,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var filter =
                await Calculation.CalculateProcessFiltersAsync(parameters.Value, cancellationToken).ConfigureAwait(false);
            // A filter whose plan is not found gives no values, which CalculateAsync checks for.
            if (filter == null)
            {
                return null;
            }

            // The computed filter's data is wrapped in values tagged with this entry's process
            // filter key.
            return new ProcessFilterValues(parameters.Key, filter.PropertiesSets, filter.Properties, filter.DrillDowns, filter.Rows,
                filter.IsSteps);
        }

        private static ObjectQueryParameters CreateResultsParameters(ObjectQueryParameters parameters,
            IEnumerable<ProcessFilterValues> filterValues)
        {
            if (filterValues == null)
            {
                throw new ArgumentNullException("filterValues");
            }

            // Filter values are added to a new ObjectQueryParameters built from parameters, not to
            // parameters itself.
            var copyParameters = new ObjectQueryParameters(parameters, true);
            copyParameters.ProcessFilterValues.Add(filterValues);

            return copyParameters;
        }

        public override string ToString()
        {
            return "<ProcessFilterTask>";
        }

        private static IReadOnlyDictionary<ProcessFilterKey, ProcessReaderParameters> GetAllProcessReaderParameters(
            ObjectQueryParameters parameters, NodeCalculation calculation)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            if (calculation == null)
            {
                throw new ArgumentNullException("calculation");
            }

            var project = calculation.GetProject(parameters.SourceId);
            // The project is resolved from the query's SourceId and passed in to list the
            // processes the query depends on.
            return parameters.GetDependedProcessReaderParameters(project);
        }
    }
}
