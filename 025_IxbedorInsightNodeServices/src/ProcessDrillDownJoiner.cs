/*
 * Expands a model row into the drill-down value sets it matches across one or more processes. The
 * private Create turns the process drill-down keys into one RowContainerProcessFilter per process
 * id, and builds a ProcessDrillDownManager from all of their keys in the same order. GetDrillDowns
 * then asks each filter for the row's value lists. With one filter it maps those lists straight
 * through the manager. With several it walks their Cartesian product and concatenates one list per
 * process into each result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node.Services
{
    internal sealed class ProcessDrillDownJoiner<TModel>
    {
        /// <summary>
        /// Requires at least one filter; an empty sequence is rejected after it has been
        /// materialized.
        /// </summary>
        private ProcessDrillDownJoiner(IEnumerable<RowContainerProcessFilter<TModel>> containerProcessFilters, ProcessDrillDownManager drillDownManger)
        {
            if (containerProcessFilters == null)
            {
                throw new ArgumentNullException("containerProcessFilters");
            }
            if (drillDownManger == null)
            {
                throw new ArgumentNullException("drillDownManger");
            }
            // Materialized once so that Any, Count and indexed access later do not re-enumerate
            // the caller's sequence.
            ContainerProcessFilters = containerProcessFilters.ToReadOnlyList();
            if (!ContainerProcessFilters.Any())
            {
                throw new ArgumentException("containerProcessFilters is empty", "containerProcessFilters");
            }
            DrillDownManager = drillDownManger;
            // Cached because GetDrillDowns chooses between the direct path and the product path on
            // every row.
            IsSingleProcessQuery = ContainerProcessFilters.Count == 1;
        }

        #region Properties

        private IReadOnlyList<RowContainerProcessFilter<TModel>> ContainerProcessFilters { get; }

        public ProcessDrillDownManager DrillDownManager { get; }

        private bool IsSingleProcessQuery { get; }

        #endregion Properties

        #region Factory methods

        /// <summary>
        /// Both public factories pass null field links, so each filter is built without per-process
        /// field link data.
        /// </summary>
        public static ProcessDrillDownJoiner<TModel> Create(ObjectQueryParameters parameters, ProcessFilterContext<TModel> processFilterContext)
        {
            return Create(parameters.DrillDowns, parameters.ProcessFilterValues, null, processFilterContext);
        }

        public static ProcessDrillDownJoiner<TModel> Create(ProcessReaderParameters parameters, ProcessFilterContext<TModel> processFilterContext)
        {
            // Keeps only process keys whose process differs from the object being read, so the
            // object's own process is not joined against itself.
            return Create(parameters.DrillDowns.Where(drillDown => drillDown.Key.IsProcess && drillDown.Key.ProcessId != parameters.ObjectId), parameters.ProcessFilterValues, null, processFilterContext);
        }

        private static ProcessDrillDownJoiner<TModel> Create(IEnumerable<QueryDrillDown> drillDowns, ProcessFilterValuesCollection processFilterValues, ItemDictionary<ObjectId, ItemDictionary<string, string>> processFilterFieldLinks, ProcessFilterContext<TModel> processFilterContext)
        {
            if (drillDowns == null)
            {
                throw new ArgumentNullException("drillDowns");
            }
            if (processFilterValues == null)
            {
                throw new ArgumentNullException("processFilterValues");
            }
            if (processFilterContext == null)
            {
                throw new ArgumentNullException("processFilterContext");
            }
            // Groups process keys by process id and looks up that process's filter values that
            // carry no instance filter id. A process without such values gets a filter built from
            // its drill-down keys alone; otherwise the filter is built from the context, the
            // values and any links.
            var containerProcessFilters = drillDowns.Select(drillDown => new
                {
                    drillDown,
                    key = drillDown.Key
                }).Where(b => b.key.IsProcess)
                .GroupBy(b => b.key.ProcessId, b => b.key).Select(drilDownGroup => new
                {
                    drilDownGroup,
                    processId = drilDownGroup.Key
                })
                .Select(b => new
                {
                    processId = b,
                    filters = processFilterValues.FirstOrDefault(item => item.Key.ProcessId == b.processId && !item.Key.InstanceFilterId.HasValue)
                })
                .Select(b => new
                    {
                        b,
                        links = processFilterFieldLinks == null ? null : processFilterFieldLinks.GetValueOrDefault(b.processId.processId, null)
                    })
                .Select(b => b.b.filters == null ? RowContainerProcessFilter<TModel>.Create(b.b.processId.drilDownGroup) : RowContainerProcessFilter<TModel>.Create(processFilterContext, b.b.processId.processId, b.b.filters, b.links)).ToList();

            // Reached when the drill-downs contain no process keys at all.
            if (!containerProcessFilters.Any())
            {
                throw new InvalidOperationException("There is no process drilldowns");
            }
            // The manager receives the keys in filter order, which is the same order
            // GetMultiProcessesDrillDowns uses when it lays values into each array.
            var drillDownManger = ProcessDrillDownManager.Create(containerProcessFilters.SelectMany(item => item.DrillDownKeys));
            return new ProcessDrillDownJoiner<TModel>(containerProcessFilters, drillDownManger);
        }
        #endregion

        public IEnumerable<ProcessDrillDownReadOnlyCollection> GetDrillDowns(TModel row)
        {
            if (!IsSingleProcessQuery)
            {
                return GetMultiProcessesDrillDowns(row);
            }
            return ContainerProcessFilters[0].GetDrillDownValues(row).Select(drillDowns => DrillDownManager.CreateDrillDowns(drillDowns));
        }

        private IEnumerable<ProcessDrillDownReadOnlyCollection> GetMultiProcessesDrillDowns(TModel row)
        {
            // Each filter's lists are materialized per row, because the product loop indexes into
            // them repeatedly.
            var processValues = ContainerProcessFilters.Select(item => item.GetDrillDownValues(row).ToList()).ToList();
            var processCount = processValues.Count;
            int[] rowIndexes = new int[processCount];
            // Advances the indexes like an odometer in which index 0 turns fastest and returns
            // false once every position has wrapped. For two processes with 2 and 3 lists, the
            // order is (0,0),(1,0),(0,1),(1,1),(0,2),(1,2), which gives six results.
            Func<bool> increaseIndexes = () =>
                {
                    int index = 0;
                    var close = false;
                    while (!close)
                    {
                        if (rowIndexes[index] < processValues[index].Count - 1)
                        {
                            rowIndexes[index]++;
                            close = true;
                        }
                        else
                        {
                            rowIndexes[index] = 0;
                            index++;
                            if (index == processCount)
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                };

            // If any process yields no lists, the product is empty and nothing is returned for the
            // row.
            var tryIncrease = processValues.All(value => value.Any());

            while (tryIncrease)
            {
                var drillDownIndex = 0;
                // Values are written in filter order, with each process's list copied in sequence
                // into one flat array sized to the manager's drill-down count.
                var drillDowns = new object[DrillDownManager.DrillDowns.Count];
                for (int i = 0; i < processCount; i++)
                {
                    var rowIndex = rowIndexes[i];
                    var drillDown = processValues[i][rowIndex];
                    foreach (var drillDownValue in drillDown)
                    {
                        drillDowns[drillDownIndex++] = drillDownValue;
                    }
                }
                // Lazy: each combination is produced only as the caller enumerates, and the
                // indexes advance afterward.
                yield return DrillDownManager.CreateDrillDowns(drillDowns);
                tryIncrease = increaseIndexes();
            }
        }
    }
}
