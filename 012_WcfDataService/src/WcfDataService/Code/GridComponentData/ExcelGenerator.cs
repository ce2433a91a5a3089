/*
 * Builds an Excel XML Spreadsheet 2003 workbook as a byte array, with one worksheet for each grid
 * in _gridsData and, when _error is set, an extra sheet holding its message placed before them.
 * For each grid, _rows is cleared, and header rows and data rows are then filled as StringBuilders
 * addressed by 1-based row number. Each builder is wrapped in a Row element and written into the
 * sheet. GetRow(int) records the next free row number in _rowIndex, and GetRow() uses that value,
 * so the data rows always come after the header rows.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using IxbeDor.Insight.Common;
using TypeUtils = IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;

#endregion

namespace WcfDataService.Code.GridComponentData
{
    internal class ExcelGenerator : BaseExcelGenerator
    {
        /// <summary>
        /// Opens the workbook and declares the spreadsheet namespaces, so the ss: prefix used in
        /// every Cell and Worksheet resolves; Generate closes it with XmlFooterTemplate.
        /// </summary>
        private const string XmlHeaderTemplate =
           @"<?xml version=""1.0""?>
<?mso-application progid=""Excel.Sheet""?> 
<Workbook xmlns=""urn:schemas-microsoft-com:office:spreadsheet"" 
xmlns:o=""urn:schemas-microsoft-com:office:office""  
xmlns:x=""urn:schemas-microsoft-com:office:excel""
xmlns:ss=""urn:schemas-microsoft-com:office:spreadsheet""
xmlns:html=""http://www.w3.org/TR/REC-html40"">
<DocumentProperties xmlns=""urn:schemas-microsoft-com:office:office""> 
 <Version>11.9999</Version> 
 </DocumentProperties> 
 <ExcelWorkbook xmlns=""urn:schemas-microsoft-com:office:excel""> 
 <ProtectStructure>False</ProtectStructure> 
 <ProtectWindows>False</ProtectWindows> 
 </ExcelWorkbook> 
 ";

        private const string XmlFooterTemplate = "\r\n</Workbook>";
        /// <summary>
        /// {0} is the sheet name, inserted without encoding.
        /// </summary>
        private const string XmlWoorksheetOpen = "<Worksheet ss:Name=\"{0}\"> <Table> ";

        private const string XmlWoorksheetClose =
           @"  </Table> 
  <WorksheetOptions xmlns=""urn:schemas-microsoft-com:office:excel""> 
   <ProtectObjects>False</ProtectObjects> 
   <ProtectScenarios>False</ProtectScenarios> 
  </WorksheetOptions> 
 </Worksheet> ";

        /// <summary>
        /// Holds the rows of the sheet currently being built; entry n-1 is row n.
        /// </summary>
        private List<StringBuilder> _rows = new List<StringBuilder>();

        internal ExcelGenerator(ReportFiltersData reportFiltersData, bool flatExport)
           : base(reportFiltersData, flatExport) { }

        internal override byte[] Generate()
        {
            var result = new StringBuilder();

            result.Append(XmlHeaderTemplate);

            // to fetch an error message.
            if (_error != null)
            {
                // The error sheet has one row with the message in column 1.
                result.Append(string.Format(XmlWoorksheetOpen, "Sheet"));
                result.Append(GetRow(GetCell(BaseExcelGenerator.CellType.String, _error.Message, 1)));
                result.Append(XmlWoorksheetClose);
            }

            for (int i = 0; i < _gridsData.Count; i++)
            {
                var gridData = _gridsData[i];

                // Replaced for each grid so that GetRow(int) does not return rows from the
                // previous sheet.
                _rows = new List<StringBuilder>();
                // The sheet name is derived from the grid and its 1-based position in the
                // workbook.
                string sheetName = GetUniqueSheetName(gridData, ReportFiltersData.GridComponentsData[i], i + 1);

                result.Append(string.Format(XmlWoorksheetOpen, sheetName));

                CreateHeaders(gridData);
                CreateDataRows(gridData);

                _rows.ForEach(row => result.Append(GetRow(row.ToString())));

                result.Append(XmlWoorksheetClose);
            }

            result.Append(XmlFooterTemplate);

            // The whole document is turned into bytes in one step, using the shared encoding from
            // TypeUtils.
            return TypeUtils.TypeConversion.Encoding.GetBytes(result.ToString());
        }

        private void CreateDataRows(GridData gridData)
        {
            bool exportUrlAsText = gridData.ExportUrlAsText;
            var dimensionNames = gridData.DimensionNames(_project).ToList();

            StringBuilder rowContent = null;
            // Gives each data row a new builder, because rowContent is set back to null at the end
            // of every row.
            DimensionHolders.Clear();

            foreach (var row in gridData.Rows)
            {
                if (rowContent == null)
                    rowContent = GetRow();

                if (gridData.HasDimensionColumn())
                {
                    if (IsTotal(row))
                    {
                        var total = GetTotalName(row, gridData);
                        rowContent.Append(GetCell(BaseExcelGenerator.CellType.String, total, 1, exportUrlAsText));
                    }
                    else
                    {
                        //This Logic is for FlatExport(New or Old with FlatList option enable) to include All Dimensions
                        if (_flatExport)
                        {
                            for (int i = 0; i < dimensionNames.Count; i++)
                            {
                                // Rows with fewer dimension values than there are dimension names
                                // get empty cells, so the value columns still line up.
                                var value = i < row.DimensionValues.Count ? row.DimensionValues[i].Value :
                                   string.Empty;
                                rowContent.Append(GetCell(BaseExcelGenerator.CellType.String, value, i + 1, exportUrlAsText));
                            }
                        }
                        else
                        {
                            // Writes only the deepest dimension value, in the column that matches
                            // the row's depth. For example, a row with 2 values puts its last
                            // value in column 2, which shows the nesting as indentation.
                            rowContent.Append(GetCell(BaseExcelGenerator.CellType.String, row.DimensionValues[row.DimensionValues.Count - 1].Value, row.DimensionValues.Count, exportUrlAsText));
                        }
                    }
                }

                // Value columns start after the dimension columns. With 2 dimensions, the first
                // non-null cell goes to column 3.
                int cellNum = dimensionNames.Count;
                // Caches the encode flag per series, for this row only, so GetHtmlEncode is called
                // once per series.
                Dictionary<Guid, bool> encodeSerieMap = new Dictionary<Guid, bool>();

                foreach (GridCell cell in row.Cells)
                {
                    if (cell == null)
                        continue;

                    // The column number is increased before the RawValue check, so a cell with no
                    // value leaves an empty column and later cells keep their places.
                    cellNum++;

                    if (cell.RawValue == null)
                        continue;

                    var series = gridData.Component.DataDefinition.Series.FirstOrDefault(el => el.SeriesId == cell.SeriesId);

                    var dimensionItem = GetDimensionItem(series, gridData);

                    CellType type;
                    string value = GetValue(cell.RawValue, cell.Value, out type, false, series, dimensionItem);

                    int index = gridData.Rows.IndexOf(row);

                    var gridAppearance = gridData.GridAppearance as MetricGridAppearance;
                    // When the next row has more dimension values, this row is a subtotal, and
                    // HideSubtotals replaces its value with a blank.
                    if (gridData.GridAppearance is MetricGridAppearance && gridAppearance.HideSubtotals
                        && gridData.Rows.Count > index + 1 && row.DimensionValues.Count < gridData.Rows[index + 1].DimensionValues.Count)
                    {
                        value = " ";
                    }

                    if (!encodeSerieMap.TryGetValue(cell.SeriesId, out var htmlEncode))
                    {
                        htmlEncode = GetHtmlEncode(gridData.Component, cell.SeriesId);
                        encodeSerieMap[cell.SeriesId] = htmlEncode;
                    }

                    rowContent.Append(GetCell(type, value, cellNum, exportUrlAsText, htmlEncode: htmlEncode));
                }

                rowContent = null; // flag for a next loop iteration.
            }
        }

        protected override void CreateHeaders(GridData gridData, List<GridCell> captionCells, int deepIdx, bool exportUrlAsText)
        {
            if (captionCells.Count == 0) return;

            // Each nesting level of captions writes to its own row: deepIdx 1 is the first row,
            // and children go to the next row.
            var row = GetRow(deepIdx);
            // Counts the cells already in this header row by how much shorter the text gets once
            // every "<Cell" is removed. For example, 3 cells shorten it by 15 characters, 15 / 5
            // gives 3; the extra columns of merged cells are then added, and the next cell gets
            // the index after them.
            int colIndex = (row.Length - row.ToString().Replace("<Cell", "").Length) / "<Cell".Length
                + MergedColumns(row.ToString());

            foreach (GridCell cell in captionCells)
            {
                // A caption spans one column less than the value MaxChildren returns, and never
                // less than zero. For example, a result of 3 gives MergeAcross 2, so the caption
                // covers 3 columns and the next caption starts 3 columns later.
                int mergedCount = Math.Max(0, MaxChildren(cell.Children, 0, new List<int>()) - 1);
                string xmlCell = GetCell(BaseExcelGenerator.CellType.String, cell.Value, ++colIndex, exportUrlAsText, mergedCount);
                colIndex += mergedCount;
                row.Append(xmlCell);
            }

            // Children are written only after every sibling on this level has been placed, and
            // each child then appends to the next row after the cells already there.
            foreach (GridCell cell in captionCells)
            {
                CreateHeaders(gridData, cell.Children, deepIdx + 1, exportUrlAsText);
            }
        }

        /// <summary>
        /// For string cells, TryGetUrlValue may replace the value, but only when htmlEncode is
        /// false. The value is HTML-encoded in every case before it goes into the XML, and the name
        /// of the CellType becomes ss:Type.
        /// </summary>
        private static string GetCell(BaseExcelGenerator.CellType type, string value, int colIndex, bool urlAsText = false, int mergedCount = 0, bool htmlEncode = false)
        {
            if (value != null && type == BaseExcelGenerator.CellType.String)
            {
                var result = BaseExcelGenerator.TryGetUrlValue(value, urlAsText);
                if (result != null && !htmlEncode)
                    value = result;
            }

            if (mergedCount > 0)
            {
                return string.Format(
                    "<Cell ss:Index=\"{0}\" ss:MergeAcross=\"{3}\"><Data ss:Type=\"{1}\">{2}</Data></Cell>",
                    colIndex,
                    type,
                    HttpUtility.HtmlEncode(value),
                    mergedCount);
            }

            return string.Format(
                "<Cell ss:Index=\"{0}\"><Data ss:Type=\"{1}\">{2}</Data></Cell>",
                colIndex,
                type,
                HttpUtility.HtmlEncode(value));
        }

        /// <summary>
        /// Adds up every MergeAcross value in a row. For example, cells with "2" and "1" give 3
        /// extra columns that the cell count alone does not include.
        /// </summary>
        private static int MergedColumns(string rowText)
        {
            const string mergeAttr = "ss:MergeAcross=\"";
            int total = 0;
            int pos = rowText.IndexOf(mergeAttr, StringComparison.Ordinal);
            while (pos >= 0)
            {
                pos += mergeAttr.Length;
                int end = rowText.IndexOf('"', pos);
                total += int.Parse(rowText.Substring(pos, end - pos));
                // Searches again from the closing quote, so the same attribute is not counted
                // twice.
                pos = rowText.IndexOf(mergeAttr, end, StringComparison.Ordinal);
            }
            return total;
        }

        private static string GetRow(string rowContent)
        {
            return string.Format("<Row>{0}</Row>", rowContent);
        }

        private StringBuilder GetRow(int rowIdx)
        {
            // Row numbers already in _rows return their existing builder. Any higher number adds
            // exactly one new builder and sets _rowIndex to that number plus 1.
            if (rowIdx <= _rows.Count)
                return _rows[rowIdx - 1];

            _rowIndex = rowIdx + 1;

            var result = new StringBuilder();
            _rows.Add(result);

            return result;
        }

        /// <summary>
        /// Uses the row number stored by the last call to GetRow(int) that created a row. For
        /// example, after two header rows _rowIndex is 3, and each call then adds a new row.
        /// </summary>
        private StringBuilder GetRow()
        {
            return GetRow(_rowIndex);
        }
    }
}
