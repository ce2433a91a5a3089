/*
 * Lays out one grid component's data as PDF tables, flowing rows across pages. The public DrawGrid
 * builds the grid data and stores it in _gridData, then calls the private DrawGrid. That method
 * builds one table per page, repeats the columns and headers on each page, and keeps adding rows
 * until the component area or the page is full. Cell formatting is turned into TableStyle objects
 * and cached in _styles. Spark and bullet cells are drawn as chart images through PdfGenerator,
 * and the chart helpers read _gridData, so the public DrawGrid must run before them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using dbAutoTrack.PDFWriter.Graphics;
using log4net;
using WcfDataService.Code.InsightService;

using FiltrationHelper = WcfDataService.Code.PdfHelpers.FiltrationHelper;
using RequestConfigurationHelper = WcfDataService.Code.PdfHelpers.RequestConfigurationHelper;
using TextDataProvider = WcfDataService.Code.PdfHelpers.TextDataProvider;

namespace WcfDataService.Code.GridComponentData
{
    using System.Drawing;
    using dbAutoTrack.PDFWriter;
    using SizeMode = dbAutoTrack.PDFWriter.SizeMode;
    using Color = System.Windows.Media.Color;
    using ColorConverter = IxbeDor.Insight.Common.TypeUtils.ColorConverter;

    class GridPdfGenerator
    {
        /// <summary>
        /// Cache of built table styles, keyed by the derived GridCellStyle; how often a style is
        /// reused depends on the equality GridCellStyle defines. It lives as long as this
        /// generator.
        /// </summary>
        private readonly Dictionary<GridCellStyle, TableStyle> _styles = new Dictionary<GridCellStyle, TableStyle>();
        private static readonly ILog Logger = LogManager.GetLogger(typeof(GridPdfGenerator));

        /// <summary>
        /// Also used as the lower bound for leaf column widths in CreateColumns, and added to the
        /// font size in GetStyle.
        /// </summary>
        private const int MinColumnWidth = 10;

        private static readonly PDFColor BorderColor = PDFColor.DarkGray;

        private readonly Document _document;
        private readonly Component _component;
        private readonly Rect _componentRect;
        /// <summary>
        /// Not readonly: DrawGrid shrinks it once, when it creates the second page of the document
        /// and the header or footer is omitted on the first page.
        /// </summary>
        private Rect _pageRect;
        private readonly SessionDocuments _sessionDocuments;
        private readonly ProjectStorageHolder _project;
        private readonly Report _report;
        private readonly LoginDataMap _userProperties;
        private readonly Page _page;
        private readonly ViewComponent _viewComponent;
        private readonly List<FilterGroup> _affectedDriverGroups;
        private readonly bool _hasSparks;
        private readonly PdfGenerator _pdfGenerator;
        private readonly Guid[] _parentIds;

        /// <summary>
        /// Set by the public DrawGrid; GetBullet and GetSpark read caption widths and row
        /// drilldowns from it.
        /// </summary>
        private GridData _gridData;
        private readonly IDriverGroup[] _driverGroups;

        internal GridPdfGenerator(SessionDocuments sessionDocuments, ProjectStorageHolder project, Page page, Report report, LoginDataMap userProperties, Document document, Component component, Rect componentRect, Rect pageRect, ViewComponent viewComponent, List<FilterGroup> affectedDriverGroups, PdfGenerator pdfGenerator, Guid[] parentIds)
        {
            _viewComponent = viewComponent;
            _affectedDriverGroups = affectedDriverGroups;
            _componentRect = componentRect;
            _pageRect = pageRect;
            _project = project;
            _sessionDocuments = sessionDocuments;
            _document = document;
            _component = component;
            _report = report;
            _userProperties = userProperties;
            _page = page;
            _pdfGenerator = pdfGenerator;
            _parentIds = parentIds;
            // True when any series in use renders as spark or bullet; CreateRows then needs a
            // second pass per row to measure its height before building the chart images.
            _hasSparks = component.DataDefinition.SeriesInUse.Any(item => item.DataDefinition.CellType == ECellType.Spark || item.DataDefinition.CellType == ECellType.Bullet);
            // Merged driver groups, passed to the filter helper when GetSpark builds its own data
            // request.
            _driverGroups = DocumentsHelper.MergedDriverGroups(_project.Work, sessionDocuments.DriverGroups);
        }

        /// <summary>
        /// Reports the component bottom through componentY2 and returns the page on which the grid
        /// ends.
        /// </summary>
        public Page DrawGrid(out double componentY2, IEnumerable<Guid> parentIds)
        {
            componentY2 = _componentRect.Bottom;

            // Process components go through a separate GridData constructor overload that takes
            // the ProcessComponent type.
            if (_component.ComponentAppearance.ComponentType == EComponentType.Process)
            {
                _gridData = new GridData(_sessionDocuments, _project, _report.Filters, _userProperties, (ProcessComponent)_component, _affectedDriverGroups, parentIds, false);
            }
            else
            {
                _gridData = new GridData(_sessionDocuments, _project, _report.Filters, _userProperties, _component, _affectedDriverGroups, parentIds, false, false);
            }

            return DrawGrid(_gridData, out componentY2);
        }

        /// <summary>
        /// Each loop pass draws one table on one page: on the first pass at the component's top, on
        /// later passes at the top of the page content area.
        /// </summary>
        private Page DrawGrid(GridData gridData, out double componentY2)
        {
            componentY2 = _componentRect.Bottom;
            int rowIndex = 0;
            // Index of the start page; pages past the end of the document are created as the loop
            // needs them.
            int pageIndex = _document.Pages.IndexOf(_page);

            // Column widths must be set to fit the component width before CreateColumns reads the
            // caption widths.
            gridData.SetColumnsWidth(_componentRect.Width);
            Table table = null;

            // Runs while rows remain, and runs exactly once for an empty grid: with 0 rows,
            // rowIndex is 0 and table is still null, so one empty table with headers is drawn,
            // after which table is set and the loop ends.
            while (rowIndex < gridData.Rows.Count || (rowIndex == 0 && (rowIndex == gridData.Rows.Count && table == null)))
            {
                Page curPage;
                if (pageIndex < _document.Pages.Count)
                    curPage = _document.Pages[pageIndex];
                else
                {
                    float headerHeight;
                    float footerHeight;

                    curPage = PdfGenerator.CreatePage(_document, _report, _viewComponent, _sessionDocuments, out headerHeight, out footerHeight, false);
                    // Only for the second page: when the header or footer is hidden on the first
                    // page, _pageRect is narrowed by that height, and the narrowed rect is kept
                    // for every later page.
                    if (pageIndex == 1)
                    {
                        if (_report.Settings.HeaderSettings.Show && _report.Settings.HeaderSettings.OmmitFirst)
                            _pageRect = new Rect(_pageRect.X, _pageRect.Y + headerHeight, _pageRect.Width, _pageRect.Height - headerHeight);
                        if (_report.Settings.FooterSettings.Show && _report.Settings.FooterSettings.OmmitFirst)
                            _pageRect = new Rect(_pageRect.X, _pageRect.Y, _pageRect.Width, _pageRect.Height - footerHeight);
                    }
                }

                // A fresh table for each page, so columns and headers are added again at the top
                // of every page.
                table = new Table();
                if (_component.GenericComponentAppearance<GridAppearance>().GridPrintSettings.PrintCellBorders)
                {
                    table.Border = new Border(1, BorderColor, LineStyle.Solid);
                }

                table.CellPadding = 3f;

                CreateColumns(gridData.AllCaptionCells, table);
                var gridAppearance = _component.GenericComponentAppearance<GridAppearance>();
                if (gridAppearance.ShowHeaders)
                {
                    CreateHeader(gridData.AllCaptionCells, table, 0);
                }

                // While no row has been placed yet, the table starts at the component's own top;
                // later pages start at the page content top.
                double y = rowIndex == 0 ? _componentRect.Y : _pageRect.Y;
                // Returns the index of the first row that did not fit, or the row count when no
                // rows remain to print.
                rowIndex = CreateRows(gridData, table, rowIndex, y);

                curPage.Graphics.DrawTable((float)_componentRect.X, (float)y, table);
                if (_component.ComponentAppearance.ShowBorder && _component.ComponentAppearance.PrintSettings.PrintBorder)
                {
                    // The border follows the table's drawn size, not the component rectangle, so a
                    // shorter table on a later page gets a matching border.
                    PdfGenerator.DrawBorder(_sessionDocuments.Theme, curPage, new Rect(_componentRect.X, y, (double)table.Width, (double)table.Height), _component.ComponentAppearance.BorderStyleName);
                }

                // An empty grid leaves pageIndex unchanged, so the return value and componentY2
                // refer to the start page.
                if (gridData.Rows.Count > 0)
                {
                    pageIndex++;
                }
            }

            if (table != null)
            {
                // If the table ended on the start page (or the grid is empty), its bottom is
                // measured from the component top; otherwise from the page content top. Example:
                // start page index 2, one continuation page, so pageIndex ends at 4, 4 - 1 is 3,
                // not 2, and _pageRect.Y is used.
                componentY2 = rowIndex == 0 || _document.Pages.IndexOf(_page) == pageIndex - 1 ? _componentRect.Y + table.Height : _pageRect.Y + table.Height;
            }

            // rowIndex is 0 only for an empty grid, in which case pageIndex was never advanced;
            // otherwise it points one past the last page used.
            return _document.Pages[rowIndex == 0 ? pageIndex : pageIndex - 1];
        }

        /// <summary>
        /// Appends data rows after the header rows already in the table. componentY1 is the table's
        /// top y, so componentY1 plus table.Height gives the bottom of the last row added.
        /// </summary>
        private int CreateRows(GridData gridData, Table table, int startIndex, double componentY1)
        {
            GridAppearance gridAppearance = _component.GenericComponentAppearance<GridAppearance>();
            for (int rowIndex = startIndex; rowIndex < gridData.Rows.Count; rowIndex++)
            {
                GridRow gridRow = gridData.Rows[rowIndex];
                Row row = GetRow(gridData, table, gridRow, rowIndex, default(float?));

                // Spark and bullet images need the row's real height. The row is first built as
                // text, added to measure how much it grows the table, removed, then rebuilt with
                // that height so the charts are sized to it.
                if (_hasSparks)
                {
                    // Need add and calculate new height
                    float oldHeight = table.Height;
                    table.Rows.Add(row);
                    float newHeight = table.Height - oldHeight;
                    table.Rows.Remove(row);

                    row = GetRow(gridData, table, gridRow, rowIndex, newHeight);
                }

                table.Rows.Add(row);
                // if full page was shown it's metter page height, not component height
                var rowY = componentY1 + table.Height;
                // With PrintAllRecords the rows may flow to the page bottom and on to later pages;
                // otherwise they must fit inside the component rectangle.
                var heightBottom = gridAppearance.GridPrintSettings.PrintAllRecords ? _pageRect.Bottom : _componentRect.Y + _componentRect.Height;
                if ((rowY) > heightBottom)
                {
                    // The overflowing row is taken back out. Without PrintAllRecords the remaining
                    // rows are dropped by returning the row count, which ends the outer loop;
                    // otherwise the row index is returned and the next page starts at that row.
                    table.Rows.Remove(row);
                    if (!gridAppearance.GridPrintSettings.PrintAllRecords)
                        return gridData.Rows.Count;
                    return rowIndex;
                }
            }
            return gridData.Rows.Count;
        }

        /// <summary>
        /// Builds one table row: an optional dimension (scope) cell, then one cell per non-null
        /// grid cell. Cells are shaded as odd or even by rowIndex parity. rowHeight is null in the
        /// measuring pass and set in the final pass.
        /// </summary>
        private Row GetRow(GridData gridData, Table table, GridRow gridRow, int rowIndex, float? rowHeight)
        {
            GridPrintSettings printSettings = _component.GenericComponentAppearance<GridAppearance>().GridPrintSettings;

            Row row = CreateRow(table);
            if (gridData.HasDimensionColumn())
            {
                string uriValue;
                string displayDimensionValue;
                // A scope value holding a link becomes a linked cell showing the display text that
                // CheckURL returns.
                if (TextDataProvider.CheckURL(gridRow.ScopeCell.Value, out uriValue, out displayDimensionValue))
                    row.Cells.Add(gridRow.GetScopeCellValue(displayDimensionValue), uriValue, colSpan: 1, tableStyle: GetStyle(gridRow, gridRow.ScopeCell, rowIndex % 2 == 1));
                else
                    row.Cells.Add(gridRow.GetScopeCellValue(gridRow.ScopeCell.Value), colSpan: 1, tableStyle: GetStyle(gridRow, gridRow.ScopeCell, rowIndex % 2 == 1));
            }

            for (int i = 0; i < gridRow.Cells.Length; i++)
            {
                GridCell cell = gridRow.Cells[i];
                // Null grid cells add nothing to the row, so the row then has fewer cells than the
                // table has columns.
                if (cell != null)
                {
                    var metricSeries = _component.DataDefinition.FindSeries(cell.SeriesId) as MetricSeries;
                    TableStyle tableStyle = GetStyle(gridRow, cell, rowIndex % 2 == 1);

                    if (metricSeries != null && (metricSeries.DataDefinition.CellType == ECellType.Spark || metricSeries.DataDefinition.CellType == ECellType.Bullet))
                    {
                        // In the measuring pass (rowHeight null), chart cells fall through to the
                        // text and icon rendering below.
                        if (rowHeight != null)
                        {
                            Color backgroundColor = GetBackgroundColor(gridRow, cell, rowIndex % 2 == 1, printSettings);

                            // The chart image needs a solid fill, so a transparent background is
                            // replaced by a fixed color.
                            if (backgroundColor == Colors.Transparent)
                                backgroundColor = ColorConverter.GetColor("#FFFFFFFF");
                            System.Drawing.Image image = null;
                            // Spark cells without an interval and failed chart builds both end in
                            // the blank cell below instead of an image.
                            if (metricSeries.DataDefinition.CellType == ECellType.Spark && cell.SparkInterval != null)
                            {
                                image = GetSpark(cell, gridRow.DimensionValues.Select(value => value.Id).ToList(), i, rowHeight.Value, metricSeries, backgroundColor);
                            }
                            else if (metricSeries.DataDefinition.CellType == ECellType.Bullet)
                            {
                                image = GetBullet(gridRow, cell, i, rowHeight.Value, metricSeries, backgroundColor);
                            }

                            if (image == null)
                            {
                                row.Cells.Add(" ", 1, tableStyle);
                                continue;
                            }
                            row.Cells.Add(image, image.Height, PictureAlignment.Center, SizeMode.Fit, null, string.Empty, true, 1, tableStyle);
                            continue;
                        }
                    }

                    // Cells with no icon, or with the icon name "None", render as text; an empty
                    // value becomes a single space.
                    if (string.IsNullOrEmpty(cell.Icon) || cell.Icon == "None")
                    {
                        string cellText = string.IsNullOrEmpty(cell.Value) ? " " : cell.Value;
                        string uriValue;
                        string displayDimensionValue;
                        if (TextDataProvider.CheckURL(cellText, out uriValue, out displayDimensionValue))
                            row.Cells.Add(displayDimensionValue, uriValue, colSpan: 1, tableStyle: tableStyle);
                        else
                            row.Cells.Add(cellText, colSpan: 1, tableStyle: tableStyle);
                    }
                    else
                    {
                        // Icons are loaded as PNG files named after cell.Icon from the Resources
                        // folder next to the running assembly, and drawn 16 points high. Icon-only
                        // cells are centered with no text.
                        var image = new Bitmap(Path.Combine(FileDataProvider.GetCurrentAssemblyPath(), "Resources", cell.Icon + ".png"));
                        row.Cells.Add(
                            image,
                            imageHeight: 16f,
                            pictureAlignment: cell.IconOnly ? PictureAlignment.Center : PictureAlignment.Left,
                            sizeMode: SizeMode.Normal,
                            url: null,
                            text: cell.IconOnly ? string.Empty : string.IsNullOrEmpty(cell.Value) ? " " : cell.Value,
                            padding: true,
                            colSpan: 1,
                            tableStyle: tableStyle);
                    }
                }
            }
            return row;
        }

        /// <summary>
        /// Draws a bullet chart for one cell. Any error is logged and yields null, which GetRow
        /// turns into a blank cell.
        /// </summary>
        private Image GetBullet(GridRow gridRow, GridCell cell, int cellIndex, float height, MetricSeries metricSeries, Color backgroundColor)
        {
            try
            {
                // The image is at least as tall as the configured bullet height, even when the row
                // is shorter.
                height = (float)Math.Max(metricSeries.DataDefinition.BulletSettings.Height, height);
                GridCell gridCell = _gridData.GetCaptionCell(cellIndex);
                // Width comes from the caption cell at the same index as the data cell, or 100
                // when there is none.
                double width = gridCell != null ? gridCell.Width : 100;
                var values = new List<double>();
                // The values are passed in a fixed order: the cell's own value, then target, good,
                // poor and satisfactory.
                values.Add(ConvertRawResult(cell.RawValue));
                values.Add(GetBulletSeriesValue(metricSeries.DataDefinition.BulletSettings.TargetSeries, gridRow));
                values.Add(GetBulletSeriesValue(metricSeries.DataDefinition.BulletSettings.GoodSeries, gridRow));
                values.Add(GetBulletSeriesValue(metricSeries.DataDefinition.BulletSettings.PoorSeries, gridRow));
                values.Add(GetBulletSeriesValue(metricSeries.DataDefinition.BulletSettings.SatisfactorySeries, gridRow));

                return _pdfGenerator.GetGridChart(_parentIds, _component.Id, metricSeries.SeriesId, values.ToArray(), width, height, backgroundColor);
            }
            catch (Exception e)
            {
                Logger.Error("Couldn't print bullet", e);
            }
            return null;
        }

        /// <summary>
        /// A bullet band value is either a fixed number or the raw result of another series in the
        /// same row; every other case yields 0.
        /// </summary>
        private double GetBulletSeriesValue(BulletSeriesSettings bulletSeriesSettings, GridRow gridRow)
        {
            if (bulletSeriesSettings.ValueType == EValueType.FixedValue)
                return bulletSeriesSettings.Value;
            if (bulletSeriesSettings.ValueType == EValueType.Series)
            {
                // The series' position in the component's series list is used as the index into
                // the row's AllCells. Example: a series at position 2 in a row with 3 cells reads
                // the third cell's raw result.
                int index = _component.DataDefinition.Series.IndexOf(item => item.SeriesId == bulletSeriesSettings.SeriesId);
                if (index != -1 && gridRow.AllCells.Count() > index)
                {
                    return ConvertRawResult(gridRow.AllCells.ToArray()[index].RawResult);
                }
            }
            return 0;
        }

        private double ConvertRawResult(object result)
        {
            if (result == null)
                return 0;
            return Convert.ToDouble(result);
        }

        /// <summary>
        /// Builds a temporary one-series component limited to this row's dimension values, fetches
        /// its data over the cell's spark interval, and charts the first cell of each returned data
        /// row. Errors are logged and give null.
        /// </summary>
        private Image GetSpark(GridCell cell, List<string> dimensionValues, int cellIndex, float height, MetricSeries metricSeries, Color backgroundColor)
        {
            try
            {
                DateTimeInterval interval = cell.SparkInterval;
                string sparkDrilldownId = cell.SparkDrilldownId;

                var component = new Component();

                // The series is cloned so that switching off absent-value filling affects only
                // this spark request, not the grid's own series.
                metricSeries = CloneUtils.DeepClone<MetricSeries>(metricSeries);
                metricSeries.DataDefinition.AbsentValuesFillType = EAbsentValuesFillType.None;

                component.DataDefinition.ShowAllTimeIntervals = EShowAllTimeIntervals.UseForCurrentSelection;
                component.DataDefinition.Series.Add(metricSeries);

                BaseDrillDown backupDrilldown = null;

                // One filtered drilldown per row dimension value, pairing values with
                // _gridData.RowsDrillDowns by position, so the request covers only this grid row.
                for (int drilldown = 0; drilldown < dimensionValues.Count; drilldown++)
                {
                    string dimensionValue = dimensionValues[drilldown];
                    BaseDrillDown rowDrillDown = _gridData.RowsDrillDowns[drilldown];
                    if (rowDrillDown is DimensionDrillDown)
                    {
                        var dimensionDrilldown = new DimensionDrillDown { DimensionId = rowDrillDown.Id, InUse = true };
                        dimensionDrilldown.DimensionFilterValues.Add(new DimensionFilterValue(dimensionValue));

                        component.DataDefinition.DrillDowns.Add(dimensionDrilldown);

                        // The drilldown the spark runs along is remembered so it can be moved to
                        // the front below.
                        if (sparkDrilldownId == rowDrillDown.Id)
                        {
                            backupDrilldown = dimensionDrilldown;
                        }
                    }
                }

                if (backupDrilldown != null)
                {
                    component.DataDefinition.DrillDowns.Remove(backupDrilldown);
                }
                else
                {
                    // If the spark drilldown is not one of the row's dimension drilldowns, a copy
                    // is taken from the grid's definition, switched on, and bound to the chart
                    // dimension.
                    BaseDrillDown drilldown = _component.DataDefinition.FindDrillDown(sparkDrilldownId);
                    if (drilldown != null)
                    {
                        backupDrilldown = CloneUtils.DeepClone<BaseDrillDown>(drilldown);
                        backupDrilldown.InUse = true;
                        backupDrilldown.ChartDimensionId = "Dimension1";
                    }
                }

                // The spark drilldown sits at position 0, ahead of the row filters.
                component.DataDefinition.DrillDowns.Insert(0, backupDrilldown);

                component.DataDefinition.TimeSettings.ChartDateType = EChartDateType.Average;

                // The interval is cloned so that the temporary component does not share the cell's
                // interval object.
                component.DataDefinition.TimeSettings.Interval = interval.Clone();

                component.Appearances = new BaseComponentAppearance[1];
                component.ComponentAppearance = new SparkLineAppearance();

                component.GenericComponentAppearance<SparkLineAppearance>().SparkSettings = metricSeries.DataDefinition.SparkSettings;

                var gridCell = _gridData.GetCaptionCell(cellIndex);
                double width = gridCell != null ? gridCell.Width : 100;

                DataRequestConfiguration requestConfiguration = RequestConfigurationHelper.GetDataRequestConfiguration(component);
                requestConfiguration.ApplyTimeFilter = cell.ApplyTimeInterval;
                // The report's filters apply when there is a report; otherwise an empty filter
                // list is used.
                FiltrationHelper.ApplyFilters(_report != null ? _report.Filters : new List<GroupFilter>(), component, requestConfiguration, _affectedDriverGroups, new List<Guid>(_parentIds), _driverGroups);
                ComponentData reportData = CommonDataProvider.GetData(_sessionDocuments, _project, requestConfiguration, component, _userProperties);

                // A data row with no cells contributes 0 to the chart values.
                return _pdfGenerator.GetGridChart(_parentIds, _component.Id, metricSeries.SeriesId, reportData.DataRows.Select(row => ConvertRawResult(row.Cells.Count > 0 ? row.Cells[0].RawResult : null)).ToArray(), width, height, backgroundColor);
            }
            catch (Exception e)
            {
                Logger.Error("Couldn't print spark", e);
            }
            return null;
        }

        /// <summary>
        /// Base style for new rows: Helvetica, size 11, black. Each cell then gets its own style
        /// from GetStyle.
        /// </summary>
        private Row CreateRow(Table table)
        {
            var rowStyle = new TableStyle(new PDFFont(StandardFonts.Helvetica, FontStyle.Regular), 11, PDFColor.Black);
            return new Row(table, rowStyle);
        }

        /// <summary>
        /// Recursive: depth is the header row index. Captions with children fill the next row down.
        /// Example: caption A with children A1 and A2 (ColSpan 2) and caption B give row 0 "A(span
        /// 2), B" and row 1 "A1, A2".
        /// </summary>
        private void CreateHeader(IEnumerable<GridCell> captionCells, Table table, int depth)
        {
            Row row;
            // Header rows are created before any data rows, so table.Rows[depth] can only be a
            // header row made earlier by a sibling caption.
            if (table.Rows.Count > depth)
                row = table.Rows[depth];
            else
            {
                row = CreateRow(table);
                table.Rows.Add(row);
            }

            foreach (GridCell captionCell in captionCells)
            {
                row.Cells.Add(captionCell.Value, captionCell.ColSpan, GetStyle(null, captionCell));
                CreateHeader(captionCell.Children, table, depth + 1);
            }
        }

        /// <summary>
        /// Only leaf captions define columns, visited depth first, so the column order matches the
        /// order of the lowest header row.
        /// </summary>
        private void CreateColumns(IEnumerable<GridCell> captionCells, Table table)
        {
            foreach (GridCell captionCell in captionCells)
            {
                if (captionCell.Children.Count > 0)
                    CreateColumns(captionCell.Children, table);
                else
                {
                    // Width 0 is allowed; a positive width under MinColumnWidth stops the whole
                    // PDF build with a message for the user.
                    if (captionCell.Width > 0 && captionCell.Width < MinColumnWidth)
                        throw new ApplicationException("Column width is too small. You can make the grid wider, remove some vertical drilldowns or just choose some bigger page size.");
                    table.Columns.Add((float)captionCell.Width);
                }
            }
        }

        /// <summary>
        /// Turns a cell's formatting into a TableStyle, reusing a cached one when an equal
        /// GridCellStyle key exists. Header cells pass a null row and no odd flag.
        /// </summary>
        private TableStyle GetStyle(GridRow row, GridCell cell, bool? odd = null)
        {
            GridPrintSettings printSettings = _component.GenericComponentAppearance<GridAppearance>().GridPrintSettings;
            // Writes the odd flag back onto the cell's own style object; the cache key below
            // copies it.
            cell.GridCellStyle.Odd = odd;
            FontStyle fontStyle = FontStyle.Regular;
            if (cell.TextStyle.Font.Bold)
            {
                fontStyle |= FontStyle.Bold;
            }
            if (cell.TextStyle.Font.Italic)
            {
                fontStyle |= FontStyle.Italic;
            }
            if (cell.TextStyle.Font.Underline)
            {
                fontStyle |= FontStyle.Underline;
            }
            PDFFont font = new PDFFont(new System.Drawing.Font(cell.TextStyle.Font.FontFamily, cell.TextStyle.Font.FontSize + MinColumnWidth, fontStyle, GraphicsUnit.Pixel), true);

            String textColor;
            // Text color precedence: the cell's own color, then the row foreground, then the font
            // color.
            if (!string.IsNullOrEmpty(cell.TextColor))
                textColor = cell.TextColor;
            else if (row != null && row.Foreground != null)
                textColor = row.Foreground;
            else
                textColor = cell.TextStyle.Font.Color;

            var alignment = TextAlignment.Left;
            ContentAlignment contentAlignment = ContentAlignment.MiddleLeft;
            switch (cell.TextStyle.AlignType)
            {
                case EAlignType.Left:
                    alignment = TextAlignment.Left;
                    contentAlignment = ContentAlignment.MiddleLeft;
                    break;
                case EAlignType.Center:
                    alignment = TextAlignment.Center;
                    contentAlignment = ContentAlignment.MiddleCenter;
                    break;
                case EAlignType.Right:
                    alignment = TextAlignment.Right;
                    contentAlignment = ContentAlignment.MiddleRight;
                    break;
                case EAlignType.Justify:
                    alignment = TextAlignment.Justify;
                    contentAlignment = ContentAlignment.MiddleLeft;
                    break;
            }

            // The key is built from the text style, the resolved colors, the border width and
            // parity, so cells that differ in these get separate table styles.
            string bgColor = GetBgColor(row, cell, odd, printSettings);
            var gridCellStyle = new GridCellStyle(cell.GridCellStyle.TextStyle, bgColor, textColor, cell.GridCellStyle.BorderWidth, cell.GridCellStyle.Odd);

            TableStyle tableStyle;
            if (_styles.TryGetValue(gridCellStyle, out tableStyle))
            {
                return tableStyle;
            }

            var forecolor = String.IsNullOrEmpty(textColor) ? Colors.Transparent : ColorConverter.GetColor(textColor);
            var backgroundColor = String.IsNullOrEmpty(bgColor) ? Colors.Transparent : ColorConverter.GetColor(bgColor);
            // No cell border when cell borders are not printed or the cell's border width is 0.
            var border = !printSettings.PrintCellBorders || cell.BorderWidth == 0 ? null : new Border(cell.BorderWidth, BorderColor, LineStyle.Solid);
            tableStyle = new TableStyle(
                font: font,
                fontSize: cell.TextStyle.Font.FontSize,
                textColor: new RGBColor(forecolor.R, forecolor.G, forecolor.B),
                alignment: alignment,
                vAlignment: contentAlignment,
                wordWrap: false,
                backColor: new RGBColor(backgroundColor.R, backgroundColor.G, backgroundColor.B),
                underlined: cell.TextStyle.Font.Underline,
                border: new RGBColor(backgroundColor.R, backgroundColor.G, backgroundColor.B),
                cellBorder: border,
                fillBackground: false,
                clipping: true);
            _styles.Add(gridCellStyle, tableStyle);

            return tableStyle;
        }

        /// <summary>
        /// Returns null unless backgrounds are printed. Otherwise precedence is: cell background,
        /// row background, a solid text-style background, then alternating row shading. Header
        /// cells have no parity, so they are never shaded by alternation.
        /// </summary>
        private static string GetBgColor(GridRow row, GridCell cell, bool? odd, GridPrintSettings printSettings)
        {
            if (printSettings.PrintBackground)
            {
                if (!string.IsNullOrEmpty(cell.Background))
                {
                    return cell.Background;
                }
                if (row != null && row.Background != null)
                {
                    return row.Background;
                }
                if (cell.TextStyle.Background is SolidBackground)
                {
                    return ((SolidBackground)cell.TextStyle.Background).Color;
                }
                if (printSettings.PrintRowAlteration && odd != null)
                {
                    return odd.Value ? "#FFF9F9F9" : "#FFFFFFFF";
                }
            }
            return null;
        }

        /// <summary>
        /// Same resolution as GetBgColor, as a Color for chart images; no resolved color gives
        /// Transparent.
        /// </summary>
        private static Color GetBackgroundColor(GridRow row, GridCell cell, bool? odd, GridPrintSettings printSettings)
        {

            var bgColor = GetBgColor(row, cell, odd, printSettings);
            if (!string.IsNullOrEmpty(bgColor))
                return ColorConverter.GetColor(bgColor);
            return Colors.Transparent;
        }
    }
}
