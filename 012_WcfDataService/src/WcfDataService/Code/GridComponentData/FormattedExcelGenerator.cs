/*
 * Builds an Excel workbook from grid component data, with one worksheet per grid holding a title
 * block, optional filter lines, a multi-level caption header with merged cells and styled data
 * rows. Generate sets the order: CreateTitles fixes _startTableRow, CreateHeaders writes caption
 * rows and raises _rowIndex to the deepest one, then an XML writer is opened, the title and header
 * rows are copied into it, and CreateDataRows streams the data rows below them. CreateCellFormat
 * turns series, metric, session and date-time format names into Excel number format strings and
 * combines them with style colours and fonts. The finished package is returned as bytes after the
 * session bookmark is deleted.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using WcfDataService.Code.Excel;
using Font = DocumentFormat.OpenXml.Spreadsheet.Font;
using Format = IxbeDor.Insight.DataDefs.AuthenticationCore.Format;

namespace WcfDataService.Code.GridComponentData
{
  internal class FormattedExcelGenerator : BaseExcelGenerator
  {
    /// <summary>
    /// Static, so every instance shares it; CreateCommonFormats overwrites it on each Generate with
    /// a bold format in the document's normal font.
    /// </summary>
    private static uint _dateRangeFormatId;

    /// <summary>
    /// Static and reassigned by CreateCommonFormats; holds a default format used for plain text
    /// such as filter lines.
    /// </summary>
    private static uint _dataFormatId;

    private ExcelDocument _excel;

    /// <summary>
    /// Thin border created once per document and attached to every format built by
    /// CreateCellFormat.
    /// </summary>
    private uint _commonBorderId;

    private SnapshotClient _snapshotClient;

    /// <summary>
    /// Rightmost data column and last row used to measure widths, both set by CreateDataRows and
    /// used after the XML writer is closed.
    /// </summary>
    private int _maxColumnIndex;

    private int _endHeaderRow;

    /// <summary>
    /// Worksheet row where the caption header starts; reset to 0 per sheet and then set by
    /// CreateTitles.
    /// </summary>
    private int _startTableRow = 7;
    /// <summary>
    /// Depth of the first caption level that had cells; -1 until CreateHeaders sees one, and reset
    /// for each sheet.
    /// </summary>
    private int _startDeep = -1;

    /// <summary>
    /// View lookup result and size used to start the snapshot client; the size keeps the defaults
    /// when no view component is found.
    /// </summary>
    private Guid _viewId = Guid.Empty;
    private int _viewWidth = 1024;
    private int _viewHeight = 768;

    /// <summary>
    /// Cache of loaded metrics keyed by metric id, filled by GetFormatName so each metric document
    /// is loaded once per generator.
    /// </summary>
    private readonly Dictionary<Guid, Metric> _metrics = new Dictionary<Guid, Metric>();

    // For now this is always true, might change on the future
    private bool _useXmlWriter = true;

    internal FormattedExcelGenerator(ReportFiltersData reportFiltersData, bool flatExport)
      : base(reportFiltersData, flatExport)
    {
    }

    /// <summary>
    /// Runs titles, headers and data rows for each sheet in that order, because data rows start at
    /// the _rowIndex left by the header step.
    /// </summary>
    internal override byte[] Generate()
    {
      // Do grid generation
      _excel = new ExcelDocument();
      // An error from the base generator is written as a single-cell row ahead of any sheet
      // content.
      if (_error != null)
      {
        _excel.StartRow();
        _excel.AddCell(1, _error.Message, CellValues.String, _dataFormatId);
        _excel.EndRow();
      }

      CreateCommonFormats();

      // Grids and grid component entries are paired by index, so both lists must have matching
      // order and at least as many component entries as grids.
      for (var sheetIdx = 0; sheetIdx < _gridsData.Count; sheetIdx++)
      {
        GridData gridData = _gridsData[sheetIdx];
        GridComponentData gridComponentData = ReportFiltersData.GridComponentsData[sheetIdx];

        _excel.CurrentSheetIndex = sheetIdx;
        var sheetName = GetUniqueSheetName(gridData, gridComponentData, sheetIdx + 1);
        _excel.SetSheetName(sheetIdx, sheetName);
        _startTableRow = 0;

        CreateTitles(gridData, gridComponentData);

        _rowIndex = _startTableRow;
        _startDeep = -1;
        CreateHeaders(gridData);

        if (_useXmlWriter)
        {
          // Titles and headers were built in the in-memory document, so they are copied into the
          // new writer before any data row is streamed after them.
          _excel.CreateXmlWriter();
          CopyTitlesAndHeaders();
        }

        CreateDataRows(gridData);

        if (_useXmlWriter)
        {
          _excel.CloseXmlWriter();
          // Widths are measured over the header rows and the first data rows, with the bounds
          // saved by CreateDataRows.
          _excel.AdjustColumnsWidth(1, _maxColumnIndex, _startTableRow, _endHeaderRow);
        }
      }

      // A failure while stopping the snapshot engine is ignored so the workbook is still returned.
      try
      {
        _snapshotClient?.StopEngine();
      }
      catch
      {
      }

      _snapshotClient = null;

      Stream stream = _excel.Close();
      var br = new BinaryReader(stream);
      // The stream position is rewound to the start before the reader takes the whole length as
      // bytes.
      stream.Position = 0;
      var results = br.ReadBytes((int)stream.Length);

      // flush data service session
      ReportFiltersData.DeleteBookmark();

      return results;
    }

    private void CopyTitlesAndHeaders()
    {
      // Copies rows 1 through _rowIndex, which after CreateHeaders is the deepest header row, so
      // every title, filter and caption row reaches the writer.
      for (var idx = 1; idx < (_rowIndex + 1); idx++)
      {
        _excel.CopyRow(idx);
      }
    }

    [Obsolete]
    private bool ExportChartAsImage(GridComponentData gridComponentData, Component component)
    {
      // Sends the component's ancestors except the component itself to the snapshot call; the
      // client is created once and reused for later charts.
      var parentIds = gridComponentData.ParentIds.Where(parentId => parentId != component.Id).ToArray();

      if (_snapshotClient == null)
      {
        if (_viewId == Guid.Empty)
        {
          IIdentifiable view = null;
          // Uses the component's direct parent when it loads as a view, otherwise the first
          // ancestor that does; the found view's size replaces the default snapshot size.
          if (component.ParentId != Guid.Empty && _project.Work.TryLoadDocument(component.ParentId, null, out view, "View"))
          {
            _viewId = component.ParentId;
          }
          else if (parentIds.Any(parentId => _project.Work.TryLoadDocument(parentId, null, out view, "View")))
          {
            _viewId = view.Id;
          }

          var viewComponent = view as ViewComponent;
          if (viewComponent != null)
          {
            _viewWidth = (int)viewComponent.Appearance.ViewWidth;
            _viewHeight = (int)viewComponent.Appearance.ViewHeight;
          }
        }

        if (_viewId != Guid.Empty)
        {
          _snapshotClient = new SnapshotClient(WebServiceProvider.Instance, false);

          var bookmarksList = new List<string>();
          _snapshotClient.Initialize(_project.Project.ProjectId, _viewId, ReportFiltersData.BookmarkId, _sessionDocuments.Session.Id, bookmarksList, _viewWidth, _viewHeight, false);
        }
      }

      if (_snapshotClient != null)
      {
        // The snapshot arrives as base64 text and is decoded into image bytes placed at the
        // current row; false means no view was found to render from.
        byte[] imageAsBytes = Convert.FromBase64String(_snapshotClient.GetSnapshot(parentIds, component));
        _excel.AddImage(imageAsBytes, _rowIndex);
        return true;
      }

      return false;
    }

    private void CreateTitles(GridData gridData, GridComponentData gridComponentData)
    {
      FormatData formatData = CreateFormatData(false, gridData.TitleStyle);
      formatData.Alignment.Horizontal = HorizontalAlignmentValues.Left;
      // Title uses the grid's title style, forced to left alignment.
      uint titleFormatId = _excel.AddCellFormat(formatData, string.Empty, 0);

      string title = GetTitle(gridData, gridComponentData, _excel.CurrentSheetIndex + 1);
      string dateRange = gridData.TimeInterval == null ? string.Empty : string.Format("{0} - {1}", gridData.TimeInterval.From, gridData.TimeInterval.To);
      // Title goes to row 2 and the date range, empty without a time interval, to row 4.
      _excel.AddCell(2, title, CellValues.String, titleFormatId);
      _excel.AddCell(4, dateRange, CellValues.String, _dateRangeFormatId);

      // Filter lines start right after the date range row; each written line advances
      // _startTableRow by one.
      _startTableRow = 4;

      if (gridComponentData.GridAppearance.GridPrintSettings.ShowFilters)
      {
        foreach (GroupFilter filter in gridComponentData.Filters)
        {
          foreach (DimensionFilterValues filterValues in filter.DimensionValues)
          {
            // A filter is listed only when it also appears among the grid's common filters, is not
            // a time filter and has at least one value.
            if (gridData.CommonFilters.DimensionValues.Contains(filterValues) && !filterValues.IsTimeFilter && filterValues.Values.Count > 0)
            {
              _excel.AddCell(++_startTableRow, filterValues.DimensionId, CellValues.String, _dataFormatId);
              _excel.AddCell(_startTableRow, filterValues.ToStringRepresentation(), CellValues.String, _dataFormatId);
            }
          }
        }
      }

      if (gridComponentData.GridAppearance.GridPrintSettings.ShowGridFilter)
      {
        // Advances one row even when no grid filter line follows, leaving a blank row before the
        // series filters.
        _startTableRow++;

        var gridAppearance = ComponentAppearanceHelper.TryGetGridAppearance(gridComponentData.Component);
        if (gridAppearance != null && gridAppearance.ComponentType == EComponentType.DiagramGrid)
        {
          FilterItem opDimension = gridComponentData.Component.DataDefinition.FilterItem;
          if (opDimension.Values != null && opDimension.Values.Length != 0)
          {
            // With two or more values the first two are shown as "[a, b]", otherwise the single
            // value, e.g. "Price between [10, 20]".
            object opDimensionVal = opDimension.Values.Length > 1 ? string.Format("[{0}, {1}]", opDimension.Values[0], opDimension.Values[1]) : opDimension.Values[0];
            string opDimensionCaption = gridAppearance.DimensionSeriesAppearance.Caption;
            string opDimensionOperator = opDimension.OperatorType.GetEnumDescription();

            var opDimensionString = string.Format("{0} {1} {2}", opDimensionCaption, opDimensionOperator, opDimensionVal);
            _excel.AddCell(++_startTableRow, opDimensionString, CellValues.String, _dataFormatId);
          }
        }

        // Only series whose own filter has values produce a line, formatted as caption, operator
        // description and value.
        IEnumerable<BaseSeries> filteredSeries = gridComponentData.Component.DataDefinition.Series.Where(s => s.DataDefinition.FilterItem.Values != null && s.DataDefinition.FilterItem.Values.Length != 0);
        foreach (BaseSeries series in filteredSeries)
        {
          var operatorType = series.DataDefinition.FilterItem.OperatorType.GetEnumDescription();
          FilterItem opSeries = series.DataDefinition.FilterItem;
          object opSeriesVal = opSeries.Values.Length > 1 ? string.Format("[{0}, {1}]", opSeries.Values[0], opSeries.Values[1]) : opSeries.Values[0];
          var opSeriesString = string.Format("{0} {1} {2}", series.Appearance.Caption, operatorType, opSeriesVal);
          _excel.AddCell(++_startTableRow, opSeriesString, CellValues.String, _dataFormatId);
        }
      }

      // Leaves a gap of three rows; e.g. two filter lines and no grid filter give rows 5 and 6 for
      // filters and the header starting at row 9.
      _startTableRow += 3;
    }

    /// <summary>
    /// Writes one caption level per call on row deepIdx, then recurses for the children on the next
    /// row, so row numbers grow with depth.
    /// </summary>
    protected override void CreateHeaders(GridData gridData, List<GridCell> captionCells, int deepIdx, bool exportUrlAsText)
    {
      if (captionCells.Count == 0)
      {
        return;
      }

      if (_startDeep == -1)
      {
        _startDeep = deepIdx;
      }

      foreach (GridCell captionCell in captionCells)
      {
        var childrenList = new List<int>();
        // MaxChildren gives how many columns this caption spans; the caption text is repeated in
        // each spanned cell and the range is merged horizontally, e.g. 3 gives three cells merged
        // on this row.
        int maxChildren = MaxChildren(captionCell.Children, 0, childrenList);

        var cellsArray = new List<int>();

        // Column positions are read from the row's current cell count before each cell is added,
        // so the first and last entries bound the merge.
        cellsArray.Add(_excel.CellCount(deepIdx) + 1);

        var series = gridData.Component.DataDefinition.Series.FirstOrDefault(el => el.SeriesId == captionCell.SeriesId);

        bool _;
        bool isIntervalFormat;
        uint cellFormat = CreateCellFormat(series, captionCell.GridCellStyle, out _, out isIntervalFormat);

        int cellId = _excel.AddCell(deepIdx, captionCell.Value, CellValues.String, cellFormat);

        for (int tmp = 1; tmp < maxChildren; tmp++)
        {
          cellsArray.Add(_excel.CellCount(deepIdx) + 1);
          cellId = _excel.AddCell(deepIdx, captionCell.Value, CellValues.String, cellFormat);
        }

        if (cellsArray.Count > 1)
        {
          _excel.MergeCells(cellsArray[0], deepIdx, cellsArray[cellsArray.Count - 1], deepIdx);
        }

        CreateHeaders(gridData, captionCell.Children, deepIdx + 1, exportUrlAsText);

        // On the top caption level, a caption spanning at most one column but having nested levels
        // gets its text from the first non-empty descendant when it is empty.
        if (_startDeep == deepIdx && maxChildren <= 1 && childrenList.Count > 0)
        {
          if (string.IsNullOrEmpty(captionCell.Value))
          {
            var firstNotEmpty = GetFirstChildNonemptyValue(captionCell.Children);
            _excel.AddCell(deepIdx, cellId, firstNotEmpty, CellValues.String, cellFormat);
          }

          int start = _startDeep;
          int end = start + childrenList.Count;
          // With no child columns the cell is merged downward across the nested level rows, e.g.
          // start row 5 and two nested levels merge rows 5 to 7.
          if (maxChildren == 0)
          {
            _excel.MergeCells(cellsArray[0], start, cellsArray[0], end);
          }
        }
      }

      // _rowIndex ends at the deepest caption row, which is where data rows and the title/header
      // copy are measured from.
      _rowIndex = Math.Max(deepIdx, _rowIndex);
      _excel.AdjustColumnsWidth(1, captionCells.Count + 1, _startTableRow, _rowIndex);
    }

    /// <summary>
    /// Returns the first non-empty value among the direct cells, otherwise searches each child's
    /// subtree in order; empty string when nothing is found.
    /// </summary>
    private string GetFirstChildNonemptyValue(List<GridCell> gridCells)
    {
      var value = string.Empty;
      if (gridCells == null || gridCells.Count == 0)
      {
        return value;
      }

      GridCell firstCell = gridCells.FirstOrDefault(el => !string.IsNullOrEmpty(el.Value));
      if (firstCell != null)
      {
        return firstCell.Value;
      }

      foreach (GridCell cell in gridCells)
      {
        value = GetFirstChildNonemptyValue(cell.Children);
        if (!string.IsNullOrEmpty(value))
        {
          break;
        }
      }

      return value;
    }

    private void CreateDataRows(GridData gridData)
    {
      bool _;
      bool isIntervalFormat;
      // Data rows start directly below the deepest header row; the starting point is kept for the
      // width-measuring limit at the end.
      int originalRowIndex = _rowIndex;
      bool exportUrlAsText = gridData.ExportUrlAsText;
      int maxColumnIndex = 0;
      List<string> dimensionsNames = gridData.DimensionNames(_project).ToList();
      // Cleared before the loop so lookups made through GetDimensionItem start fresh for this
      // grid.
      DimensionHolders.Clear();

      if (gridData.Rows.Count == 0)
      {
        return;
      }

      var row_counter = 0;
      foreach (var row in gridData.Rows)
      {
        int rowIndex = ++_rowIndex;
        _excel.StartRow();
        // Dimension columns come first; totals and rows with the fixed dimension id put their text
        // in the first column and blanks in the rest.
        if (gridData.HasDimensionColumn())
        {
          // it's total row
          if (IsTotal(row))
          {
            string totalName = GetTotalName(row, gridData);
            var totalCellFormat = CreateCellFormat(null, row.ScopeCellStyle, out _, out isIntervalFormat);
            _excel.AddCell(rowIndex, totalName, CellValues.String, totalCellFormat);
            for (var i = 1; i < dimensionsNames.Count; i++)
            {
              _excel.AddCell(rowIndex, string.Empty, CellValues.String, totalCellFormat);
            }
          }
          else if (row.DimensionValues.Count == 1 && row.DimensionValues[0].Id == "ea0f98bd-d660-4481-9478-6a551eef835d")
          {
            var footerCellFormat = CreateCellFormat(null, row.ScopeCellStyle, out _, out isIntervalFormat);
            _excel.AddCell(rowIndex, row.DimensionValues[0].Value, CellValues.String, footerCellFormat);
            for (var i = 1; i < dimensionsNames.Count; i++)
            {
              _excel.AddCell(rowIndex, string.Empty, CellValues.String, footerCellFormat);
            }
          }
          else
          {
            var cellFormat = CreateCellFormat(null, row.ScopeCellStyle, out _, out isIntervalFormat, row.Background, row.Foreground);
            // Flat export fills every dimension column and pads short rows with empty cells;
            // otherwise only the deepest value is written, at the column equal to its depth.
            if (_flatExport)
            {
              for (var i = 0; i < dimensionsNames.Count; i++)
              {
                string s = i < row.DimensionValues.Count ? row.DimensionValues[i].Value : string.Empty;
                _excel.AddCell(rowIndex, s, CellValues.String, cellFormat);
              }
            }
            else
            {
              // E.g. dimension values [Region, City] give one empty cell and then City in column
              // 2.
              _excel.AddEmptyCell(row.DimensionValues.Count - 1);
              _excel.AddCell(rowIndex, row.DimensionValues.Count, row.DimensionValues[row.DimensionValues.Count - 1].Value, CellValues.String, cellFormat);
            }
          }
        }

        // Series values start after the dimension columns because cellIndex is pre-incremented
        // before each AddCell.
        int cellIndex = dimensionsNames.Count;
        // The HTML-encoding flag is looked up once per series within a row and reused for its
        // other cells.
        var seriesHtmlEncodingDictionary = new Dictionary<Guid, bool>();
        foreach (var gridCell in row.Cells)
        {
          if (gridCell == null)
            continue;

          var series = gridData.Component.DataDefinition.Series.FirstOrDefault(el => el.SeriesId == gridCell.SeriesId);
          var dimensionItem = GetDimensionItem(series, gridData);
          CellType cellType;
          var value = GetValue(gridCell.RawValue, gridCell.Value, out cellType, true, series, dimensionItem);

          bool htmlEncode;
          if (!seriesHtmlEncodingDictionary.TryGetValue(gridCell.SeriesId, out htmlEncode))
          {
            htmlEncode = GetHtmlEncode(gridData.Component, gridCell.SeriesId);
            seriesHtmlEncodingDictionary[gridCell.SeriesId] = htmlEncode;
          }

          // Text that converts to a URL is replaced only when the series does not HTML-encode its
          // values.
          if (value != null && cellType == CellType.String) 
          {
            string url1;
            if ((url1 = TryGetUrlValue(value, exportUrlAsText)) != null && !htmlEncode)
            {
              value = url1;
            }
          }

          var raw = gridCell.RawValue as string;
          // Wrap text is enabled when the raw string contains a carriage return or line feed,
          // since IndexOf returns -1 only when the character is absent.
          var cellFormat = CreateCellFormat(series, gridCell.GridCellStyle, out _, out isIntervalFormat, row.Background, row.Foreground, raw != null && Math.Max(raw.IndexOf('\r'), raw.IndexOf('\n')) > -1, cellType, gridCell.MetricId);
          EnumValue<CellValues> valueType = GetValueType(cellType);
          if (gridCell.RawValue != null)
          {
            // The variable named _ is true when a date-time format was chosen; DateTime values
            // become OLE Automation date numbers so Excel applies the format, other raw values
            // stay text.
            if (_)
            {
              valueType = CellValues.String;

              if (gridCell.RawValue is DateTime)
              {
                double d = ((DateTime)gridCell.RawValue).ToOADate();
                value = d.ToString(CultureInfo.InvariantCulture);
                valueType = CellValues.Number;
              }
            }

            // Interval formats are applied here as text, and the cell format is rebuilt without
            // the series number format so Excel does not reformat the string.
            if (isIntervalFormat)
            {
              if (gridCell.RawValue is double || gridCell.RawValue is int)
              {
                string formatName = series?.Appearance.FormatName ?? string.Empty;
                Format f = ValueFormatAssistant.GetFormat(_sessionDocuments.Formats, formatName);
                value = ValueFormatAssistant.FormatObjectValue(gridCell.RawValue, _sessionDocuments.Session.User, f);
                cellFormat = CreateCellFormat(null, row.ScopeCellStyle, out _, out isIntervalFormat, row.Background, row.Foreground);
                valueType = CellValues.String;
              }
            }
          }

          // Seems like styling for columns is valid only for empty cells. If we include value into a cell column styling is ignored.
          // Here instead of styling whole column to change cell background to "Hide subtotals" mode, we substitute value to a single space character.
          var metricGridAppearance = gridData.GridAppearance as MetricGridAppearance;
          // A row counts as a subtotal when the next row has more dimension values than it does,
          // i.e. the next row is nested under it.
          if (gridData.GridAppearance is MetricGridAppearance && metricGridAppearance.HideSubtotals && gridData.Rows.Count > row_counter + 1 && row.DimensionValues.Count < gridData.Rows[row_counter + 1].DimensionValues.Count)
          {
            value = " ";
          }

          // Empty strings are passed as null to AddCell.
          if (value == string.Empty)
          {
            value = null;
          }

          _excel.AddCell(rowIndex, ++cellIndex, value, valueType, cellFormat);
          maxColumnIndex = Math.Max(maxColumnIndex, cellIndex);
        }

        _excel.EndRow();
        ++row_counter;
      }

      // Width measurement covers at most 15 data rows, e.g. headers ending at row 10 and 100 data
      // rows give rows up to 25.
      int endHeader = Math.Min(_rowIndex, originalRowIndex + 15);
      _maxColumnIndex = maxColumnIndex;
      _endHeaderRow = endHeader;
      _excel.AdjustColumnsWidth(1, maxColumnIndex, _startTableRow, endHeader);
    }

    private static CellType GetValueType(object rawValue)
    {
      var cellType = CellType.String;
      // Strings are never treated as numbers, even when ExportHelper could read them as numeric.
      if (!(rawValue is string) && ExportHelper.IsNumericType(rawValue))
      {
        cellType = CellType.Number;
      }

      return cellType;
    }

    /// <summary>
    /// Currency is written as a number like Number; any other cell type throws ArgumentException.
    /// </summary>
    private CellValues GetValueType(CellType cellType)
    {
      switch (cellType)
      {
        case CellType.String:
          return CellValues.String;
        case CellType.Number:
        case CellType.Currency:
          return CellValues.Number;
        default:
          throw new ArgumentException(string.Format("Unexpected cell type '{0}'.", cellType));
      }
    }

    /// <summary>
    /// Must run before titles and rows are built, since they use the border and format ids it
    /// stores.
    /// </summary>
    private void CreateCommonFormats()
    {
      Font font = _excel.GetNormalFont();
      Border border = ExcelDocument.CreateBorder(BorderStyleValues.Thin);

      _commonBorderId = _excel.AddBorder(border);

      var dataFormatData = new FormatData();
      // The date-range format takes its size and family from the normal font and adds bold; the
      // data format keeps all FormatData defaults.
      var dateFormatData = new FormatData { FontSize = font.FontSize.Val, FontFamily = font.FontName.Val, IsBold = true };

      _dataFormatId = _excel.AddCellFormat(dataFormatData, string.Empty, 0);
      _dateRangeFormatId = _excel.AddCellFormat(dateFormatData, string.Empty, 0);
    }

    /// <summary>
    /// Resolves a format in order: session format by name, the server's named date-time formats,
    /// the default named date-time formats with the en-us culture, then the session "Number"
    /// format; without a series only the style is applied.
    /// </summary>
    private uint CreateCellFormat(BaseSeries series, GridCellStyle scopeCellStyle, out bool isDateTimeFormat, out bool isIntervalFormat, string rowBackground = null, string rowForeground = null, bool hasLineBreaks = false, CellType cellType = CellType.String, Guid? metricId = null)
    {
      isDateTimeFormat = false;
      isIntervalFormat = false;
      string stringFormat = string.Empty;
      if (series != null)
      {
        string formatName = GetFormatName(series, metricId);

        Format f = _sessionDocuments.Formats.GetItemOrDefault(formatName);
        if (f == null)
        {
          //Not found in current expression context, check server date time format
          DateTimeFormatInfo dateTimeFormatInfo = Culture.DateTimeFormat;
          DateTimeNamedFormat dateTimeFormat = _sessionDocuments.DateTimeFormat.NamedFormats.FirstOrDefault(el => el.Name == formatName);
          if (dateTimeFormat != null)
          {
            isDateTimeFormat = true;
            // Excel locale prefix uses the culture LCID in hex, e.g. LCID 1033 gives "[$-409]"
            // followed by the pattern and ";@".
            stringFormat = string.Format("[$-{0:X}]{1};@", Culture.LCID, dateTimeFormat.Format);
          }
          else
          {
            if (DateTimeFormat.DEFAULT_NAMED_FORMATS.TryGetValue(formatName, out DateTimeNamedFormat defaultFormat))
            {
              var defaultCultureInfo = new CultureInfo("en-us");
              // Switching to en-us separators keeps the escaping below consistent with the default
              // format being used.
              dateTimeFormatInfo = defaultCultureInfo.DateTimeFormat;
              isDateTimeFormat = true;
              //If not found in the server setup, then use the default named format
              stringFormat = string.Format("[$-{0:X}]{1};@", defaultCultureInfo.LCID, defaultFormat.Format);
            }
            else
            {
              f = _sessionDocuments.Formats.GetItemOrDefault("Number");
              stringFormat = f != null ? f.StringFormat : string.Empty;
            }
          }

          if (isDateTimeFormat)
          {
            //We need to replace time format because of a bug in excel that report errors if both Date and Time separator added incorrectly
            var notPrecededByBackSlash = "(?<!\\\\)";
            // Each date and time separator not already preceded by a backslash gets one, so Excel
            // shows it literally.
            stringFormat = Regex.Replace(stringFormat, notPrecededByBackSlash + "\\" + dateTimeFormatInfo.DateSeparator, "\\" + dateTimeFormatInfo.DateSeparator);
            stringFormat = Regex.Replace(stringFormat, notPrecededByBackSlash + "\\" + dateTimeFormatInfo.TimeSeparator, "\\" + dateTimeFormatInfo.TimeSeparator);
            //Than we need to add "\\" before any special custom symbol that should be shown as is (see https://support.office.com/en-in/article/create-a-custom-date-and-time-format-8e10b4ed-2e51-4980-a793-f80770b3d5cc?ui=en-US&rs=en-IN&ad=IN#bmcustom)
            stringFormat = stringFormat.Replace("tt", "AM/PM").Replace("f", "0");
          }
        }
        else
        {
          // Only session formats can carry the interval flag used by CreateDataRows to write
          // values as formatted text.
          isIntervalFormat = f.IntervalFormat;
          stringFormat = f.StringFormat;
          if (cellType == CellType.Currency)
          {
            // For currency cells "$" is quoted and spaces are escaped; a different culture symbol
            // is quoted too so Excel keeps it as literal text.
            stringFormat = stringFormat.Replace(@"$", "\"$\"");
            stringFormat = stringFormat.Replace(@" ", @"\ ");

            string currencySymbol = Culture.NumberFormat.CurrencySymbol;
            if (currencySymbol != @"$")
            {
              stringFormat = stringFormat.Replace(currencySymbol, "\"" + currencySymbol + "\"");
            }
          }
        }
      }

      // Explicit cell colours win over row colours; a row colour is used only when the cell style
      // leaves that colour empty.
      var desiredCellFormat = CreateFormatData(hasLineBreaks, scopeCellStyle.TextStyle,
        string.IsNullOrEmpty(scopeCellStyle.Background) ? rowBackground : scopeCellStyle.Background,
        string.IsNullOrEmpty(scopeCellStyle.Color) ? rowForeground : scopeCellStyle.Color);

      // The format is registered with the shared thin border and its id returned.
      return _excel.AddCellFormat(desiredCellFormat, stringFormat, _commonBorderId);
    }

    private string GetFormatName(BaseSeries series, Guid? metricId)
    {
      // Record series that count rows use "Number, no decimal" whatever their appearance says.
      string formatName = series is RecordSeries && ((RecordSeries)series).RollUpMethod.RollUpType == EStatementType.Count ?
        "Number, no decimal"
        : series.Appearance.FormatName;

      // A metric id on the cell can replace the series format with that metric's result format.
      if (metricId.HasValue && metricId.Value != Guid.Empty)
      {
        var metricSeries = series as MetricSeries;
        if (metricSeries != null)
        {
          Metric metric = null;
          IDocumentStorage documentStorage = _project.Work;
          if (ComponentsHelper.IsMetricGroupSeries(metricSeries))
          {
            // For metric-group series the group is loaded, the metric with the cell's id is found
            // in it and loaded, then cached; a cached metric is used without loading.
            if (!_metrics.TryGetValue(metricId.Value, out metric)
              && documentStorage.TryLoadDocument((DocumentReference<MetricGroupDocument>)metricSeries.Metric, out MetricGroupDocument metricGroup))
            {
              MetricSeries selectedMetricSeries = metricGroup.Metrics.FirstOrDefault(m => m.Metric.Id == metricId);
              if (documentStorage.TryLoadDocument((DocumentReference<Metric>)selectedMetricSeries?.Metric, out metric))
              {
                _metrics.Add(metric.Id, metric);
              }
            }
          }
          else if (string.IsNullOrEmpty(formatName) && !_metrics.TryGetValue(metricId.Value, out metric)
                   && metricSeries.Metric is DocumentReference<Metric> metricRef
                   && documentStorage.TryLoadDocument(metricRef, out metric))
          {
            _metrics.Add(metric.Id, metric);
          }

          if (metric != null)
          {
            formatName = metric.ResultFormat.Name;
          }
        }
      }

      // A missing format name becomes an empty string.
      return formatName ?? string.Empty;
    }

    private FormatData CreateFormatData(bool hasLineBreaks, TextStyle style, string cellBackground = null, string cellFontColor = null)
    {
      // Cells are always centred vertically; wrapping is on only when the value has line breaks.
      var alignment = new Alignment { Vertical = VerticalAlignmentValues.Center, WrapText = hasLineBreaks };

      switch (style.AlignType)
      {
        case EAlignType.Left:
          alignment.Horizontal = HorizontalAlignmentValues.Left;
          break;
        case EAlignType.Center:
          alignment.Horizontal = HorizontalAlignmentValues.Center;
          break;
        case EAlignType.Right:
          alignment.Horizontal = HorizontalAlignmentValues.Right;
          break;
        case EAlignType.Justify:
          alignment.Horizontal = HorizontalAlignmentValues.Justify;
          break;
        default:
          // Alignments other than the four listed throw IndexOutOfRangeException.
          throw new IndexOutOfRangeException(style.AlignType.ToString());
      }
      string background = null;
      string color = null;

      if (!string.IsNullOrWhiteSpace(cellBackground))
      {
        // Colours go through ColorConverter and the first character of the resulting text is
        // dropped before it is stored.
        background = ColorConverter.GetColor(cellBackground).ToString().Substring(1);
      }
      else if (style.Background is SolidBackground)
      {
        background = ((SolidBackground)style.Background).Color;
        background = ColorConverter.GetColor(background).ToString().Substring(1);
      }

      // An explicit font colour wins over the style's font colour; with neither, the colour stays
      // null.
      if (!string.IsNullOrWhiteSpace(cellFontColor))
      {
        color = ColorConverter.GetColor(cellFontColor).ToString().Substring(1);
      }
      else if (!string.IsNullOrWhiteSpace(style.Font.Color))
      {
        color = ColorConverter.GetColor(style.Font.Color).ToString().Substring(1);
      }

      return new FormatData
      {
        Alignment = alignment,
        Background = background,
        Color = color,
        FontFamily = style.Font.FontFamily,
        FontSize = style.Font.FontSize,
        IsBold = style.Font.Bold,
        IsItalic = style.Font.Italic,
        IsUnderlined = style.Font.Underline,
      };
    }
  }
}
