/*
 * Turns result tables into RowData rows by filling the cell hooks that RecordDataRowBuilderBase
 * calls while building a row: drill-down cells, result cells and fake cells. Each hook appends to
 * the row it is given, so the order of calls sets the order of cells. GetSubAggregations reuses
 * the same row building for a table's total cells and returns a one-row list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class RecordDataRowBuilder : RecordDataRowBuilderBase<RowData>, IDataRowBuilder
    {
        public RecordDataRowBuilder(ReaderParameters parameters)
            : base(parameters)
        {

        }


        /// <summary>
        /// Id and DrillId both come from the raw Value, while the shown Value comes from Result().
        /// </summary>
        protected override void AddDrillDownCell(ColumnScopeDrillDown column, ResultDrillDown drillDown, RowData row)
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

            var cell = new CellData
            {
                RawResult = drillDown.Value,
                RawValue = drillDown.Translation,
                Id = ValueFormatAssistant.FormatValueByDefault(drillDown.Value),
                DrillId = ValueFormatAssistant.FormatValueByDefault(drillDown.Value),
                Value = ValueFormatAssistant.FormatValueByDefault(drillDown.Result())
            };
            row.Cells.Add(cell);

            // When LevelDrillDowns holds a positive count for this column, that many blank cells
            // go to ScopeCells; a count of 2 adds two blank scope cells. A column not in the map,
            // or a count of zero or less, adds none.
            int count;

            if (LevelDrillDowns.TryGetValue(column, out count))
            {
                if (count > 0)
                {
                    var range = Enumerable.Range(0, count)
                        .Select(item => new CellData());

                    row.ScopeCells.AddRange(range);
                }
            }
        }

        protected override void AddResultCell(ResultCell resultValue, ResultRow resultRow, ResultTable table, int columnIndex, RowData row)
        {
            if (resultValue == null)
            {
                throw new ArgumentNullException("resultValue");
            }
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            // columnIndex must be a valid index into Parameters.Series. The column gives the Fake
            // flag and MetricId copied onto the cell, and Interval is worked out from the row,
            // table and parameters for that index.
            var column = Parameters.Series[columnIndex];

            var cell = new CellData
            {
                RawResult = resultValue.Value,
                RawValue = resultValue.Translation,
                Id = ValueFormatAssistant.FormatValueByDefault(resultValue.Value),
                Value = ValueFormatAssistant.FormatValueByDefault(resultValue.Result()),
                Fake = column.Fake,
                Interval = resultRow.OriginalInterval(table, Parameters, columnIndex),
                MetricId = column.ObjectId.Id
            };
            row.Cells.Add(cell);
        }

        /// <summary>
        /// Adds a cell that carries only Fake = true, with no result, value or id.
        /// </summary>
        protected override void AddFakeCell(RowData row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            var cell = new CellData
            {
                Fake = true
            };
            row.Cells.Add(cell);
        }


        public List<RowData> GetSubAggregations(ResultTable table)
        {
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }

            // The totals are wrapped in a ResultRow with a null first argument, so GetRow builds
            // them like any other row.
            var resultRow = new ResultRow(null, table.TotalCells);

            var row = GetRow(resultRow, table);
            return new List<RowData>
            {
                row
            };
        }
    }
}
