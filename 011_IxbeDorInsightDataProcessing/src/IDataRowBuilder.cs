/*
 * Turns a ResultTable into RowData lists, either of its rows or of its sub-aggregations, or
 * converts one ResultRow within its table.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.DataService;

namespace IxbeDor.Insight.DataProcessing
{
	public interface IDataRowBuilder
	{
		List<RowData> GetRows(ResultTable table);
		List<RowData> GetSubAggregations(ResultTable table);
		RowData GetRow(ResultRow row, ResultTable table);
	}
}
