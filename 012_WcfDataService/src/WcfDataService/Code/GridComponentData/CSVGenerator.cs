/*
 * Writes the first grid as delimited text. Generate first adds a row with the load error message
 * when there is one, then the caption rows, then one row per grid row. The result is encoded with
 * TypeConversion.Encoding and its preamble is prepended. Rows are addressed by a one-based index
 * through GetRow. Header levels of the caption tree reuse the same row, and each new row moves
 * _rowIndex past itself, so data rows follow the headers.
 */
namespace WcfDataService.Code.GridComponentData
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using IxbeDor.Insight.Common.TypeUtils;
    using IxbeDor.Insight.DataDefs.Components;
    using IxbeDor.Insight.DataDefs.DataService;
    using IxbeDor.Insight.DataDefs.DocumentModels;

    internal class CSVGenerator : BaseExcelGenerator
    {
        /// <summary>
        /// The column separator is ',' unless the UI culture uses ',' as its decimal separator, in
        /// which case it is '.'.
        /// </summary>
        private readonly char _columnDelimiter = CultureInfo.CurrentUICulture.NumberFormat.CurrencyDecimalSeparator == "."
            ? ',' : '.';

        private readonly List<SRow> _rows = new List<SRow>();

        public CSVGenerator(ReportFiltersData reportFiltersData, bool flatExport)
            : base(reportFiltersData, flatExport)
        {
        }

        internal override byte[] Generate()
        {
            var gridData = _gridsData.FirstOrDefault();

            if (_error != null)
            {
                GetRow().Add(new SCell(_error.Message, _columnDelimiter));
            }

            if (gridData != null)
            {
                CreateHeaders(gridData);
                CreateDataRows();
            }

            var result = new StringBuilder();

            _rows.ForEach(row => result.AppendLine(row.ToString()));

            var bytes = TypeConversion.Encoding.GetBytes(result.ToString());
            var res = TypeConversion.Encoding.GetPreamble().Concat(bytes);
            return res.ToArray();
        }

        /// <summary>
        /// A caption is repeated once per column of its widest descendant level, so each header row
        /// has matching widths. Children are written one row lower, and sibling captions append to
        /// that shared row.
        /// </summary>
        protected override void CreateHeaders(GridData gridData, List<GridCell> captionCells, int deepIdx, bool exportUrlAsText)
        {
            if (captionCells.Count == 0)
            {
                return;
            }

            var row = GetRow(deepIdx);
            foreach (var caption in captionCells)
            {
                var cell = new SCell(caption.Value, ColumnDelimiter, exportUrlAsText);
                row.Add(cell);

                // For a caption with no children this is 0, so the loop adds no copies.
                var maxChildren = MaxChildren(caption.Children, 0, new List<int>());
                for (int i = 0; i < maxChildren - 1; i++)
                {
                    cell = new SCell(caption.Value, ColumnDelimiter, exportUrlAsText);
                    row.Add(cell);
                }
            }

            foreach (GridCell caption in captionCells)
            {
                CreateHeaders(gridData, caption.Children, deepIdx + 1, exportUrlAsText);
            }
        }

        /// <summary>
        /// Overridable separator used for header and data cells.
        /// </summary>
        protected virtual char ColumnDelimiter => _columnDelimiter;

        private void CreateDataRows()
        {
            var gridData = _gridsData.FirstOrDefault();

            if (gridData == null)
            {
                return;
            }

            // Cleared so document holders loaded for another export are not reused.
            DimensionHolders.Clear();

            bool urlAsText = gridData.ExportUrlAsText;
            SRow srow = null;
            var dimensionNames = gridData.DimensionNames(_project).ToList();

            foreach (GridRow row in gridData.Rows)
            {
                if (srow == null)
                {
                    srow = GetRow();
                }

                // Dimension cells come before value cells. A total row gets a single label cell.
                if (gridData.HasDimensionColumn())
                {
                    if (IsTotal(row))
                    {
                        string total = GetTotalName(row, gridData);
                        srow.Add(new SCell(total, ColumnDelimiter, true));
                    }
                    else
                    {
                        if (_flatExport)
                        {
                            // Flat export: one cell per dimension name, with empty cells where the
                            // row has fewer values.
                            for (var i = 0; i < dimensionNames.Count; i++)
                            {
                                var value = i < row.DimensionValues.Count ? row.DimensionValues[i].Value : string.Empty;
                                srow.Add(new SCell(value, ColumnDelimiter, true));
                            }
                        }
                        else
                        {
                            // Indented export: with three dimension names and values [Europe,
                            // France], the row starts with "", "France", "". The leading blanks
                            // show depth, and the padding fills the row up to the dimension count.
                            for (int i = 0; i < row.DimensionValues.Count - 1; i++)
                            {
                                srow.Add(new SCell(string.Empty, ColumnDelimiter));
                            }

                            srow.Add(new SCell(row.DimensionValues.Last().Value, ColumnDelimiter, true));
                            for (int i = srow.Count; i < dimensionNames.Count; i++)
                            {
                                srow.Add(new SCell(string.Empty, ColumnDelimiter, urlAsText));
                            }
                        }
                    }
                }

                // Rebuilt for each row, so HtmlEncode is looked up once per series per row.
                Dictionary<Guid, bool> htmlEncodeBySeries = new Dictionary<Guid, bool>();
                foreach (GridCell cell in row.Cells)
                {
                    // Null cells add no column to the row.
                    if (cell != null)
                    {
                        string val;
                        var series = gridData
                            .Component
                            .DataDefinition
                            .Series.FirstOrDefault(el => el.SeriesId == cell.SeriesId);

                        var dimensionItem = GetDimensionItem(series, gridData);

                        // Numeric raw values without a translation table are written with their
                        // own ToString. On the other branch GetValue returns cell.Value unchanged,
                        // because only non-numeric or translated values reach it.
                        if (!UseFormattedValue(cell.RawValue) && dimensionItem?.TranslationTable == null)
                        {
                            val = cell.RawValue.ToString();
                        }
                        else
                        {
                            val = GetValue(
                                cell.RawValue,
                                cell.Value,
                                out CellType _,
                                series: series,
                                dimensionItem: dimensionItem);
                        }

                        if (!htmlEncodeBySeries.TryGetValue(cell.SeriesId, out var htmlEncode))
                        {
                            htmlEncode = GetHtmlEncode(gridData.Component, cell.SeriesId);
                            htmlEncodeBySeries[cell.SeriesId] = htmlEncode;
                        }

                        srow.Add(new SCell(val, ColumnDelimiter, urlAsText, htmlEncode));
                    }
                }

                srow = null;
            }
        }

        /// <summary>
        /// Returns the existing row when rowIdx is already created. Otherwise it appends a new row
        /// and sets _rowIndex to the index after it.
        /// </summary>
        private SRow GetRow(int rowIdx)
        {
            if (rowIdx <= _rows.Count)
            {
                return _rows[rowIdx - 1];
            }

            _rowIndex = rowIdx + 1;
            var srow = new SRow();
            _rows.Add(srow);
            return srow;
        }

        private SRow GetRow()
        {
            return GetRow(_rowIndex);
        }

        private bool UseFormattedValue(object rawValue)
        {
            return !ExportHelper.IsNumericType(rawValue);
        }
    }
}
