/*
 * Turns result-table cells into row values held in a List<object>, supplying the per-cell steps
 * that the base row builder calls for each column. Drill-down cells add their value and, when the
 * column has a translation, a second entry for it. Result cells look up their series by column
 * index in the reader parameters. Placeholder cells add null so that later cells keep their
 * positions.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;

namespace WcfDataService.Code
{
    public class RecordMetricsMartDataRowBuilder : RecordDataRowBuilderBase<List<object>>
    {
        public RecordMetricsMartDataRowBuilder(ReaderParameters parameters)
            : base(parameters)
        {
        }

        protected override void AddFakeCell(List<object> row)
        {
            row.Add(null);
        }

        protected override void AddDrillDownCell(ColumnScopeDrillDown column, ResultDrillDown drillDown, List<object> row)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            if (drillDown == null)
            {
                throw new ArgumentNullException("drillDown");
            }

            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            // The value always comes first, so a translated column takes two adjacent slots.
            row.Add(drillDown.Value);

            if (column.HasTranslation())
            {
                row.Add(drillDown.Translation);
            }
        }

        protected override void AddResultCell(ResultCell resultValue, ResultRow resultRow, ResultTable table, int columnIndex,
            List<object> row)
        {
            if (resultValue == null)
            {
                throw new ArgumentNullException("resultValue");
            }

            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            ColumnAggregation resultColumn = Parameters.Series[columnIndex];

            // A series with this fixed name gets no value slot, only its translation when it has
            // one.
            if (resultColumn.Name != "TTSeires_A010487E_3F56_4DF7_BD64_9C40FFD4BBA7")
            {
                row.Add(resultValue.Value);
            }

            if (resultColumn.HasTranslation())
            {
                row.Add(resultValue.Translation);
            }
        }
    }
}
