/*
 * Builds metric results when the query has process drill-downs. The ProcessDrillDownJoiner expands
 * each row into one ProcessDrillDownModel per drill-down set it returns. These wrapped rows are
 * grouped in memory with a comparer that requires both the process drill-downs and the underlying
 * model to match. Grouping inside the row container is switched off, and process drill-down values
 * for result rows are read back through the joiner's ProcessDrillDownManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Aggregations;

namespace Ixbedor.Insight.Node.Services
{
    sealed class MetricResultBuilderProcessDrillDown<TModel> : MetricResultBuilder<TModel, ProcessDrillDownModel<TModel>>
         where TModel : class
    {
        public MetricResultBuilderProcessDrillDown(
            ModelContainers containers,
            ObjectQueryParameters parameters,
            RowContainer<TModel> rows,
            AggregationFactory<TModel> aggregationFactory,
            LogWriter log = null)
            : base(containers, parameters, rows, aggregationFactory, log)
        {
            // At least one process drill-down key is required, and MetricsMartObjectContainer only
            // picks this builder when one is present.
            if (!Parameters.DrillDowns.Any(drillDown => drillDown.Key.IsProcess))
                throw new InvalidOperationException("Parameters has no process drilldowns");

            // The joiner is built over a process filter made from Rows, and the manager is read
            // from that joiner, so comparers and lookups use the manager the joiner holds.
            var processFilter = RowContainerProcessFilterContext<TModel>.Create(Rows);
            ProcessDrillDownJoiner = ProcessDrillDownJoiner<TModel>.Create(Parameters, processFilter);
            DrillDownManager = ProcessDrillDownJoiner.DrillDownManager;
        }

        #region Properties
        private ProcessDrillDownJoiner<TModel> ProcessDrillDownJoiner { get; }

        private ProcessDrillDownManager DrillDownManager { get; }
        #endregion

        protected override bool CanGroupInRowContainer(ICollection<DrillDownKey> drilldowns)
        {
            // Returns false for every drill-down set, so this builder never groups in the row
            // container.
            return false;
        }

        protected override IEnumerable<IGrouping<ProcessDrillDownModel<TModel>, ProcessDrillDownModel<TModel>>> SelectAndGroupBy(
            IEnumerable<DrillDownKey> drilldowns,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Rows from Select are then grouped by GroupBy with the given drill-downs.
            IEnumerable<ProcessDrillDownModel<TModel>> selected = Select(cancellationToken);
            return GroupBy(drilldowns, selected);
        }

        protected override IEnumerable<ProcessDrillDownModel<TModel>> Wrap(IEnumerable<TModel> rows)
        {
            if (rows == null)
                throw new ArgumentNullException(nameof(rows));

            // A row with N drill-down sets becomes N models, and a row with none is dropped. The
            // parallel path, chosen by the UseParallelGrouping setting, does not keep the input
            // row order.
            if (Properties.Settings.Default.UseParallelGrouping)
            {
                var result = rows.AsParallel()
                    .SelectMany(row => ProcessDrillDownJoiner.GetDrillDowns(row), (row, drillDowns) => new ProcessDrillDownModel<TModel>(row, drillDowns));
                return result;
            }
            return rows.SelectMany(row => ProcessDrillDownJoiner.GetDrillDowns(row), (row, drillDowns) => new ProcessDrillDownModel<TModel>(row, drillDowns));
        }

        protected override TModel GetModel(ProcessDrillDownModel<TModel> row)
        {
            return row.Model;
        }

        protected override IEqualityComparer<ProcessDrillDownModel<TModel>> GetEqualityComparer(
          IEnumerable<DrillDownKey> drilldowns)
        {
            // The key bundles the drill-downs with HistoryTimeShift and the query calendar.
            var key = new CreateComparerKey(drilldowns, HistoryTimeShift, Parameters.Calendar);
            return CreateProcessDrillDownEqualityComparer(key);
        }

        private new EqualityComparer<ProcessDrillDownModel<TModel>> CreateProcessDrillDownEqualityComparer(CreateComparerKey key)
        {
            IEqualityComparer<TModel> modelComparer = GetModelEqualityComparer(key);

            // Only the process drill-downs are passed to the manager's comparer, while the model
            // comparer receives the whole key.
            IEqualityComparer<ProcessDrillDownReadOnlyCollection> processDrillDownComparer = DrillDownManager.GetEqualityComparer(key.Drilldowns.Where(item => item.IsProcess));
            return new ComparerBuilder<ProcessDrillDownModel<TModel>>()
                .AddEquality(item => item.DrillDowns, processDrillDownComparer)
                .AddEquality(item => item.Model, modelComparer)
                .ToEqualityComparer();
        }

        protected override ResultDrillDown GetExtendedDrillDown(IObjectAccessor<TModel> accessor, ProcessDrillDownModel<TModel> row,
            DrillDownKey drilldown,
            string timeDimensionId = null,
            DateTimePeriod timeShift = default(DateTimePeriod),
            CalendarOptions calendar = default(CalendarOptions))
        {
            // The manager resolves each process kind from the row's drill-down set, and any other
            // kind throws the exception that DrillDownKey.UnsupportedKind builds.
            switch (drilldown.Kind)
            {
                case DrillDownKind.ProcessFilterDefinition: return DrillDownManager.GetProcessFilterDefinition(row.DrillDowns, drilldown);
                case DrillDownKind.SwimlaneGroup: return DrillDownManager.GetSwimlaneGroup(row.DrillDowns, drilldown);
                case DrillDownKind.ProcessStep: return DrillDownManager.GetProcessStep(row.DrillDowns, drilldown);
                case DrillDownKind.ProcessTransition: return DrillDownManager.GetProcessTransition(row.DrillDowns, drilldown);
                default:
                    throw DrillDownKey.UnsupportedKind(drilldown);
            }
        }
    }
}
