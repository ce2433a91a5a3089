/*
 * Builds one result row as a flat list of objects for the metrics mart output, filling in the cell
 * callbacks of RecordDataRowBuilderBase. A column with a translation table adds two entries, the
 * value followed by its translation, so one column can take up two list positions.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Queries;

namespace WcfDataService.Code
{
  public class RecordMetricsMartDataRowBuilder : RecordDataRowBuilderBase<List<Object>>
  {
    public RecordMetricsMartDataRowBuilder(ReaderParameters parameters)
      : base(parameters)
    {
    }

    protected override void AddFakeCell(List<object> row)
    {
      // A null keeps the place of a cell that has no data, so later values stay aligned.
      row.Add(null);
    }

    protected override void AddDrillDownCell(ColumnScopeDrillDown column, ResultDrillDown drillDown, List<object> row)
    {
      if (column == null)
        throw new ArgumentNullException("column");
      if (drillDown == null)
        throw new ArgumentNullException("drillDown");
      if (row == null)
        throw new ArgumentNullException("row");

      // The raw value comes first, and the translation, when present, follows it.
      row.Add(drillDown.Value);
      if (column.HasTranslationTable())
        row.Add(drillDown.Translation);
    }

    protected override void AddResultCell(ResultCell resultValue, ResultRow resultRow, ResultTable table,
      int columnIndex, List<object> row)
    {
      if (resultValue == null)
        throw new ArgumentNullException("resultValue");
      if (row == null)
        throw new ArgumentNullException("row");

      // columnIndex is used as an index into the series list, so it must be a valid position in
      // that list.
      var column = Parameters.Series[columnIndex];
      // A series with exactly this name adds no value cell, though its translation is still added
      // when the series has a translation table.
      if (column.Name != "TTSeires_A010487E_3F56_4DF7_BD64_9C40FFD4BBA7")
      {
        row.Add(resultValue.Value);
      }
      if (column.HasTranslationTable())
        row.Add(resultValue.Translation);
    }
  }
}
