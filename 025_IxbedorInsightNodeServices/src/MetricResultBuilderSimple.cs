/*
 * Builds metric results for queries without process drill-downs, where each row is the model
 * itself. SelectAndGroupBy reduces the drill-downs to one time frequency and a list of dimension
 * ids. The row container then selects and groups in a single call, so Wrap and GetModel pass rows
 * through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Aggregations;
using TypeUtils = IxbeDor.Insight.Common.TypeUtils;

namespace Ixbedor.Insight.Node.Services
{
    sealed class MetricResultBuilderSimple<TModel> : MetricResultBuilder<TModel, TModel>
       where TModel : class
    {
        public MetricResultBuilderSimple(
            ModelContainers containers,
            ObjectQueryParameters parameters,
            RowContainer<TModel> rows,
            AggregationFactory<TModel> aggregationFactory,
            LogWriter log = null)
            : base(containers, parameters, rows, aggregationFactory, log)
        {
        }

        protected override IEnumerable<IGrouping<TModel, TModel>> SelectAndGroupBy(
            IEnumerable<DrillDownKey> drilldowns,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (drilldowns == null)
                throw new ArgumentNullException(nameof(drilldowns));

            RowContainerFilters<TModel> filter = GetFilters();

            TypeUtils.ETimeInterval? frequency = null;
            List<string> dimensionIds = new List<string>();
            // Timed drill-downs keep the lowest Frequency value, so timed keys with two different
            // frequencies yield the smaller enum value. Non-timed dimension drill-downs add their
            // DimensionId. A timed key is never also counted as a dimension, and other kinds are
            // ignored.
            foreach (DrillDownKey drilldown in drilldowns)
            {
                if (drilldown.IsTimed)
                {
                    if (!frequency.HasValue || drilldown.Frequency < frequency)
                    {
                        frequency = drilldown.Frequency;
                    }
                }
                else if (drilldown.IsDimension)
                {
                    dimensionIds.Add(drilldown.DimensionId);
                }
            }

            var intervals = GetIntervals();
            // frequency stays null when no drill-down is timed.
            var grouping = Rows.SelectAndGroupBy(intervals, filter, frequency, dimensionIds, Parameters.Calendar, null, null, Log, cancellationToken);
            Log.Print("Selected with grouping {0} groups for \"{1}\"", grouping.Count, Metadata.ObjectPlanKey);

            return grouping;
        }

        protected override IEnumerable<TModel> Wrap(IEnumerable<TModel> rows)
        {
            return rows;
        }

        protected override TModel GetModel(TModel row)
        {
            return row;
        }
    }
}
