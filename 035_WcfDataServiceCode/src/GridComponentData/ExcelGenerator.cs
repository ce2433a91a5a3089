/*
 * Builds an Excel SpreadsheetML workbook as encoded bytes, with one worksheet per entry in
 * _gridsData. Generate writes the workbook header, then for each grid clears the shared _rows
 * buffer, calls CreateHeaders and then CreateDataRows to fill it, and wraps each buffered row in a
 * Row element before closing the sheet. Row buffers come from GetRow, whose _rowIndex cursor moves
 * past each new row, so header rows have to exist before data rows are requested. Every cell
 * carries an explicit ss:Index, so a skipped column leaves a gap rather than shifting later cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using IxbeDor.Insight.Common.TypeUtils;

using IxbeDor.Insight.DataDefs.Project;

using DataUpdater.Protocol;
using WcfDataService.Code.InsightService;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace WcfDataService.Code.GridComponentData
{
    internal class ExcelGenerator : BaseExcelGenerator
    {
        internal ExcelGenerator(IList<GridComponentData> componentsData, SessionDocuments sessionDocuments, ProjectStorageHolder project, LoginDataMap userProperties,bool flatExport)
            : base(componentsData, sessionDocuments, project, userProperties,flatExport)
        {
        }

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

        private const string XmlFooterTemplate =
            @"
</Workbook>";

        private const string XmlWoorksheetOpen =
            @"<Worksheet ss:Name=""{0}""> <Table> ";

        private const string XmlWoorksheetClose =
            @"  </Table> 
  <WorksheetOptions xmlns=""urn:schemas-microsoft-com:office:excel""> 
   <ProtectObjects>False</ProtectObjects> 
   <ProtectScenarios>False</ProtectScenarios> 
  </WorksheetOptions> 
 </Worksheet> ";

        List<StringBuilder> _rows = new List<StringBuilder>();

        internal override byte[] Generate()
        {
            StringBuilder body = new StringBuilder();

            body.Append(XmlHeaderTemplate);

            for (int index = 0; index < _gridsData.Count; index++)
            {
                var gridData = _gridsData[index];

                // A fresh list per grid keeps header and data rows of one worksheet out of the
                // next.
                _rows = new List<StringBuilder>();

                // The view name at the same position as the grid is passed along, so _viewNames
                // must be at least as long as _gridsData.
                var worksheetName = GetUniqueSheetName(gridData.Title, _viewNames[index]);

                body.Append(string.Format(XmlWoorksheetOpen, SecurityElement.Escape(worksheetName)));

                CreateHeaders(gridData);

                CreateDataRows(gridData);

                _rows.ForEach(row => body.Append(GetRow(row.ToString())));

                body.Append(XmlWoorksheetClose);

            }
            body.Append(XmlFooterTemplate);

            return TypeConversion.Encoding.GetBytes(body.ToString());
        }

        private void CreateDataRows(GridData gridData)
        {
            var exportUrlAsText = gridData.ExportUrlAsText;

            var dimensionsNames = gridData.DimensionNames().ToList();
            
            List<string> tempValue = new List<string>{string.Empty};
            
            StringBuilder data = null;
            foreach (GridRow row in gridData.Rows)
            {
                // A new buffer is taken only when the previous row released it; a flat-export row
                // skipped by continue keeps its buffer for the next grid row.
                if (data == null) data = GetRow();

                int colIndex = 0;

                if (gridData.HasDimensionColumn())
                {
                    // The dimension depth of the row gives its column: depth 1 goes to column 1,
                    // depth 2 to column 2, and so on.
                    colIndex = row.DimensionValues.Count - 1;

                    if (colIndex == -1) //scope
                    {
                        colIndex = 0;

                        data.Append(GetCell(CellType.String, row.ScopeCell.Value, 1, exportUrlAsText));
                      }
                    else
                      // dimmension
                      if (_flatExport)
                      {

                          // Keeps the path of dimension values from the top level down. The list
                          // is cut back to depth minus one entries and then gets this row's value,
                          // so at depth 2 after [a, b] it becomes [a, c].
                          if (tempValue.Count >= row.DimensionValues.Count)
                          {
                              tempValue.RemoveRange(row.DimensionValues.Count - 1,
                                      tempValue.Count - row.DimensionValues.Count + 1);
                          }
                          
                          tempValue.Add(row.ScopeCell.Value);

                          // Only rows at the deepest level are written in flat mode, each carrying
                          // its full path; shallower rows are skipped together with their data
                          // cells.
                          if (tempValue.Count!=dimensionsNames.Count)
                          {
                              continue;
                          }
                          for (int i = 0; i < row.DimensionValues.Count; i++)
                          {
                              data.Append(GetCell(CellType.String, tempValue[i], i + 1, exportUrlAsText));
                          }

                      }
                      else
                      {

                      data.Append(GetCell(CellType.String, row.ScopeCell.Value, colIndex + 1, exportUrlAsText));
                      }

                }

                // Data cells start after all dimension columns, so with two dimension names the
                // first cell goes to column 3.
                colIndex = dimensionsNames.Count;
                foreach (GridCell cell in row.Cells)
                {
                    // A null cell takes no column, but a cell with a null RawValue keeps its
                    // column and is left empty.
                    if (cell == null) continue;
                    colIndex++;
                    if (cell.RawValue == null) continue;
                    CellType type;
                    string value = GetValue(cell.RawValue, cell.Value,out type);
                    data.Append(GetCell(type, value, colIndex, exportUrlAsText));
                }
                // Releasing the buffer makes the next grid row request a new sheet row.
                data = null;
            }
        }

        protected override void CreateHeaders(GridData gridData, List<GridCell> captionCells, int deepIdx, bool exportUrlAsText )
        {
            // Empty caption lists end the recursion.
            if (captionCells.Count == 0) return;

            var row = GetRow(deepIdx);
            // Reads the index and merge width of the last cell already in this header row to find
            // the last column used, so siblings from another parent continue after it. For example,
            // a last cell at ss:Index 2 merged across 1 gives 3, and the next cell gets ss:Index 4.
            int colIdx = LastUsedColumn(row.ToString());
            foreach (GridCell cell in captionCells)
            {
                // The cell spans MaxChildren columns, written as that count minus one extra merged
                // columns, and colIdx then moves past the whole span.
                int mergedCount = Math.Max(0, MaxChildren(cell.Children, 0, new List<int>()) - 1);
                var cellData = GetCell(CellType.String, cell.Value, ++colIdx, exportUrlAsText, mergedCount);
                colIdx += mergedCount;
                row.Append(cellData);
            }

            // All cells of this level are placed before any children, so row deepIdx + 1 is filled
            // left to right across every parent.
            foreach (GridCell child in captionCells)
            {
                CreateHeaders(gridData, child.Children, deepIdx + 1, exportUrlAsText);
            }
        }



        private static string GetCell(CellType type, string value, int colIndex, bool urlAsText = false, int mergedCount = 0)
        {
            // Only string cells may be replaced by the text TryGetUrlValue returns.
            if (value != null && type == CellType.String)
            {
                string text;
                if ((text = TryGetUrlValue(value, urlAsText)) != null)
                    value = text;
            }

            // Escaping keeps values with characters such as < or & from breaking the XML.
            value = SecurityElement.Escape(value);

            return mergedCount <= 0 ?
                string.Format(@"<Cell ss:Index=""{0}""><Data ss:Type=""{1}"">{2}</Data></Cell>", colIndex, type, value) :
                string.Format(@"<Cell ss:Index=""{0}"" ss:MergeAcross=""{3}""><Data ss:Type=""{1}"">{2}</Data></Cell>",
                    colIndex, type, value, mergedCount);
        }

        private static int LastUsedColumn(string row)
        {
            const string indexMarker = "<Cell ss:Index=\"";
            const string mergeMarker = "ss:MergeAcross=\"";
            int start = row.LastIndexOf(indexMarker, StringComparison.Ordinal);
            // A row with no cells yet gives 0, so its first cell gets ss:Index 1.
            if (start < 0) return 0;
            start += indexMarker.Length;
            int end = row.IndexOf('"', start);
            int col = int.Parse(row.Substring(start, end - start));
            int tagEnd = row.IndexOf('>', end);
            // The merge attribute is searched for only between the index value and the end of that
            // cell's opening tag, so a merge on an earlier cell is never counted.
            int merge = row.IndexOf(mergeMarker, end, tagEnd - end, StringComparison.Ordinal);
            if (merge >= 0)
            {
                merge += mergeMarker.Length;
                col += int.Parse(row.Substring(merge, row.IndexOf('"', merge) - merge));
            }
            return col;
        }

        private static string GetRow(string rowContent)
        {
            return string.Format("<Row>{0}</Row>", rowContent);
        }


        private StringBuilder GetRow(int rowIdx)
        {
            // Row numbers start at 1; a number already created returns the existing buffer.
            if (rowIdx <= _rows.Count)
            {
                return _rows[rowIdx - 1];
            }

            // The cursor moves one past the new row, so the next parameterless GetRow call creates
            // the row below it.
            _rowIndex = rowIdx + 1;
            var row = new StringBuilder();
            _rows.Add(row);
            return row;
        }

        private StringBuilder GetRow()
        {
            // Used for data rows, which each take the next free row after the headers.
            return GetRow(_rowIndex);
        }
    }
}
