/*
 * Restricts a query to a chosen set of drill-down values, taken either from values already held by
 * the drill-down filter or from a separate ranking query run first. Create builds the optional
 * ranking task and a results task with the filter cleared, and both become the node's children. At
 * calculation time the ranking task, if any, is run and the drill-down cell of each returned row
 * is collected. A new results task is then built whose filter carries those values; it replaces
 * Results and its table is returned, while null values end the calculation with a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node
{
    internal sealed class NodeDrillDownFilterTask : NodeTask
    {
        /// <summary>
        /// Both tasks go to the base as children; drillDownFilter is null when the filter already
        /// holds its values, so only results is checked.
        /// </summary>
        private NodeDrillDownFilterTask(NodeCalculation calculation, ObjectQueryParameters parameters,
            INodeTask drillDownFilter, INodeTask results)
            : base(calculation, parameters, Concat(drillDownFilter, results))
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            if (results == null)
            {
                throw new ArgumentNullException("results");
            }

            DrillDownFilter = drillDownFilter;
            Results = results;
        }

        /// <summary>
        /// Null when the drill-down filter already carries explicit values and no ranking query is
        /// needed.
        /// </summary>
        private INodeTask DrillDownFilter { get; set; }
        /// <summary>
        /// Set again by CalculateAsync to the task whose filter holds the computed values.
        /// </summary>
        private INodeTask Results { get; set; }

        public static NodeDrillDownFilterTask Create(NodeCalculation calculation, ObjectQueryParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            if (parameters.DrillDownFilter == null)
            {
                throw new ArgumentException("parameters.DrillDownFilter == null", "parameters");
            }

            // Null when the filter already has values.
            var topBottom = GetDrillDownFilterTask(calculation, parameters);
            // Built without topBottomValues, so its parameters carry no drill-down filter; a null
            // task makes Create return null instead of a node.
            var results = GetResultsTask(calculation, parameters);
            if (results == null)
            {
                return null;
            }

            return new NodeDrillDownFilterTask(calculation, parameters, topBottom, results);
        }

        protected override INodeTask UpdateChildren(Func<INodeTask, bool> predicate, Func<INodeTask, INodeTask> update)
        {
            var updater = new NodeTaskUpdater(predicate, update);
            var topBottom = updater.UpdateTask(DrillDownFilter);
            var results = updater.UpdateTask(Results);
            // When neither child was replaced the same instance is returned; otherwise a new node
            // wraps the updated children.
            if (!updater.IsUpdated)
            {
                return this;
            }

            return new NodeDrillDownFilterTask(Calculation, Parameters, topBottom, results);
        }

        private static INodeTask GetDrillDownFilterTask(NodeCalculation calculation, ObjectQueryParameters parameters)
        {
            if (calculation == null)
            {
                throw new ArgumentNullException("calculation");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            if (parameters.DrillDownFilter == null)
            {
                throw new ArgumentException("DrillDownFilter == null", "parameters");
            }

            var drillDownFilter = parameters.DrillDownFilter;
            // Values given up front make the ranking query unnecessary; CalculateAsync then reads
            // them straight from the filter.
            if (drillDownFilter.HasValues)
            {
                return null;
            }

            var project = calculation.GetProject(parameters.SourceId);
            // The series is copied without its result filter when it has one, so the ranking runs
            // over series values that are not result-filtered.
            var resultSeries = drillDownFilter.Series.ResultFilter == null
                ? drillDownFilter.Series
                : new QuerySeries(drillDownFilter.Series, true) { ResultFilter = null };
            // Translation is removed from the drill-down, and this same object is used as the
            // OrderBy key below.
            var drillDown = drillDownFilter.DrillDown.WithTranslation(null);
            // The ranking query keeps the time interval and the dimension, process and user
            // filters of the main query, but asks for one series and one drill-down with no totals
            // and one page of sorted values; for example StartIndex 0 and Count 5 request the
            // first five values in the filter's sort order.
            var topBottomParameters = new ObjectQueryParameters(parameters, false)
            {
                TimeInterval = parameters.TimeInterval,
                AllSerieses = { resultSeries },
                DrillDowns = { drillDown },
                Paging = new PagingOptions(drillDownFilter.StartIndex, drillDownFilter.Count),
                CalculateTotalsMode = CalculateTotalsMode.None,
                DimensionIdFilters = { parameters.DimensionIdFilters },
                ProcessFilters = { parameters.ProcessFilters },
                ProcessFilterValues = { parameters.GetProcessFilterValues(resultSeries, project) },
                UserFilters = { parameters.UserFilters },
                OrderBy = { { drillDown, drillDownFilter.GetSortOptions() } },
                OrderBySeries = { { drillDownFilter.DrillDown.Key, resultSeries } }
            };

            return calculation.CreateTask(topBottomParameters);
        }

        private static INodeTask GetResultsTask(NodeCalculation calculation, ObjectQueryParameters parameters,
            IReadOnlyList<object> topBottomValues = null)
        {
            // A null topBottomValues gives a copy without any drill-down filter; otherwise the
            // filter is replaced by one holding the given values.
            var resultsParameters = new ObjectQueryParameters(parameters, true)
            {
                DrillDownFilter = (topBottomValues == null) ? null : parameters.DrillDownFilter.WithValues(topBottomValues)
            };

            return calculation.CreateTask(resultsParameters);
        }

        private static async Task<IReadOnlyList<object>> GetTopBottomValuesAsync(INodeTask task,
            TopBottomFilter filter,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            var table = await task.CalculateAsync(cancellationToken).ConfigureAwait(false);
            if (table == null)
            {
                return null;
            }

            // With partial rows only the row set keyed by the filter's single drill-down key is
            // read.
            var rows = table.HasPartialRows
                ? table.PartialRows[new ItemCollection<DrillDownKey>(1) { filter.DrillDown.Key }]
                : table.Rows;

            // Each row must have exactly one drill-down cell or Single throws; the cell values are
            // kept in row order.
            return rows
                .Select(row => new { row, cell = row.DrillDowns.Single() })
                .Select(a => (object)a.cell.Value).ToList().AsReadOnly();
        }

        protected override async Task<ResultTable> CalculateAsync(
            CancellationToken cancellationToken = default(CancellationToken))
        {
            IReadOnlyList<object> values = null;
            if (DrillDownFilter != null)
            {
                values = await GetTopBottomValuesAsync(DrillDownFilter, Parameters.DrillDownFilter, cancellationToken)
                            .ConfigureAwait(false);
            }
            else
            {
                // Without a ranking task the filter's own values are used as given.
                values = Parameters.DrillDownFilter.Values;
            }

            if (values == null)
            {
                return null;
            }

            // Results is replaced by a task whose drill-down filter holds these values, and that
            // task's table is the node's result.
            Results = GetResultsTask(Calculation, Parameters, values);
            return await Results.CalculateAsync(cancellationToken).ConfigureAwait(false);
        }

        public override string ToString()
        {
            return "<DrillDownFilter>";
        }
    }
}
