/*
 * Builds an in-memory grid for a component: a tree of caption (header) cells whose leaves are the
 * data columns, and a list of rows whose cells sit under those leaves. The process-component
 * constructor makes one flat caption per series and copies each data row's cells by position. The
 * other constructor builds a data request from drill-downs, paging and filters, fetches the data,
 * and builds the caption tree from series, column dimension values and optional total columns. It
 * then places every value by walking that tree with the value's column path. The shared state
 * (_captionCells, _rootColumns, _hasColumnGroups, _columnsCount, _rows, _rowsDrillDowns) must be
 * filled in that order: captions, then leaf count, then rows. Callers then read Rows and
 * AllCaptionCells and may call SetColumnsWidth.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DataDefs.Project;

namespace WcfDataService.Code.GridComponentData
{
    internal class GridData
    {
        /// <summary>
        /// Marker id carried by the total row's scope cell and by total-column captions.
        /// IsTotalCell and FindCellIndex match against it, and padding captions copied from a total
        /// caption keep it.
        /// </summary>
        private const string TotalId = "{3277DF29-92BA-45B7-AE07-E6FBE9A06531}";

        /// <summary>
        /// Top-level header cells. In the grid-component path each one can hold Children, so the
        /// leaves, read left to right, are the data columns and a leaf's position is the cell index
        /// inside a GridRow.
        /// </summary>
        private readonly List<GridCell> _captionCells = new List<GridCell>();
        /// <summary>
        /// Rows in display order. FillRow reuses an existing row whose dimension values match, so
        /// one row can collect cells from several fetched data rows.
        /// </summary>
        private readonly List<GridRow> _rows = new List<GridRow>();
        /// <summary>
        /// Drill-downs laid out down the rows: horizontal drill-downs, plus the series drill-down
        /// when series run as rows. Sort uses entry i to order rows that have i + 1 dimension
        /// values.
        /// </summary>
        private readonly List<BaseDrillDown> _rowsDrillDowns = new List<BaseDrillDown>();
        /// <summary>
        /// Set only by the process constructor. Its order fixes the column order that GenerateRows
        /// relies on.
        /// </summary>
        private readonly List<BaseSeries> _series;
        /// <summary>
        /// Series of each leaf column in caption order, rebuilt at the end of every FillDataRows.
        /// FillEmptyCells reads it to style blank cells.
        /// </summary>
        private readonly List<BaseSeries> _columnSeries = new List<BaseSeries>();
        /// <summary>
        /// Column groups in first-seen order. The key is the text before "//" in a series caption,
        /// or the series id for a series without a group; the value holds that group's series.
        /// </summary>
        private readonly List<KeyValuePair<string, List<BaseSeries>>> _rootColumns = new List<KeyValuePair<string, List<BaseSeries>>>();
        /// <summary>
        /// Header over the row-dimension column. It is created only when there are row drill-downs,
        /// and AllCaptionCells puts it first.
        /// </summary>
        private GridCell _dimensionCaptionCell;

        public readonly Component Component;
        private readonly DataRequestConfiguration _configuration;
        private readonly List<BaseDrillDown> _drillDowns;
        private readonly List<FilterGroup> _affectedDriverGroups;
        /// <summary>
        /// Count of leaf caption cells, accumulated by FillCellsCount. Every row that FillRow
        /// creates has this many cells.
        /// </summary>
        private int _columnsCount;
        private readonly InsightService.SessionDocuments _sessionDocuments;
        private readonly GridAppearance _gridAppearance;
        /// <summary>
        /// True for DataGrid components. Such grids send no drill-down ids, and unless all
        /// drill-downs are printed they request only the series on the lowest level.
        /// </summary>
        private readonly bool _isRecordGrid;
        /// <summary>
        /// Becomes true once any series caption contains "//". HasSuperTitle then adds a
        /// super-title level above every series caption.
        /// </summary>
        private bool _hasColumnGroups = false;
        private readonly LoginDataMap _userProperties;
        private readonly TextStyle _totalStyle;
        /// <summary>
        /// A deep clone of _totalStyle, centred, so that changing its alignment leaves the total
        /// label style untouched.
        /// </summary>
        private readonly TextStyle _totalDataStyle;
        /// <summary>
        /// Smallest Level among the requested series, or 1 when none are requested. Record grids
        /// fetch only this level.
        /// </summary>
        private readonly int _minLevel;
        private readonly ProjectStorageHolder _project;

        /// <summary>
        /// Process path: one column per series of the process component. It reads either one page
        /// or the configured export/PDF row limit, with dimension filters applied, then builds
        /// captions and rows by position.
        /// </summary>
        public GridData(InsightService.SessionDocuments sessionDocuments, ProjectStorageHolder project, IEnumerable<GroupFilter> filters, LoginDataMap userProperties, ProcessComponent processComponent, List<FilterGroup> affectedDriverGroups, IEnumerable<System.Guid> parentIds, bool exportToExcel = false)
        {
            _sessionDocuments = sessionDocuments;
            _project = project;
            _userProperties = userProperties;
            _affectedDriverGroups = affectedDriverGroups;
            // This list is materialised once so that the series ids sent in the request and the
            // column index i used by GenerateRows follow the same order.
            _series = ComponentsHelper.GetProcessGridSeries(processComponent, project).ToList();
            Component = processComponent;
            _gridAppearance = ComponentAppearanceHelper.TryGetGridAppearance(processComponent);

            ProcessConfiguration configuration = new ProcessConfiguration
            {
                SeriesIds = _series.Select(s=>s.SeriesId).ToList(),
                SelectionOptions = processComponent.SelectionOptions,
                StepGrid = processComponent.StepGrid
            };

            if (_gridAppearance.GridPrintSettings.UsePageSize)
            {
                // Example: with CurrentPage 2 and PageSize 50, the read starts at result 100.
                configuration.StartResultIndex = _gridAppearance.GridPrintSettings.CurrentPage * _gridAppearance.PageSize;
                configuration.PageSize = _gridAppearance.PageSize;
            }
            else
            {
                configuration.StartResultIndex = 0;
                // Without paging the read starts at the first result and takes up to the Excel
                // export limit or the PDF limit, chosen by exportToExcel.
                configuration.PageSize = exportToExcel ? (int)Config.ExportMaxNumberOfRows : (int)Config.PdfMaxNumberOfRows;
            }

            configuration.Filter =
                PdfHelpers.FiltrationHelper.ApplyDimensionFilters(filters, processComponent, affectedDriverGroups, new List<System.Guid>(parentIds), DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups), null);

            ComponentData componentData = CommonDataProvider.GetProcessGridData(_sessionDocuments, project, processComponent, configuration, _userProperties);
            TimeInterval = componentData.TimeInterval;

            // Captions must exist before rows, because GenerateRows loops over
            // _captionCells.Count.
            GenerateCaptionCells(_series);
            GenerateRows(componentData.DataRows);
        }

        /// <summary>
        /// Produces one flat caption cell per series, keyed by the series id and carrying the
        /// series column width.
        /// </summary>
        private void GenerateCaptionCells(IEnumerable<BaseSeries> columnDefinitions)
        {
            foreach (BaseSeries series in columnDefinitions)
            {
                TextStyle style = GetCaptionTextStyle(series);
                // A grouped caption shows only the element after the first "//". "Sales//Net"
                // shows "Net", and "A//B//C" splits into three parts and shows "B".
                string caption = series.Appearance.Caption.Contains("//") ? series.Appearance.Caption.Split(new[] { "//" }, System.StringSplitOptions.None)[1] : series.Appearance.Caption;
                var cell = new GridCell(series.SeriesId.ToString(), caption, style, null)
                { Width = series.Appearance.ColumnWidth, SeriesId = series.SeriesId };
                _captionCells.Add(cell);
            }
        }

        /// <summary>
        /// For each data row, creates a GridRow sized to its cell count and fills cell i from
        /// rowData.Cells[i] using the style and character limit of _series[i]. A row therefore
        /// needs at least as many cells as there are captions.
        /// </summary>
        private void GenerateRows(List<RowData> dataRows)
        {
            foreach (RowData rowData in dataRows)
            {
                var gridRow = new GridRow(rowData.Cells.Count);
                _rows.Add(gridRow);

                for (int i = 0; i < _captionCells.Count; i++)
                {
                    BaseSeries series = _series[i];
                    TextStyle style = GetTextStyle(series);
                    CellData cell = rowData.Cells[i];

                    var gridCell = new GridCell(cell.Id, SeriesAppearance.GetText(cell.Value, series.Appearance.MaxNumberOfCharacters), style, cell.RawResult);

                    // A painting item from the data overrides icon, alignment, background and text
                    // colour for that single cell.
                    if (cell.CellPaintingItem != null)
                    {
                        gridCell.Icon = cell.CellPaintingItem.Icon;
                        gridCell.IconOnly = cell.CellPaintingItem.IconOnly;
                        gridCell.IconAlign = cell.CellPaintingItem.IconAlign;
                        gridCell.Background = cell.CellPaintingItem.BackgroundColor;
                        gridCell.TextColor = cell.CellPaintingItem.Color;
                    }

                    gridRow.Cells[i] = gridCell;
                }
            }
        }


        /// <summary>
        /// Grid-component path. It builds _configuration (totals, paging, drill-down ids, series
        /// filters, filters), fetches the data, and builds the caption tree and rows. For column
        /// drill-downs it then refetches with fewer levels to fill the total columns, and finally
        /// orders the rows and pads the captions.
        /// </summary>
        internal GridData(InsightService.SessionDocuments sessionDocuments, ProjectStorageHolder project, IEnumerable<GroupFilter> filters, LoginDataMap userProperties,
            Component component, List<FilterGroup> affectedDriverGroups, IEnumerable<System.Guid> parentIds, bool flatExport = false, bool exportToExcel = false)
        {
            _sessionDocuments = sessionDocuments;
            _project = project;
            _userProperties = userProperties;
            _affectedDriverGroups = affectedDriverGroups;
            Component = component;
            _gridAppearance = ComponentAppearanceHelper.TryGetGridAppearance(component);
            // A record grid is recognised by the DataGrid component type alone.
            _isRecordGrid = component.ComponentAppearance.ComponentType == EComponentType.DataGrid;

            _totalStyle = _sessionDocuments.Theme.GetCurrentOrDefaultStyle<TextStyle>(_gridAppearance.TotalCellsStyleName, "Grid total style");
            _totalDataStyle = CloneUtils.DeepClone<TextStyle>(_totalStyle);
            _totalDataStyle.AlignType = EAlignType.Center;
            // For Excel export, series marked NoExcelExport are switched off and not requested.
            // This writes InUse and RequestData on the component's own series objects.
            if (exportToExcel)
            {
                foreach (BaseSeries series in component.DataDefinition.Series)
                {
                    if (series.NoExcelExport)
                    {
                        series.InUse = false;
                        series.RequestData = false;
                    }
                }
            }

            // Totals and subtotals are always requested. ShowOthers is set only for the two top-N
            // summary modes.
            _configuration = new DataRequestConfiguration
            {
                CalculateTotals = true,
                CalculateSubTotals = true,
                ShowOthers = Component.DataDefinition.SummaryMode == EShowSummaryMode.ShowTopN || Component.DataDefinition.SummaryMode == EShowSummaryMode.ShowTTopNReduceOthers
            };

            // When paging is on, it is switched off as soon as one in-use, non-series drill-down
            // on Dimension2 is printed (all are printed, or it expands by default). Because this
            // writes the flag in _gridAppearance's print settings, the paging choice below sees it
            // off.
            if (_gridAppearance.GridPrintSettings.UsePageSize)
            {
                foreach (BaseDrillDown dd in component.DataDefinition.DrillDowns)
                {
                    if (_gridAppearance.GridPrintSettings.PrintAllDrillDowns || dd.ExpandByDefault)
                    {
                        if (dd.InUse && dd.ChartDimensionId == "Dimension2" && !(dd is SeriesDrillDown))
                        {
                            _gridAppearance.GridPrintSettings.UsePageSize = false;
                            break;
                        }
                    }
                }
            }

            // Record rows are requested flat only for a DataGrid that is being flat-exported.
            _configuration.DisplayRecords = component.ComponentAppearance.ComponentType == EComponentType.DataGrid && flatExport;

            if (_gridAppearance.GridPrintSettings.UsePageSize)
            {
                _configuration.StartResultIndex = _gridAppearance.GridPrintSettings.CurrentPage * _gridAppearance.PageSize;
                _configuration.PageSize = _gridAppearance.PageSize;
            }
            else
            {
                _configuration.PageSize = exportToExcel ? (int)Config.ExportMaxNumberOfRows : (int)Config.PdfMaxNumberOfRows;
                // With a non-zero row limit the read starts at 0. A limit of 0 leaves
                // StartResultIndex null.
                _configuration.StartResultIndex = _configuration.PageSize != 0 ? 0 : (int?)null;
            }

            // Candidate drill-downs: in use, not the series drill-down, and bound to a chart
            // dimension.
            _drillDowns = new List<BaseDrillDown>(Component.DataDefinition.DrillDowns.Where(drillDown => drillDown.InUse && !(drillDown is SeriesDrillDown) && !string.IsNullOrEmpty(drillDown.ChartDimensionId)));
            var columnsDrillDowns = new List<BaseDrillDown>();
            // Unless all drill-downs are printed, each chart dimension keeps its drill-downs in
            // order up to and including the first one not expanded by default. Example: Dimension1
            // has A (expanded), B (not), C; then A and B are kept and C is dropped. A series
            // drill-down is never kept here, but it still ends its dimension's run when it is not
            // expanded.
            if (!_gridAppearance.GridPrintSettings.PrintAllDrillDowns)
            {
                bool firstChartDimension1 = false;
                bool firstChartDimension2 = false;
                var dimensionsDrillDowns = new List<BaseDrillDown>(Component.DataDefinition.DrillDowns.Where(drillDown => drillDown.InUse && !string.IsNullOrEmpty(drillDown.ChartDimensionId)));
                foreach (BaseDrillDown drillDown in dimensionsDrillDowns)
                {
                    if ((!firstChartDimension1 && drillDown.ChartDimensionId == "Dimension1") || (!firstChartDimension2 && drillDown.ChartDimensionId == "Dimension2"))
                    {
                        if (!(drillDown is SeriesDrillDown))
                        {
                            columnsDrillDowns.Add(drillDown);
                        }
                    }

                    if (drillDown.ChartDimensionId == "Dimension1" && !drillDown.ExpandByDefault)
                    {
                        firstChartDimension1 = true;
                    }

                    if (drillDown.ChartDimensionId == "Dimension2" && !drillDown.ExpandByDefault)
                    {
                        firstChartDimension2 = true;
                    }
                }

                _drillDowns = columnsDrillDowns;
            }

            // Column (non-horizontal) drill-downs go first and row drill-downs after, each keeping
            // its order. This becomes the order of DrillDownIds, and so of the scope cells that
            // FillDataRows and AddHierarchicRow read by position.
            List<BaseDrillDown> regularDrillDowns = new List<BaseDrillDown>(_drillDowns.Where(item => !item.IsHorizontal()))  ;
            List<BaseDrillDown> horizontalDrillDowns = new List<BaseDrillDown>(_drillDowns.Where(item => item.IsHorizontal()))  ;
            _drillDowns.Clear();
            _drillDowns.AddRange(regularDrillDowns);
            _drillDowns.AddRange(horizontalDrillDowns);

            // Record grids request no drill-downs, so their rows carry no grouping scope cells.
            if (!_isRecordGrid)
            {
                foreach (BaseDrillDown drillDown in _drillDowns)
                {
                    _configuration.DrillDownIds.Add(drillDown.Id);
                }
            }

            _minLevel = Component.DataDefinition.RequestDataSeries.Any()
                 ? Component.DataDefinition.RequestDataSeries.Min(series => series.Level)
                 : 1;

            // Each selected series gets its own empty series filter. A non-record grid or a
            // print-all record grid takes every requested series; otherwise only series on
            // _minLevel are selected.
            foreach (BaseSeries series in Component.DataDefinition.RequestDataSeries)
            {
                if (!_isRecordGrid || _gridAppearance.GridPrintSettings.PrintAllDrillDowns || series.Level == _minLevel)
                {
                    var seriesFilter = new SeriesFilter(new List<DimensionFilterValues>(), series.SeriesId);
                    _configuration.SeriesFilters.Add(seriesFilter);
                }
                else if (series.InUse && series is RecordSeries)
                {
                    bool hasAggregation = ((RecordSeries)series).HasAggregation;
                }
            }

            var driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
            var actionDefinition = Component.ComponentAppearance.GetActionDefinition(EEventType.Click); 
            // When a click on the component changes a filter, the values this grid's own dimension
            // would set are removed from that filter before the data is read. The filters are
            // deep-cloned first so the caller's collection keeps them.
            if (actionDefinition != null && actionDefinition.ActionType.HasFlag(EActionType.ChangeFilter))
            {
                filters = CloneUtils.DeepClone<IEnumerable<GroupFilter>>(filters);
                string groupName = actionDefinition.GetDriverGroup(Component.ParentId, driverGroups).GroupValue;
                var filter = filters.FirstOrDefault(item => item.GroupName == groupName);
                if (filter != null)
                {
                    if (actionDefinition.UseCurrentDimension)
                    {
                        BaseDrillDown seriesDrillDown = Component.DataDefinition.DrillDowns.FirstOrDefault(dd => dd is SeriesDrillDown);
                        // The current dimension is Dimension1, unless an in-use series drill-down
                        // occupies Dimension1, in which case it is Dimension2. Every in-use
                        // drill-down on that dimension has its filter values removed.
                        bool firstChartDimension1 = (seriesDrillDown == null) || (!seriesDrillDown.InUse || seriesDrillDown.ChartDimensionId != "Dimension1");
                        string chartDimension = firstChartDimension1 ? "Dimension1" : "Dimension2";
                        foreach (BaseDrillDown dd in Component.DataDefinition.DrillDowns.Where(dd => dd.InUse && dd.ChartDimensionId == chartDimension))
                        {
                            var filterValues = filter.DimensionValues.FirstOrDefault(values => values.DimensionId == dd.Id);
                            if (filterValues != null)
                            {
                                filter.DimensionValues.Remove(filterValues);
                            }
                        }
                    }
                    else
                    {
                        // Without UseCurrentDimension, only the values of the action's
                        // SpecialDimension are removed.
                        var filterValues = filter.DimensionValues.FirstOrDefault(values => values.DimensionId == actionDefinition.SpecialDimension);
                        if (filterValues != null)
                        {
                            filter.DimensionValues.Remove(filterValues);
                        }
                    }
                }
            }

            // Writes the final filters into _configuration, which every later GetData call reuses.
            PdfHelpers.FiltrationHelper.ApplyFilters(filters, Component, _configuration, _affectedDriverGroups, new List<System.Guid>(parentIds), driverGroups);

            {
                // The first read uses every selected drill-down. It fixes TimeInterval and the
                // caption tree, which the loop below does not rebuild.
                ComponentData componentData = GetData(project, _configuration, Component);
                TimeInterval = componentData.TimeInterval;
                CreateGridData(componentData);

                // If the only caption is the dimension header (there are no data columns), the
                // grid stops here without reordering or padding.
                if (AllCaptionCells.Count == 1 && _captionCells.Count == 0)
                {
                    return;
                }

                {
                    bool removed = false;
                    // Removes the last column drill-down, refetches and fills again, until none
                    // remain. Each pass returns values aggregated over one fewer column level, and
                    // FindCellIndex places them under total captions. Example: columns Year then
                    // Quarter. The first read fills Year/Quarter cells, the pass without Quarter
                    // fills each Year's total, and the pass without Year fills the grand total for
                    // each series.
                    while (regularDrillDowns.Count > 0)
                    {
                        removed = true;
                        regularDrillDowns.RemoveAt(regularDrillDowns.Count - 1);
                        _drillDowns.Clear();
                        _drillDowns.AddRange(regularDrillDowns);
                        _drillDowns.AddRange(horizontalDrillDowns);
                        _configuration.DrillDownIds.Clear();
                        foreach (BaseDrillDown dd in _drillDowns)
                        {
                            _configuration.DrillDownIds.Add(dd.Id);
                        }

                        componentData = GetData(project, _configuration, Component);
                        FillDataRows(componentData, _drillDowns);
                    }
                    {
                        // Rows are reordered only for non-record grids without a metric-name
                        // drill-down. After refetch passes the whole list is rebuilt by Sort.
                        // Otherwise only the row with no dimension values (the total) is moved to
                        // the top or bottom according to TotalOnTop.
                        try
                        {
                            if (!_isRecordGrid)
                            {
                                if (!_drillDowns.Any(item => item is MetricNameDrillDown))
                                {
                                    if (removed)
                                    {
                                        _rows = Sort(_rows);
                                    }
                                    else
                                    {
                                        GridRow totalRow = _rows.FirstOrDefault(item => item.DimensionValues.Count == 0);
                                        if (totalRow != null)
                                        {
                                            _rows.Remove(totalRow);
                                            if (_gridAppearance.TotalOnTop)
                                            {
                                                _rows.Insert(0, totalRow);
                                            }
                                            else
                                            {
                                                _rows.Add(totalRow);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                            
                        }


                        // Runs after all caption cells exist, so the padding depth matches the
                        // final tree.
                        FillEmptyCaptionCells();
                    }
                }
            }
        }

        /// <summary>
        /// Interval returned with the first data read of either constructor.
        /// </summary>
        internal DateTimeInterval TimeInterval { get; private set; }

        /// <summary>
        /// Rebuilds the row order one level at a time: rows with one dimension value first, then
        /// two, and so on up to _rowsDrillDowns.Count, with the total row placed last. Only rows at
        /// those depths and the total row appear in the result.
        /// </summary>
        private List<GridRow> Sort(List<GridRow> rows)
        {
            var newRows = new List<GridRow>();
            for (int i = 0; i < _rowsDrillDowns.Count; i++)
            {
                BaseDrillDown drillDown = _rowsDrillDowns[i];
                List<GridRow> levelRows = rows.Where(item => item.DimensionValues.Count == i + 1).ToList();
                foreach (GridRow row in levelRows)
                {
                    bool hasRelatedRow = false;
                    bool IsInsert = false;

                    // A row is placed after the block made of its parent and its siblings. It goes
                    // before the first sibling that Compare ranks after it, or else before the
                    // first unrelated row after that block. Example: level 1 gives [A, B]; then
                    // A/x sees A as parent, and since B is unrelated it is inserted before B,
                    // giving [A, A/x, B].
                    for (int newRowIndex = 0; newRowIndex < newRows.Count; newRowIndex++)
                    {
                        GridRow gridRow = newRows[newRowIndex];
                        bool isParentRow = IsParentRow(gridRow, row);
                        bool isNeighboringRow = IsNeighboringRow(gridRow, row);

                        if (!isParentRow && !isNeighboringRow)
                        {
                            if (hasRelatedRow)
                            {
                                newRows.Insert(newRowIndex, row);
                                IsInsert = true;
                                break;
                            }
                            continue;
                        }

                        hasRelatedRow = true;

                        if (isNeighboringRow && Compare(row, gridRow, drillDown) < 0)
                        {
                            newRows.Insert(newRowIndex, row);
                            IsInsert = true;
                            break;
                        }
                    }

                    // No related row or later sibling was found, so the row goes at the end.
                    if (!IsInsert)
                    {
                        newRows.Add(row);
                    }
                }
            }

            GridRow totalRow = rows.FirstOrDefault(item => item.DimensionValues.Count == 0);
            if (totalRow != null)
            {
                if (_gridAppearance.TotalOnTop)
                {
                    newRows.Insert(0, totalRow);
                }
                else
                {
                    newRows.Add(totalRow);
                }
            }
            return newRows;
        }

        /// <summary>
        /// Orders two sibling rows by their last dimension value under the drill-down's sort
        /// parameter. Whenever the direction is not None the operands are swapped, which reverses
        /// the order.
        /// </summary>
        private int Compare(GridRow row1, GridRow row2, BaseDrillDown drillDown)
        {
            string dimensionValue1 = row1.DimensionValues[row1.DimensionValues.Count - 1].Id;
            string dimensionValue2 = row2.DimensionValues[row2.DimensionValues.Count - 1].Id;
            SortParameter sortParameter = drillDown.SortParameter;
            EOrderByDirection direction = SortParameterHelper.IsSorted(sortParameter) ? sortParameter.Direction : EOrderByDirection.None;
            // Sorting by a series compares the raw values in that series' column numerically when
            // both parse as doubles. Example: "9" comes before "12", whereas comparing the strings
            // puts "12" first. If either value fails to parse, the comparison falls through to the
            // rules below.
            if (SortParameterHelper.IsSortedBySeries(sortParameter))
            {
                if (drillDown is TimeDrillDown || drillDown is DimensionDrillDown)
                {
                    BaseSeries series = Component.DataDefinition.SeriesInUse.FirstOrDefault(item => item.SeriesId == sortParameter.SeriesId);
                    if (series != null)
                    {
                        int cellIndex = GetCellIndex(series);
                        var value1 = row1.Cells[cellIndex].RawValue;
                        var value2 = row2.Cells[cellIndex].RawValue;
                        double d1;
                        double d2;

                        if (double.TryParse(value1.ToString(), out d1) && double.TryParse(value2.ToString(), out d2))
                        {
                            if (direction != EOrderByDirection.None)
                            {
                                return d2.CompareTo(d1);
                            }
                            return d1.CompareTo(d2);
                        }
                    }
                }        
            }

            if (drillDown is DimensionDrillDown)
            {
                // Sorting by translation compares the displayed labels; otherwise the raw
                // dimension ids are compared as strings.
                if (SortParameterHelper.IsSortedByDrilldownTranslation(sortParameter))
                {
                    if (direction != EOrderByDirection.None)
                    {
                        return row2.ScopeCell.Value.CompareTo(row1.ScopeCell.Value);
                    }
                    return row1.ScopeCell.Value.CompareTo(row2.ScopeCell.Value);
                }
                if (direction != EOrderByDirection.None)
                {
                    return dimensionValue2.CompareTo(dimensionValue1);
                }
                    return dimensionValue1.CompareTo(dimensionValue2);
            }

            if (drillDown is TimeDrillDown)
            {
                // Time ids are parsed as intervals and ordered by their start.
                DateTimeInterval timeInterval = DateTimeInterval.Parse(dimensionValue1, null);
                DateTimeInterval timeInterval2 = DateTimeInterval.Parse(dimensionValue2, null);
                if (direction != EOrderByDirection.None)
                {
                    return timeInterval2.From.CompareTo(timeInterval.From);
                }
                return timeInterval.From.CompareTo(timeInterval2.From);
            }

            if (drillDown is SeriesDrillDown)
            {
                // Series rows keep the order of SeriesInUse, found by matching the row's id to
                // each series id.
                BaseSeries series1 = Component.DataDefinition.SeriesInUse.FirstOrDefault(item => item.SeriesId.ToString() == dimensionValue1);
                BaseSeries series2 = Component.DataDefinition.SeriesInUse.FirstOrDefault(item => item.SeriesId.ToString() == dimensionValue2); 
                if (series1 != null && series2 != null)
                {
                    if (direction != EOrderByDirection.None)
                    {
                        return Component.DataDefinition.SeriesInUse.IndexOf(series2).CompareTo(Component.DataDefinition.SeriesInUse.IndexOf(series1));
                    }
                    return Component.DataDefinition.SeriesInUse.IndexOf(series1).CompareTo(Component.DataDefinition.SeriesInUse.IndexOf(series2));
                }
            }

            // Fallback for any other drill-down type, or a series pair that cannot be resolved:
            // string comparison of the ids.
            if (direction != EOrderByDirection.None)
            {
                return dimensionValue2.CompareTo(dimensionValue1);
            }
            return dimensionValue1.CompareTo(dimensionValue2);
        }

        /// <summary>
        /// Maps a series to a leaf column index used by Compare. It adds the direct child counts of
        /// every earlier series caption, then the last child index of this series, or its series
        /// index if it has no children. Example: if every series has 3 child columns, series 1
        /// gives 3 + 2 = 5. If no series has children, series 2 gives 0 + 2 = 2.
        /// </summary>
        private int GetCellIndex(BaseSeries series)
        {
            List<GridCell> captionCell = new List<GridCell>();
            List<BaseSeries> cellSeries = Component.DataDefinition.SeriesInUse;
            foreach (GridCell cell in _captionCells)
            {
                // With super titles the top level holds group cells, so the series captions are
                // taken from their children.
                if (HasSuperTitle)
                {
                    foreach (GridCell child in cell.Children)
                    {
                        captionCell.Add(child);
                    }
                }
                else
                {
                    captionCell.Add(cell);
                }
            }

            int baseSeries = cellSeries.IndexOf(series);
            int result = 0;
            for (int i = 0; i < baseSeries; i++)
            {
                result = result + captionCell[i].Children.Count;
            }

            GridCell GridCell = captionCell[baseSeries];
            result = result + ((GridCell.Children.Count > 0) ? GridCell.Children.Count - 1 : baseSeries);

            return result;
        }

        /// <summary>
        /// True when drillDownRow is exactly one level deeper and shares every id of parentRow. For
        /// example, [A] is the parent of [A, x] but not of [A, x, y].
        /// </summary>
        private bool IsParentRow(GridRow parentRow, GridRow drillDownRow)
        {
            if (drillDownRow.DimensionValues.Count - parentRow.DimensionValues.Count != 1)
            {
                return false;
            }
            for (int i = 0; i < drillDownRow.DimensionValues.Count - 1; i++)
            {
                if (parentRow.DimensionValues[i].Id != drillDownRow.DimensionValues[i].Id)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when both rows have the same depth and share all ids except the last. Every pair of
        /// one-level rows counts as neighbours, and so does a row with itself.
        /// </summary>
        private bool IsNeighboringRow(GridRow row1, GridRow row2)
        {
            if (row1.DimensionValues.Count != row2.DimensionValues.Count)
            {
                return false;
            }
            for (int i = 0; i < row1.DimensionValues.Count - 1; i++)
            {
                if (row1.DimensionValues[i].Id != row2.DimensionValues[i].Id)
                {
                    return false;
                }
            }
            return true;
        }

        private ComponentData GetData(ProjectStorageHolder project, DataRequestConfiguration configuration, Component component)
        {
            //Для записей не показываем данные по нескольким уровням за раз

            ComponentData componentData = CommonDataProvider.GetData(_sessionDocuments, project, configuration, component, _userProperties);
            // Outside record grids, columns fetched only because RequestData is set are dropped
            // from Cells. Their full set stays in AllCells.
            if (!_isRecordGrid || _gridAppearance.GridPrintSettings.PrintAllDrillDowns)
            {
                RemoveHiddenResults(componentData, component.DataDefinition.Series, true);
                return componentData;
            }

            // Record grids receive cells only for series on _minLevel. Here each row is widened to
            // one cell per SeriesInUse, so positional column lookups still line up. Example:
            // SeriesInUse [s0, s1, s2] with s0 and s2 on the lowest level, and returned cells [c0,
            // c2], give [c0, empty, c2].
            List<int> indexes = new List<int>();
            foreach (BaseSeries series in Component.DataDefinition.RequestDataSeries)
            {
                if (series.Level == _minLevel)
                {
                    indexes.Add(Component.DataDefinition.SeriesInUse.IndexOf(series));
                }
            }
            foreach (RowData rowData in componentData.DataRows)
            {
                List<CellData> tmpCellData = rowData.Cells;
                rowData.Cells = new List<CellData>();
                for (int i = 0; i < component.DataDefinition.SeriesInUse.Count; i++)
                {
                    CellData cell = indexes.Contains(i) ? tmpCellData[indexes.IndexOf(i)] : new CellData();
                    rowData.Cells.Add(cell);
                }
            }
            // The total row is widened the same way, but only when it has cells.
            if (componentData.TotalRow.Cells.Count > 0)
            {
                List<CellData> tmpTotalCellData = componentData.TotalRow.Cells;
                componentData.TotalRow.Cells = new List<CellData>();
                for (int i = 0; i < component.DataDefinition.SeriesInUse.Count; i++)
                {
                    CellData totalCell = indexes.Contains(i) ? tmpTotalCellData[indexes.IndexOf(i)] : new CellData();
                    componentData.TotalRow.Cells.Add(totalCell);
                }
            }

            return componentData;
        }

        /// <summary>
        /// Removes the cells of series that are not in use. With useRequestOption the index is
        /// counted only over series that are in use or requested, matching the order of the
        /// returned cells. A copy of the full cells is kept in AllCells first.
        /// </summary>
        public static void RemoveHiddenResults(ComponentData componentData, List<BaseSeries> series, bool useRequestOption = false)
        {
            List<int> indexes = new List<int>();
            var sList = (useRequestOption ? series.Where(item => item.InUse || item.RequestData) : series).ToList();
            for (int i = 0; i < sList.Count; i++)
            {
                if (!sList[i].InUse)
                {
                    // Indexes are pushed to the front so that removal runs from the highest index
                    // down and earlier positions never shift. Example: flags [in, out, in, out]
                    // give [3, 1], and cells [a, b, c, d] become [a, c].
                    indexes.Insert(0, i);
                }
            }
            foreach (RowData rowData in componentData.DataRows)
            {
                rowData.AllCells = new List<CellData>(rowData.Cells);
                foreach (int index in indexes) rowData.Cells.RemoveAt(index);
            }
            if (componentData.TotalRow.Cells.Count > 0)
            {
                componentData.TotalRow.AllCells = new List<CellData>(componentData.TotalRow.Cells);
                foreach (int index in indexes) componentData.TotalRow.Cells.RemoveAt(index);
            }
        }

        /// <summary>
        /// Chooses which drill-downs form the column levels and which form the rows, then builds
        /// the caption tree, counts its leaves and fills the rows, in that order. A non-record grid
        /// with no series drill-down gets no column or row drill-downs at all.
        /// </summary>
        private void CreateGridData(ComponentData componentData)
        {
            IEnumerable<HierarchicDataRow> hierarchicDataRows = GetHierarchicData(componentData);

            var columnsDrillDowns = new List<BaseDrillDown>();
            if (_isRecordGrid)
            {
                // A record grid gets a single column level: one caption per series, built from a
                // fresh SeriesDrillDown.
                columnsDrillDowns.Add(new SeriesDrillDown());
            }
            else
            {
                var seriesDrillDown = Component.DataDefinition.DrillDowns.FirstOrDefault(item => item is SeriesDrillDown);
                if (seriesDrillDown != null)
                {
                    // The series drill-down becomes the first row level when series run down the
                    // rows; otherwise it becomes the first column level.
                    if (IsHorizontal)
                    {
                        _rowsDrillDowns.Add(seriesDrillDown);
                    }
                    else
                    {
                        columnsDrillDowns.Add(seriesDrillDown);
                    }

                    // The remaining drill-downs follow in request order, each going to rows or
                    // columns by its own orientation.
                    foreach (string id in _configuration.DrillDownIds)
                    {
                        BaseDrillDown drillDown = Component.DataDefinition.FindDrillDown(id);
                        if (drillDown != null)
                        {
                            if (drillDown.IsHorizontal())
                            {
                                _rowsDrillDowns.Add(drillDown);
                            }
                            if (!drillDown.IsHorizontal())
                            {
                                columnsDrillDowns.Add(drillDown);
                            }
                        }
                    }
                }
            }

            TextStyle dimensionCaptionTextStyle =
            _sessionDocuments.Theme.GetCurrentOrDefaultStyle<TextStyle>(_gridAppearance.DimensionSeriesAppearance.HeaderTextStyleName, "Grid headers text style");

            if (HasDimensionColumn())
            {
                _dimensionCaptionCell = new GridCell(string.Empty, _gridAppearance.DimensionSeriesAppearance.Caption, dimensionCaptionTextStyle, null)
                { Width = _gridAppearance.DimensionSeriesAppearance.ColumnWidth, BorderWidth = 0 };
            }

            FillCaptionCells(0, columnsDrillDowns, _captionCells, null, hierarchicDataRows);
            FillCellsCount(_captionCells);
            // Uses _drillDowns, whose positions match the scope cells of this read.
            FillDataRows(componentData, _drillDowns);
        }

        /// <summary>
        /// True when any drill-down lies along the rows, which is also when the dimension header
        /// cell exists.
        /// </summary>
        public bool HasDimensionColumn()
        {
            return _rowsDrillDowns.Any();
        }

        /// <summary>
        /// Ids of the row drill-downs in row-level order.
        /// </summary>
        public IEnumerable<string> DimensionNames()
        {
            return _rowsDrillDowns.Select(el => el.Id);
        }

        /// <summary>
        /// Header names of the row dimensions (display names of the drill-downs).
        /// </summary>
        public IEnumerable<string> DimensionNames(ProjectStorageHolder project)
        {
            return _rowsDrillDowns.Select(drillDown => ComponentAppearanceHelper.GetDrillDownDisplayName(drillDown, Component, project)).ToList();
        }

        /// <summary>
        /// The record field a record series shows (its translation table and format), or null.
        /// </summary>
        public IxbeDor.Insight.DataDefs.DocumentModels.DimensionItem GetDimensionItem(BaseSeries series)
        {
            var recordSeries = series as RecordSeries;
            if (recordSeries == null || recordSeries.Record == null)
            {
                return null;
            }
            // The record document is loaded from the project's work storage. The null-conditional
            // returns null when it cannot be loaded.
            var record = DocumentsHelper.LoadDocumentOrNull<IxbeDor.Insight.DataDefs.DocumentModels.RecordDocument>(_project.Work, recordSeries.Record.Id);
            return record?.Items.GetItemOrDefault(recordSeries.FieldPath);
        }

        /// <summary>
        /// The filters the grid's data was read with (those common to all its series).
        /// </summary>
        public DimensionFilter CommonFilters => (_configuration ?? new DataRequestConfiguration()).CommonFilters;

        public GridAppearance GridAppearance => _gridAppearance;

        /// <summary>
        /// Pads the caption tree so that every branch, the dimension header included, reaches the
        /// depth of the deepest one.
        /// </summary>
        private void FillEmptyCaptionCells()
        {
            int depth = GetCaptionDepth();
            FillEmptyCaptionCells(AllCaptionCells, 0, depth, null);
        }

        /// <summary>
        /// Puts a blank cell into every slot that no value reached. For series in columns, the
        /// style comes from the leaf column's series. For series in rows, it comes from the series
        /// whose id is the row's first dimension value. Blank cells in total rows or total columns
        /// get the total background.
        /// </summary>
        private void FillEmptyCells()
        {
            foreach (GridRow row in _rows)
            {
                for (int i = 0; i < row.Cells.Length; i++)
                {
                    if (row.Cells[i] == null)
                    {
                        TextStyle style = new TextStyle();
                        if (!IsHorizontal && i < _columnSeries.Count && _columnSeries[i] != null)
                        {
                            style = GetTextStyle(_columnSeries[i]);
                        }
                        else if (IsHorizontal && row.DimensionValues.Count > 0)
                        {
                            BaseSeries BaseSeries = Component.DataDefinition.SeriesInUse.FirstOrDefault(item => item.SeriesId.ToString() == row.DimensionValues[0].Id); 
                            if (BaseSeries != null)
                            {
                                style = GetTextStyle(BaseSeries);
                            }
                        }

                        row.Cells[i] = new GridCell(string.Empty, string.Empty, style, null);
                        if (IsTotalCell(row, i) && _totalDataStyle.Background is SolidBackground)
                        {
                            row.Cells[i].Background = ((SolidBackground)_totalDataStyle.Background).Color;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A cell above the target depth with no children gets one blank child that copies its id,
        /// style and background. Recursion then continues into that child. Example: with depth 2, a
        /// childless top cell receives one blank child, and that child is not padded further.
        /// </summary>
        private void FillEmptyCaptionCells(List<GridCell> captionCells, int currentDepth, int depth, GridCell parentCell)
        {
            if (currentDepth < depth && captionCells.Count == 0 && parentCell != null)
            {
                captionCells.Add(new GridCell(parentCell.Id, string.Empty, parentCell.TextStyle, null) { BorderWidth = 0, Background = parentCell.Background});
            }

            foreach (GridCell gridCell in captionCells)
            {
                FillEmptyCaptionCells(gridCell.Children, currentDepth + 1, depth, gridCell);
            }
        }

        /// <summary>
        /// Records the series once for each leaf under the given children. A childless cell counts
        /// as one leaf.
        /// </summary>
        private void FillColumnSeries(List<GridCell> captionCells, BaseSeries series)
        {
            if (captionCells.Count == 0)
            {
                _columnSeries.Add(series);
            }

            foreach (GridCell cell in captionCells)
            {
                FillColumnSeries(cell.Children, series);
            }
        }

        /// <summary>
        /// Adds the number of leaves to _columnsCount without resetting it, so it must run only
        /// once, after the caption tree is complete.
        /// </summary>
        private void FillCellsCount(List<GridCell> captionCells)
        {
            if (captionCells.Count == 0)
            {
                _columnsCount = _columnsCount + 1;
            }

            foreach (GridCell cell in captionCells)
            {
                FillCellsCount(cell.Children);
            }
        }

        /// <summary>
        /// Splits each data row's scope cells by drill-down orientation. Horizontal ones form the
        /// row's dimension path, and the last of them becomes the row label. The others form the
        /// column path used to find the cell's leaf column. drillDowns[i] must describe
        /// ScopeCells[i], which holds because both follow DrillDownIds.
        /// </summary>
        private void FillDataRows(ComponentData componentData, List<BaseDrillDown> drillDowns)
        {
            foreach (RowData rowData in componentData.DataRows)
            {
                var rowDimensionValues = new List<CellData>();
                var columnDimensionValues = new List<string>();

                CellData lastRowCellData = null;
                for (int i = 0; i < rowData.ScopeCells.Count; i++)
                {
                    BaseDrillDown drillDown = drillDowns[i];
                    CellData cellData = rowData.ScopeCells[i];

                    bool isHorizontal = drillDown.IsHorizontal();

                    if (isHorizontal)
                    {
                        rowDimensionValues.Add(cellData);
                        lastRowCellData = cellData;
                    }
                    else
                    {
                        columnDimensionValues.Add(cellData.Id);
                    }

                }

                // When series run down the rows, each series yields its own grid row. Its id is
                // prepended to the row path and popped again after FillRow.
                if (IsHorizontal)
                {
                    foreach (BaseSeries series in Component.DataDefinition.SeriesInUse)
                    {
                        rowDimensionValues.Insert(0, new CellData { Id = series.SeriesId.ToString(), Value = series.Appearance.Caption });
                        CellData cellData = (lastRowCellData == null) ? 
                            new CellData { Id = series.SeriesId.ToString(), Value = series.Appearance.Caption } : lastRowCellData;
                        FillRow(rowDimensionValues, columnDimensionValues, cellData, rowData, series, componentData.TotalRow.Cells);
                        rowDimensionValues.RemoveAt(0);
                    }
                }
                else
                {
                    FillRow(rowDimensionValues, columnDimensionValues, lastRowCellData, rowData, null, componentData.TotalRow.Cells);
                }
            }

            // In SummaryMode Hide the fetched TotalRow is also emitted, as a row with no column
            // path and marked as total.
            if (Component.DataDefinition.SummaryMode == EShowSummaryMode.Hide)
            {
                var rowDimensionValues = new List<CellData>();
                if (IsHorizontal)
                {
                    foreach (BaseSeries series in Component.DataDefinition.SeriesInUse)
                    {
                        if (series.InUse)
                        {
                            rowDimensionValues.Insert(0, new CellData { Id = series.SeriesId.ToString(), Value = series.Appearance.Caption });
                            FillRow(rowDimensionValues, new List<string>(), null, componentData.TotalRow, series,
                                componentData.TotalRow.Cells, true);
                            rowDimensionValues.RemoveAt(0);
                        }
                    }
                }
                else
                {
                    FillRow(rowDimensionValues, new List<string>(), null, componentData.TotalRow, null, componentData.TotalRow.Cells, true);
                }
            }

            // Rebuilt on every call because the refetch passes reuse this method.
            _columnSeries.Clear();
            for (int i = 0; i < _captionCells.Count; i++)
            {
                GridCell cell = _captionCells[i];
                FillColumnSeries(cell.Children, IsHorizontal ? null : Component.DataDefinition.SeriesInUse[i]);
            }

            FillEmptyCells();
        }

        /// <summary>
        /// Finds or creates the grid row for a dimension path and writes its cells. DataGrid rows
        /// are always new. Other rows are reused when an existing row Equals the path. A new row is
        /// labelled by its last row value or by the total name. A non-DataGrid row without either
        /// returns before anything is added.
        /// </summary>
        private void FillRow(List<CellData> rowDimensionValues, List<string> columnDimensionValues, CellData lastRowCell, RowData row, BaseSeries series, List<CellData> totalCells, bool totalRow = false)
        {
            var gridRow = (Component.ComponentAppearance.ComponentType == EComponentType.DataGrid) ? null :
                            _rows.FirstOrDefault(item => item.Equals(rowDimensionValues));
            string background = string.Empty;
            if (gridRow == null)
            {
                gridRow = new GridRow(_columnsCount);
                gridRow.DimensionValues.AddRange(rowDimensionValues);
                TextStyle style = (series != null) ? _sessionDocuments.Theme.GetCurrentOrDefaultStyle<TextStyle>(series.Appearance.HeaderTextStyleName, "Grid headers text style")
                                    : _sessionDocuments.Theme.GetCurrentOrDefaultStyle<TextStyle>(_gridAppearance.DimensionSeriesAppearance.TextStyleName, "Grid text style");

                if (lastRowCell != null)
                {
                    gridRow.ScopeCell = new GridCell(lastRowCell.Id,
                        SeriesAppearance.GetText(lastRowCell.Value, _gridAppearance.DimensionSeriesAppearance.MaxNumberOfCharacters), style, lastRowCell.RawResult);
                }
                else if (Component.DataDefinition.SummaryMode == EShowSummaryMode.Hide)
                {
                    gridRow.ScopeCell = new GridCell(TotalId, _gridAppearance.TotalName, _totalStyle, null);
                    if (_totalDataStyle.Background is SolidBackground && Component.ComponentAppearance.ComponentType != EComponentType.DataGrid)
                    {
                        background = ((SolidBackground)_totalDataStyle.Background).Color;
                        gridRow.ScopeCell.Background = background;
                    }
                }
                else if (Component.ComponentAppearance.ComponentType != EComponentType.DataGrid)
                {
                    return;
                }

                _rows.Add(gridRow);
            }

            if (series != null)
            {
                // With a series given, only that series' cell is written, taken from the row at
                // the series' SeriesInUse position.
                FillDataCell(row.Cells[Component.DataDefinition.SeriesInUse.IndexOf(series)], gridRow, series, columnDimensionValues, background, row, totalCells, totalRow);
            }
            else
            {
                for (int i = 0; i < row.Cells.Count; i++)
                {
                    // Each cell's column path is the series id, preceded by its group key when
                    // super titles are on, followed by the column dimension ids. Example: group
                    // "Sales", series "S", value "East" give ["Sales", "S", "East"]. The prefixes
                    // are removed after each cell so the list is reused.
                    var baseSeries = Component.DataDefinition.SeriesInUse[i];
                    columnDimensionValues.Insert(0, baseSeries.SeriesId.ToString());
                    var group = _rootColumns.FirstOrDefault(item => item.Value.Contains(baseSeries));
                    if (!string.IsNullOrEmpty(group.Key) && HasSuperTitle)
                    {
                        columnDimensionValues.Insert(0, group.Key);
                    }
                    FillDataCell(row.Cells[i], gridRow, baseSeries, columnDimensionValues, background, row, totalCells, totalRow);

                    if (!string.IsNullOrEmpty(group.Key) && HasSuperTitle)
                    {
                        columnDimensionValues.RemoveAt(0);
                    }
                    columnDimensionValues.RemoveAt(0);
                }
            }

            // A row-level painting item sets the whole row's background and foreground.
            if (row.RowPaintingItem != null)
            {
                gridRow.Background = row.RowPaintingItem.BackgroundColor;
                gridRow.Foreground = row.RowPaintingItem.Color;
            }
        }

        /// <summary>
        /// A cell is a total cell when its row is the total row or its column caption carries
        /// TotalId.
        /// </summary>
        private bool IsTotalCell(GridRow row, int cellIndex)
        {
            int index = 0;
            GridCell captionCell = FindCaptionCell(_captionCells, cellIndex, ref index);
            return (row.ScopeCell != null && row.ScopeCell.Id == TotalId) ||
                   (captionCell != null && captionCell.Id == TotalId);
        }


        /// <summary>
        /// Walks the tree in order, counting leaves. It returns the first cell reached while the
        /// count equals cellIndex, which is the outermost cell whose leftmost leaf has that index,
        /// or null when the index is past the last leaf.
        /// </summary>
        private GridCell FindCaptionCell(IEnumerable<GridCell> captionCells, int cellIndex, ref int currentIndex)
        {
            foreach (GridCell cell in captionCells)
            {
                if (currentIndex == cellIndex)
                {
                    return cell;
                }

                if (cell.Children.Count == 0)
                {
                    currentIndex++;
                }
                else
                {
                    GridCell result = FindCaptionCell(cell.Children, cellIndex, ref currentIndex);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only spark cells get settings, and only when the data cell has an interval. The spark
        /// spans either the cell's interval or a span of the configured count and unit that ends at
        /// its To.
        /// </summary>
        private void SetSparkSettings(DateTimeInterval interval, GridCell cell, BaseSeries series)
        {
            if (interval == null)
            {
                return;
            }

            if (series.DataDefinition.CellType == ECellType.Spark)
            {
                cell.SparkDrilldownId = series.DataDefinition.SparkSettings.DrillDownId;
                if (series.DataDefinition.SparkSettings.SparkTimeSettings.SameDurationAsChart)
                {
                    cell.SparkInterval = interval;
                }
                else
                {
                    long spanBefore = TimeIntervalUtils.GetAlignedIntervalTicks(
                        series.DataDefinition.SparkSettings.SparkTimeSettings.IntervalToTheEndPoint.IntervalType, interval.To,
                        -series.DataDefinition.SparkSettings.SparkTimeSettings.IntervalToTheEndPoint.IntervalCount);
                    // The span's ticks are subtracted from To. ApplyTimeInterval is then cleared
                    // so the spark keeps this window instead of the chart's.
                    cell.SparkInterval = new DateTimeInterval(interval.To.AddTicks(-spanBefore), interval.To);
                    cell.ApplyTimeInterval = false;
                }
            }
        }

        /// <summary>
        /// Places one value in its row. FindCellIndex turns the column path into a leaf index, and
        /// the value is skipped when no leaf matches. Total styling applies to total cells outside
        /// DataGrids, or to every cell of a total row.
        /// </summary>
        private void FillDataCell(CellData cell, GridRow gridRow, BaseSeries series, List<string> columnDimensionValues, string background, RowData row, List<CellData> totalCells, bool totalRow)
        {
            gridRow.AllCells = row.AllCells;
            int cellIndex = 0;
            List<GridCell> captionCells = _captionCells;
            if (FindCellIndex(ref cellIndex, captionCells, columnDimensionValues, true, 0))
            {
                bool isTotalCell = IsTotalCell(gridRow, cellIndex) && Component.ComponentAppearance.ComponentType != EComponentType.DataGrid || totalRow;
                TextStyle style = isTotalCell ? _totalDataStyle : GetTextStyle(series);
                string value = cell.Value;
                object rawResult = cell.RawResult;

                // Metric series with HideTotalInRow show an empty total cell.
                var hideTotalInRow = isTotalCell && series is MetricSeries && ((MetricSeries)series).HideTotalInRow;
                if (hideTotalInRow)
                {
                    rawResult = value = string.Empty;
                }
                else if (series.DataDefinition.DisplayPercentOfTotal && totalCells.Count > 0)
                {
                    try
                    {
                        double percent = System.Convert.ToDouble(cell.RawResult) / System.Convert.ToDouble(totalCells[Component.DataDefinition.SeriesInUse.IndexOf(series)].RawResult);
                        value = ValueFormatAssistant.FormatValue(_sessionDocuments.Formats, percent, series.Appearance.FormatName, _sessionDocuments.Session.User);
                        rawResult = percent;
                    }
                    catch
                    {
                        
                    }
                }


                var gridCell = new GridCell(cell.Id, SeriesAppearance.GetText(value, series.Appearance.MaxNumberOfCharacters), style, rawResult)
                { 
                    Background = background
                };

                gridRow.Cells[cellIndex] = gridCell;
                gridRow.Cells[cellIndex].SeriesId = series.SeriesId;
                if (cell.CellPaintingItem != null)
                {
                    gridCell.Icon = cell.CellPaintingItem.Icon;
                    gridCell.IconOnly = cell.CellPaintingItem.IconOnly;
                    gridCell.IconAlign = cell.CellPaintingItem.IconAlign;
                    gridCell.TextColor = cell.CellPaintingItem.Color;
                    // The painting background applies only when set, so the total background
                    // passed in survives otherwise.
                    if (!string.IsNullOrEmpty(cell.CellPaintingItem.BackgroundColor))
                    {
                        gridRow.Cells[cellIndex].Background = cell.CellPaintingItem.BackgroundColor;
                    }
                }

                SetSparkSettings(cell.Interval, gridRow.Cells[cellIndex], series);
            }
        }

        private TextStyle GetTextStyle(BaseSeries series)
        {
            return _sessionDocuments.Theme.GetCurrentOrDefaultStyle<TextStyle>(series.Appearance.TextStyleName, "Grid text style");
        }

        /// <summary>
        /// Depth-first over the caption tree. cellIndex counts the leaves passed so far, and
        /// rightWay stays true while each ancestor's id equals the path element at its depth. Once
        /// the path is used up, only a TotalId cell matches. Example: S1 has [East, West, Total];
        /// path [S1, West] returns index 1, and path [S1] returns the Total leaf, index 2.
        /// </summary>
        private bool FindCellIndex(ref int cellIndex, List<GridCell> captionCells, List<string> columnDimensionValues, bool rightWay, int depth)
        {
            foreach (GridCell cell in captionCells)
            {
                var currentRightWay = rightWay && ((columnDimensionValues.Count > depth && columnDimensionValues[depth] == cell.Id) ||
                                                   (columnDimensionValues.Count == depth && cell.Id == TotalId));
                if (FindCellIndex(ref cellIndex, cell.Children, columnDimensionValues, currentRightWay, depth + 1))
                {
                    return true;
                }
            }

            // Reached at a leaf (an empty child list). It either reports success or counts the
            // leaf and moves on.
            if (captionCells.Count == 0)
            {
                if (rightWay)
                {
                    return true;
                }
                cellIndex = cellIndex + 1;
            }
            return false;
        }

        /// <summary>
        /// Builds the tree of distinct column dimension values in first-seen order.
        /// FillCaptionCells turns it into the caption levels below the series.
        /// </summary>
        private IEnumerable<HierarchicDataRow> GetHierarchicData(ComponentData componentData)
        {
            List<HierarchicDataRow> hierarchicDataRows = new List<HierarchicDataRow>();
            foreach (RowData rowData in componentData.DataRows)
            {
                AddHierarchicRow(0, rowData, hierarchicDataRows);
            }
            return hierarchicDataRows;
        }

        private void AddHierarchicRow(int depth, RowData rowData, List<HierarchicDataRow> hierarchicDataRows)
        {
            // A row's path stops at the first horizontal drill-down. Because column drill-downs
            // come first in _drillDowns, only column values enter the tree. A node keeps the data
            // row whose path ends there.
            if (rowData.ScopeCells.Count > depth && _drillDowns.Count > depth)
            {
                CellData scopeCell = rowData.ScopeCells[depth];
                BaseDrillDown drillDown = _drillDowns[depth];

                {
                    if (!drillDown.IsHorizontal())
                    {
                        HierarchicDataRow masterRow = hierarchicDataRows.FirstOrDefault(item => item.Id == scopeCell.Id);
                        if (masterRow == null)
                        {
                            masterRow = new HierarchicDataRow(scopeCell.Id, scopeCell.Value, drillDown.Id);
                            hierarchicDataRows.Add(masterRow);
                        }

                        if (rowData.ScopeCells.Count == depth + 1)
                        {
                            masterRow.Row = rowData;
                        }
                        else
                        {
                            AddHierarchicRow(depth + 1, rowData, masterRow.Children);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// True when the series drill-down lies along the rows, so series form row groups instead
        /// of column groups.
        /// </summary>
        private bool IsHorizontal
        {
            get
            {
                BaseDrillDown drillDown = Component.DataDefinition.DrillDowns.FirstOrDefault(item => item is SeriesDrillDown);
                return drillDown != null && drillDown.IsHorizontal();
            }
        }

        /// <summary>
        /// Splits at the first "//" only. "Sales//Net" gives "Sales" and "Net", and "A//B//C" gives
        /// "A" and "B//C". Without "//" it returns false and the whole text as the column name.
        /// </summary>
        private bool TryParseGroup(string fullColumnName, out string groupName, out string columnName)
        {
            groupName = string.Empty;
            columnName = fullColumnName;
            int sIndex = fullColumnName.IndexOf("//", System.StringComparison.Ordinal);
            if (sIndex == -1)
            {
                return false;
            }
            groupName = fullColumnName.Substring(0, sIndex);
            columnName = fullColumnName.Substring(sIndex + 2);
            return true;
        }

        /// <summary>
        /// Builds one caption level and recurses for the next. It returns the number of leaf
        /// columns beneath, which the caller stores as ColSpan.
        /// </summary>
        private int FillCaptionCells(int captionLevel, List<BaseDrillDown> columnsDrillDowns, List<GridCell> captionCells,
            BaseSeries parentSeries, IEnumerable<HierarchicDataRow> hierarchicDataRows)
        {
            int colSpanSum = 0;
            if (captionLevel < columnsDrillDowns.Count)
            {
                BaseDrillDown drillDown = columnsDrillDowns[captionLevel];
                // At the series level, series are collected into _rootColumns by caption group.
                // Grouped captions are rewritten in place on the series' appearance to the part
                // after "//".
                if (drillDown is SeriesDrillDown)
                {
                    string columnName = "";
                    foreach (BaseSeries columnSeries in Component.DataDefinition.SeriesInUse)
                    {
                        if (TryParseGroup(columnSeries.Appearance.Caption, out string groupName, out columnName))
                        {
                            _hasColumnGroups = true;
                            columnSeries.Appearance.Caption = columnName;
                            var group = _rootColumns.FirstOrDefault(item => item.Key == groupName);
                            // A default KeyValuePair has a null key, which signals that the group
                            // is not yet present.
                            if (group.Key != null)
                            {
                                group.Value.Add(columnSeries);
                            }
                            else
                            {
                                _rootColumns.Add(new KeyValuePair<string, List<BaseSeries>>(groupName, new List<BaseSeries>() { columnSeries }));
                            }
                        }
                        else
                        {
                            _rootColumns.Add(new KeyValuePair<string, List<BaseSeries>>(columnSeries.SeriesId.ToString(), new List<BaseSeries>() { columnSeries }));
                        }
                    }

                    foreach (var group in _rootColumns)
                    {
                        BaseSeries columnSeries = group.Value[0];
                        TextStyle style = GetCaptionTextStyle(columnSeries);

                        // A key equal to the series' own id marks a series without a group.
                        if (columnSeries.SeriesId.ToString() == group.Key)
                        {
                            var gridCell = new GridCell(columnSeries.SeriesId.ToString(), columnSeries.Appearance.Caption, style, null) { Width = columnSeries.Appearance.ColumnWidth };
                            GridCell superGridCell = null;

                            // Once any group exists, each ungrouped series also gets an empty
                            // super cell above it, so every series column has the same number of
                            // header levels.
                            if (HasSuperTitle)
                            {
                                superGridCell = new GridCell(columnSeries.SeriesId.ToString(), string.Empty, style, null)
                                { Width = columnSeries.Appearance.ColumnWidth, BorderWidth = 0 };
                                superGridCell.Children.Add(gridCell);
                                gridCell.BorderWidth = 0;
                                captionCells.Add(superGridCell);
                            }
                            else
                            {
                                captionCells.Add(gridCell);
                            }

                            if (!(columnSeries is TTSeries))
                            {
                                gridCell.ColSpan = FillCaptionCells(captionLevel + 1, columnsDrillDowns, gridCell.Children, columnSeries, hierarchicDataRows);
                                if (superGridCell != null)
                                {
                                    superGridCell.ColSpan = gridCell.ColSpan;
                                }
                            }
                            colSpanSum += gridCell.ColSpan;
                        }
                        else
                        {
                            GridCell superGridCell = null;

                            if (HasSuperTitle)
                            {
                                // The group's super cell is as wide as its series together, and
                                // its ColSpan grows with each member's span.
                                superGridCell = new GridCell(group.Key, group.Key, style, null)
                                {
                                    Width = group.Value.Sum(item => item.Appearance.ColumnWidth),
                                    ColSpan = 0
                                };
                                captionCells.Add(superGridCell);
                            }

                            foreach (BaseSeries innerSeries in group.Value)
                            {
                                TextStyle innerStyle = GetCaptionTextStyle(innerSeries);
                                // A non-left-aligned header takes the alignment of the series'
                                // data text, using a cloned style so the theme style stays
                                // unchanged.
                                if (innerStyle.AlignType != EAlignType.Left)
                                {
                                    TextStyle textStyle = GetTextStyle(innerSeries);
                                    if (textStyle.AlignType != innerStyle.AlignType)
                                    {
                                        innerStyle = CloneUtils.DeepClone<TextStyle>(innerStyle);
                                        innerStyle.AlignType = textStyle.AlignType;
                                    }
                                }
                                var gridCell = new GridCell(innerSeries.SeriesId.ToString(), innerSeries.Appearance.Caption, innerStyle, null) { Width = innerSeries.Appearance.ColumnWidth };

                                if (HasSuperTitle)
                                {
                                    superGridCell.Children.Add(gridCell);
                                }
                                else
                                {
                                    captionCells.Add(gridCell);
                                }

                                if (!(columnSeries is TTSeries))
                                {
                                    gridCell.ColSpan = FillCaptionCells(captionLevel + 1, columnsDrillDowns, gridCell.Children, innerSeries, hierarchicDataRows);
                                }

                                if (HasSuperTitle)
                                {
                                    superGridCell.ColSpan += gridCell.ColSpan;
                                }

                                colSpanSum += gridCell.ColSpan;
                            }
                        }
                    }
                }
                else
                {
                    // Dimension level: one caption per distinct value, each with its sub-levels.
                    // An optional total column follows. Example: East and West, each one leaf,
                    // plus a total column give a span of 3.
                    TextStyle style = (parentSeries != null) ? _sessionDocuments.Theme.GetCurrentOrDefaultStyle<TextStyle>(parentSeries.Appearance.HeaderTextStyleName, "Grid headers text style")
                                        : _sessionDocuments.Theme.GetCurrentOrDefaultStyle<TextStyle>(_gridAppearance.DimensionSeriesAppearance.TextStyleName, "Grid text style");
                    foreach (HierarchicDataRow hierarchicDataRow in hierarchicDataRows)
                    {
                        var gridCell = new GridCell(hierarchicDataRow.Id, hierarchicDataRow.Value, style, null);
                        captionCells.Add(gridCell);
                        gridCell.ColSpan = FillCaptionCells(captionLevel + 1, columnsDrillDowns, gridCell.Children, parentSeries,
                            hierarchicDataRow.Children);
                        colSpanSum += gridCell.ColSpan;
                    }


                    if (((GridAppearance)Component.ComponentAppearance).IsShowTotalColumns)
                    {
                        var totalGridCell = new GridCell(TotalId, _gridAppearance.TotalName, style, null);
                        if (_totalDataStyle.Background is SolidBackground)
                        {
                            totalGridCell.Background = ((SolidBackground)_totalDataStyle.Background).Color;
                        }
                        captionCells.Add(totalGridCell);
                        colSpanSum++;
                    }
                }
            }
            // A cell with no columns beneath it still spans one column.
            return (colSpanSum == 0) ? 1 : colSpanSum;
        }

        private TextStyle GetCaptionTextStyle(BaseSeries series)
        {
            return _sessionDocuments.Theme.GetCurrentOrDefaultStyle<TextStyle>(series.Appearance.HeaderTextStyleName, "Grid headers text style");
        }

        private bool HasSuperTitle
        {
            get
            {
                return _hasColumnGroups;
            }
        }

        public List<GridRow> Rows => _rows;

        /// <summary>
        /// Returns a new list on each call, with the dimension header first. Changing the list
        /// leaves _captionCells unchanged, but the cells themselves are shared.
        /// </summary>
        public List<GridCell> AllCaptionCells
        {
            get
            {
                var captionCells = new List<GridCell>(_captionCells);
                if (_dimensionCaptionCell != null)
                {
                    captionCells.Insert(0, _dimensionCaptionCell);
                }

                return captionCells;
            }
        }

        /// <summary>
        /// When a top-level caption has a width, SetRootColumnsWidth tries to scale the top widths
        /// to the component. If that succeeds, each top cell's width is split evenly across its
        /// leaves. Otherwise the component width is split evenly across all leaves.
        /// </summary>
        public void SetColumnsWidth(double componentWidth)
        {
            bool hideSizers = false; // User didn't specified column sizes.
            foreach (GridCell cell in AllCaptionCells)
            {
                if (cell.Width > 0)
                {
                    hideSizers = SetRootColumnsWidth(componentWidth);
                    break;
                }
            }

            if (hideSizers)
            {
                foreach (GridCell cell in AllCaptionCells)
                {
                    SetColumnsWidth(cell.Children, cell.Width);
                }
            }
            else
            {
                SetColumnsWidth(AllCaptionCells, componentWidth);
            }
        }

        /// <summary>
        /// Succeeds only when every top caption has a positive width. Any unset width zeroes them
        /// all and returns false. Example: widths 100 and 200 in a component 600 wide give a factor
        /// of 0.5 and widths 200 and 400.
        /// </summary>
        private bool SetRootColumnsWidth(double componentWidth)
        {
            double totalOfAllSetColumnWidth = 0;
            foreach (GridCell cell in AllCaptionCells)
            {
                if (cell.Width <= 0)
                {
                    foreach (GridCell gridCell in AllCaptionCells)
                    {
                        gridCell.Width = 0;
                    }
                    return false;
                }
                totalOfAllSetColumnWidth += cell.Width;
            }

            double factor = totalOfAllSetColumnWidth / componentWidth;

            foreach (GridCell cell in AllCaptionCells)
            {
                cell.Width /= factor;
            }

            return true;
        }

        /// <summary>
        /// A leaf takes leafWidth and a parent takes the sum of its children. Example: a parent
        /// with three leaves at 50 gets 150.
        /// </summary>
        private double SetColumnsWidth(double leafWidth, IEnumerable<GridCell> captionCells)
        {
            double width = 0;
            foreach (GridCell cell in captionCells)
            {
                cell.Width = SetColumnsWidth(leafWidth, cell.Children);
                width += cell.Width;
            }

            return (width == 0) ? leafWidth : width;
        }

        /// <summary>
        /// Each leaf gets width divided by the leaf count, so 600 over 4 leaves gives 150. An empty
        /// list is skipped.
        /// </summary>
        private void SetColumnsWidth(List<GridCell> captionCells, double width)
        {
            if (captionCells.Count > 0)
            {
                int leafColumnsCount = 0;
                GetLeafColumnsCount(captionCells, ref leafColumnsCount);

                SetColumnsWidth(width / leafColumnsCount, captionCells);
            }
        }

        private void GetLeafColumnsCount(IEnumerable<GridCell> captionCells, ref int leafColumnsCount)
        {
            foreach (GridCell cell in captionCells)
            {
                // Если ячейка - лист - отдельный столбец.
                if (cell.Children.Count == 0)
                {
                    // A cell without children is one column.
                    leafColumnsCount = leafColumnsCount + 1;
                }
                else
                {
                    GetLeafColumnsCount(cell.Children, ref leafColumnsCount);
                }
            }
        }

        /// <summary>
        /// Counts levels, including the step into the leaves' empty child lists. A single row of
        /// captions gives 1, and captions with one level of children give 2.
        /// </summary>
        private int GetCaptionDepth()
        {
            int depth = 0;
            GetCaptionDepth(_captionCells, 0, ref depth);
            return depth;
        }

        private void GetCaptionDepth(IEnumerable<GridCell> captionCells, int currentDepth, ref int depth)
        {
            if (currentDepth > depth)
            {
                depth = currentDepth;
            }

            foreach (GridCell cell in captionCells)
            {
                GetCaptionDepth(cell.Children, currentDepth + 1, ref depth);
            }
        }

        public List<BaseDrillDown> RowsDrillDowns => _rowsDrillDowns;

        /// <summary>
        /// Returns the leaf at position cellIndex, counting left to right, or null when there are
        /// not that many leaves.
        /// </summary>
        public GridCell GetCaptionCell(int cellIndex)
        {
            int index = 0;
            return GetCaptionCell(_captionCells, ref index, cellIndex);
        }

        private GridCell GetCaptionCell(IEnumerable<GridCell> cells, ref int index, int cellIndex)
        {
            foreach (GridCell cell in cells)
            {
                // The index advances only at leaves, and the post-increment compares before
                // counting the current leaf.
                if (cell.Children.Count == 0 && index++ == cellIndex)
                {
                    return cell;
                }

                GridCell result = GetCaptionCell(cell.Children, ref index, cellIndex);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        public bool ExportUrlAsText => _gridAppearance.ExportUrlAsText;
        public string Title => PdfHelpers.TextDataProvider.GetTitleText(Component.ComponentAppearance);

        public TextStyle TitleStyle => _sessionDocuments.Theme.GetCurrentOrDefaultStyle<TextStyle>(Component.ComponentAppearance.TitleStyleName, "Component title style");
    }
}
