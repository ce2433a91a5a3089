/*
 * Renders one grid component of a report page as a PDF table. DrawGrid builds a GridData from the
 * report's merged filters and sizes its columns to the component rectangle. CreateTable then turns
 * the caption cells into column widths and optional header rows, and turns each GridRow into a
 * table row. DrawTable lays the table out, moving to further pages while records remain if
 * PrintAllRecords is set. Cell styles are resolved from cell, row, theme and print settings and
 * cached in _styles; spark and bullet cells are drawn later through image callbacks that read
 * _gridData, which only the public DrawGrid assigns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Media;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.DataProcessing;
using Ixbedor.Insight.Pdf;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using Ixbedor.Insight.Pdf.Settings;
using WcfDataService.Code.PdfHelpers;
using Color = System.Windows.Media.Color;
using FontStyle = System.Drawing.FontStyle;
using ColorConverter = IxbeDor.Insight.Common.TypeUtils.ColorConverter;
using VerticalAlignment = Ixbedor.Insight.Pdf.VerticalAlignment;

namespace WcfDataService.Code.GridComponentData
{
	internal class GridPdfGenerator
	{
		#region Fields

		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(GridPdfGenerator));
		/// <summary>
		/// Shared by the table-level border and every per-cell border built in GetStyle.
		/// </summary>
		private static readonly PdfColor BorderColor = System.Windows.Media.Colors.DarkGray;

		private readonly Ixbedor.Insight.Pdf.Document _document;
		private readonly Component _component;
		private readonly Rect _componentRect;
		private readonly InsightService.SessionDocuments _sessionDocuments;
		private readonly ProjectStorageHolder _project;
		private readonly Report _report;
		private readonly LoginDataMap _userProperties;

		private readonly Page _page;

		private readonly ViewComponent _viewComponent;
		private readonly List<FilterGroup> _affectedDriverGroups;

		/// <summary>
		/// True when any series in use is drawn as a spark or bullet image instead of text.
		/// </summary>
		private readonly bool _hasSparks;
		private readonly PdfGenerator _pdfGenerator;
		private readonly Guid[] _parentIds;
		/// <summary>
		/// Assigned by the public DrawGrid; GetBullet and GetSpark read it later, when the table
		/// invokes their image callbacks, for caption widths and row drill-downs.
		/// </summary>
		private GridData _gridData;

		/// <summary>
		/// Caches TableStyle objects keyed by the resolved GridCellStyle built in GetStyle, so
		/// cells whose resolved styles compare equal share one TableStyle.
		/// </summary>
		private readonly Dictionary<GridCellStyle, TableStyle> _styles = new Dictionary<GridCellStyle, TableStyle>();
		private readonly IDriverGroup[] _driverGroups;
		/// <summary>
		/// Backing field for ComponentStyle; stays null until a non-null theme style has been
		/// found.
		/// </summary>
		private TextStyle _componentStyle;

		#endregion

		#region Constructors

		/// <summary>
		/// Session documents and user properties come from the generator's ReportFiltersData, and
		/// driver groups are merged once here from the project work and the session, for reuse by
		/// every spark query.
		/// </summary>
		internal GridPdfGenerator(ProjectStorageHolder project,
			Page page,
			Report report,
			Ixbedor.Insight.Pdf.Document document,
			Component component,
			Rect componentRect,
			ViewComponent viewComponent,
			List<FilterGroup> affectedDriverGroups,
			PdfGenerator pdfGenerator,
			Guid[] parentIds)
		{
			_viewComponent = viewComponent;
			_affectedDriverGroups = affectedDriverGroups;
			_componentRect = componentRect;
			_project = project;
			_sessionDocuments = pdfGenerator.ReportFiltersData.SessionDocuments;
			_document = document;
			_component = component;
			_report = report;

			_userProperties = pdfGenerator.ReportFiltersData.UserProperties;
			_page = page;
			_pdfGenerator = pdfGenerator;
			_parentIds = parentIds;
			_hasSparks = component.DataDefinition.SeriesInUse.Any(item => item.DataDefinition.CellType == ECellType.Spark
				|| item.DataDefinition.CellType == ECellType.Bullet);
			_driverGroups = DocumentsHelper.MergedDriverGroups(_project.Work, _sessionDocuments.DriverGroups);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Entry point; componentY2 receives the bottom of the drawn grid so the caller can place
		/// the content that follows.
		/// </summary>
		public Page DrawGrid(out double componentY2)
		{
			var filters = FiltrationHelper.MergeFilters(_report.Filters, _report.ViewFilters);
			// Only an ActiveProcessComponent takes the ProcessComponent overload; any other
			// component type uses the plain Component overload.
			_gridData = _component.ComponentAppearance.ComponentType == EComponentType.ActiveProcessComponent 
				? new GridData(_sessionDocuments, _project, filters, _userProperties, (ProcessComponent)_component, _affectedDriverGroups, _parentIds) 
				: new GridData(_sessionDocuments, _project, filters, _userProperties, _component, _affectedDriverGroups, _parentIds);
			return DrawGrid(_gridData, out componentY2);
		}

		#endregion Public Methods

		#region Private Methods

		private Page DrawGrid(GridData gridData, out double componentY2)
		{
			// Defaults to the component rectangle's bottom; DrawTable overwrites it with the
			// bottom of the last finished table chunk.
			componentY2 = _componentRect.Bottom;

			// Caption widths must be set before CreateTable, because CreateColumns copies them
			// into the table's column list.
			gridData.SetColumnsWidth(_componentRect.Width);

			var table = CreateTable(gridData);
			return DrawTable(table, ref componentY2);
		}

		/// <summary>
		/// Table.Draw yields a chunk per layout pass. When a chunk is unfinished and
		/// PrintAllRecords is on, the table continues on the next page over that page's full
		/// content height. Otherwise componentY2 is set to the chunk's bottom, so without
		/// PrintAllRecords the table stops at the component rectangle. Returns the page the table
		/// ended on.
		/// </summary>
		private Page DrawTable(Ixbedor.Insight.Pdf.Table table, ref double componentY2)
		{
			using (TimeTracker.StartOperation())
			{
				var gridAppearance = _component.GenericComponentAppearance<GridAppearance>();
				var rect = GetTableRect(_page, gridAppearance);

				var page = _page;
				// Makes the component's page current, so that GetNextPage below steps forward from
				// it.
				_document.Pages.SetCurrent(page.Index);
				foreach (var tableInfo in table.Draw(rect, false))
				{
					if (!tableInfo.IsFinished && gridAppearance.GridPrintSettings.PrintAllRecords)
					{
						// Reuses a page that already follows the current one, and creates a new
						// page only when there is none.
						page = _document.Pages.GetNextPage() ?? _pdfGenerator.CreatePage();
						var pageRect = _pdfGenerator.GetPageRect(page);
						rect.Y = pageRect.Y;
						rect.Height = pageRect.Height;
						table.Continue(rect);
					}
					else
					{
						componentY2 = tableInfo.Bound.Bottom;
					}
				}

				return page;
			}
		}

		/// <summary>
		/// With PrintAllRecords the table may grow to the page bottom; for example, a page rect of
		/// Y 40 and Height 700 gives a bottom of 740, so a component at Y 300 gets height 440.
		/// Without it, the component's own height is kept.
		/// </summary>
		private Rect GetTableRect(Page page, GridAppearance gridAppearance)
		{
			var rect = _pdfGenerator.GetPageRect(page);

			var pageBottom = rect.Height + rect.Y;

			var tableRect = _componentRect;
			tableRect.Height = gridAppearance.GridPrintSettings.PrintAllRecords
				? pageBottom - _componentRect.Y
				: _componentRect.Height;
			return tableRect;
		}

		/// <summary>
		/// Columns are set before the header and rows are built, because both are laid out against
		/// those column widths.
		/// </summary>
		private Ixbedor.Insight.Pdf.Table CreateTable(GridData gridData)
		{
			using (TimeTracker.StartOperation())
			{
				var table = _page.Graphics.CreateTable();
				if (PrintSettings.PrintCellBorders)
				{
					table.Border = new Border(1, BorderColor);
				}
				table.CellPadding = 3;

				var columns = new List<double>();
				// Only leaf caption cells produce columns, in depth-first left-to-right order.
				CreateColumns(gridData.AllCaptionCells, columns);

				table.Columns = columns;

				table.ShowLines = GridAppearance.GridLines;
				if (GridAppearance.ShowHeaders)
				{
					CreateHeader(gridData.AllCaptionCells, table);
				}

				CreateRows(gridData, table);

				return table;
			}
		}

		private GridPrintSettings PrintSettings => GridAppearance.GridPrintSettings;
		private GridAppearance GridAppearance => _component.GenericComponentAppearance<GridAppearance>();

		/// <summary>
		/// A null result is not cached, so an empty style name or a style missing from the theme is
		/// looked up again on each access.
		/// </summary>
		private TextStyle ComponentStyle => _componentStyle ?? (_componentStyle = string.IsNullOrEmpty(GridAppearance?.ComponentStyleName)
					? null
					: _sessionDocuments.Theme.GetCurrentOrDefaultStyle(GridAppearance.ComponentStyleName, string.Empty, (TextStyle) null));

		private void CreateRows(GridData gridData, Ixbedor.Insight.Pdf.Table table)
		{
			for (var rowIndex = 0; rowIndex < gridData.Rows.Count; rowIndex++)
			{
				var gridRow = gridData.Rows[rowIndex];
				GetRow(gridData, table, gridRow, rowIndex);
			}
		}

		/// <summary>
		/// Builds one table row. If the grid has a dimension column, it is added first, labelled
		/// with TotalName for totals or rows without dimension values, otherwise with the last
		/// dimension value, and indented by depth. Each non-null grid cell then adds one cell:
		/// image bytes become a picture, spark and bullet series become a lazily drawn chart, and
		/// anything else becomes text or an icon.
		/// </summary>
		private Ixbedor.Insight.Pdf.Row GetRow(GridData gridData, Ixbedor.Insight.Pdf.Table table, GridRow gridRow, int rowIndex)
		{
			var row = CreateRow(table);
			// The row index is zero-based, so the second, fourth and later even-numbered rows
			// count as odd for alternate-row shading.
			var odd = rowIndex % 2 == 1;
			if (gridData.HasDimensionColumn())
			{
				var textDefinition = TextDataProvider.GetTextDefinition(gridRow.DimensionValues.Count == 0 || gridRow.IsTotal
					? gridData.GridAppearance.TotalName
					: gridRow.DimensionValues.Last().Value);
				if (textDefinition.Address != null)
				{
					row.Cells.Add(
						GetScopeCellValue(gridRow, textDefinition.Label),
						textDefinition.Address, 1, GetStyle(gridRow, null, odd));
				}
				else
				{
					row.Cells.Add(GetScopeCellValue(gridRow, textDefinition.Label),
						1, GetStyle(gridRow, null, odd));
				}
			}

			// ToDictionary throws if two series share a SeriesId; cells whose SeriesId is not
			// found get a null series.
			var metricSeriesDict =
				_component.DataDefinition.Series.ToDictionary(metricSeries => metricSeries.SeriesId);

			for (var i = 0; i < gridRow.Cells.Length; i++)
			{
				var gridCell = gridRow.Cells[i];
				if (gridCell != null)
				{
					var series = metricSeriesDict.GetValueOrDefault(gridCell.SeriesId);
					var style = GetStyle(gridRow, gridCell, odd);
					var imageData = GetImageData(gridCell, series);
					if (imageData != null)
					{
						using (var image = Image.FromStream(new MemoryStream(imageData)))
						{
							row.Cells.Add(image, style);
						}
						continue;
					}

					if (series is MetricSeries 
						&& (series.DataDefinition.CellType == ECellType.Bullet || series.DataDefinition.CellType == ECellType.Spark))
					{
						// Chart images need an opaque background, so a transparent result is
						// replaced with white.
						var backgroundColor = GetBackgroundColor(gridRow, gridCell.GridCellStyle, odd, PrintSettings);
						if (backgroundColor == Colors.Transparent)
						{
							backgroundColor = ColorConverter.GetColor("#FFFFFFFF");
						}

						
						Func<double, Image> cellImage = null;
						if (series.DataDefinition.CellType == ECellType.Spark && gridCell.SparkInterval != null)
						{
							// The for-loop variable i is a single variable shared by every
							// iteration, so it is copied; otherwise each callback would see i's
							// final value.
							var cellIndex = i;
							cellImage = height => GetSpark(gridCell, gridRow.DimensionValues, cellIndex, height, series, backgroundColor);
						}
						else if (series.DataDefinition.CellType == ECellType.Bullet)
						{
							var cellIndex = i;
							cellImage = height => GetBullet(gridRow, gridCell, cellIndex, height, series, backgroundColor);
						}

						// A spark cell without a SparkInterval still takes a blank cell so the
						// columns stay aligned.
						if (cellImage == null)
						{
							row.Cells.Add(" ", 1, style);
							continue;
						}
						row.Cells.Add(cellImage, style);
						continue;
					}
					AddTextOrTextIcon(gridCell, row, style);
				}
			}

			return row;
		}

		/// <summary>
		/// Empty values become a single space. The icon is loaded from the Resources folder next to
		/// the assembly as Icon plus ".png", and is used only when Icon is neither empty nor "None"
		/// and the file exists. IconOnly centres the icon without text; otherwise the icon sits
		/// left of the text. Without an icon, text that TextDataProvider recognises as a URL
		/// becomes a link.
		/// </summary>
		private static void AddTextOrTextIcon(GridCell gridCell, Ixbedor.Insight.Pdf.Row row, TableStyle cellStyle)
		{
			var cellText = string.IsNullOrEmpty(gridCell.Value)
				? " "
				: gridCell.Value;
			var filePath = Path.Combine(FileDataProvider.GetCurrentAssemblyPath(), "Resources", gridCell.Icon + ".png");

			if ((gridCell.Icon.DefaultIfEmpty("None") != "None") && File.Exists(filePath))
			{
				var icon = new Bitmap(filePath);
				var iconAlignment = gridCell.IconOnly 
					? PictureAlignment.Center 
					: PictureAlignment.Left;
				
				var iconText = gridCell.IconOnly ? String.Empty : cellText;

				row.Cells.Add(icon, 16, iconAlignment, SizeMode.Centered, iconText, true, 1, cellStyle);
			}
			else
			{
				var textDefinition = TextDataProvider.GetTextDefinition(cellText);
				if (textDefinition.IsUrl)
				{
					row.Cells.Add(textDefinition.Label, textDefinition.Address, 1, cellStyle);
				}
				else
				{
					row.Cells.Add(textDefinition.Label, 1, cellStyle);
				}
			}
		}

		/// <summary>
		/// Returns the raw bytes only when the source field is declared as an image type; byte
		/// arrays from other fields are rendered as text.
		/// </summary>
		private byte[] GetImageData(GridCell gridCell, BaseSeries series)
		{
			if (gridCell.RawValue is byte[] data && GetFieldType(series) == ETypeKind.Image)
			{
				return data;
			}

			return null;
		}

		/// <summary>
		/// Returns null when the series has no field reference, the document cannot be loaded, or
		/// the document is not an IDBMappingDocument.
		/// </summary>
		private ETypeKind? GetFieldType(BaseSeries series)
		{
			var fieldRef = GetFieldRef(series);
			if (fieldRef != null && _project.Work.TryLoadDocument(fieldRef.Item1, out var document))
			{
				var record = document as IDBMappingDocument;
				return record?.FieldType(fieldRef.Item2);
			}

			return null;
		}

		/// <summary>
		/// A translation-table series points to its table and attribute, and a record series points
		/// to its record and field path; any other series returns null.
		/// </summary>
		private Tuple<IDocumentReference, string> GetFieldRef(BaseSeries series)
		{
			if (series is TTSeries ttSeries)
			{
				return Tuple.Create((IDocumentReference)ttSeries.TranslationTable, ttSeries.TTAttributeName);
			}
			if (series is RecordSeries recordSeries)
			{
				return Tuple.Create((IDocumentReference)recordSeries.Record, recordSeries.FieldPath);
			}

			return null;
		}

		/// <summary>
		/// Indents four spaces per dimension level beyond the first; three dimension values give
		/// eight spaces. With zero or one value the loop does not run.
		/// </summary>
		public string GetScopeCellValue(GridRow row, string value)
		{
			var builder = new StringBuilder();

			for (int i = 0; i < (row.DimensionValues.Count - 1); i++)
			{
				builder.Append("    ");
			}

			builder.Append(value);

			return builder.ToString();
		}

		/// <summary>
		/// Height is at least the configured bullet height, and width comes from the caption cell,
		/// falling back to 100. Values are passed in a fixed order: actual, target, good, poor,
		/// satisfactory. Any exception is logged and null is returned.
		/// </summary>
		private Image GetBullet(GridRow gridRow, GridCell cell, int cellIndex, double height, BaseSeries metricSeries, Color backgroundColor)
		{
			try
			{
				height = Math.Max(metricSeries.DataDefinition.BulletSettings.Height, height);

				var captionCell = _gridData.GetCaptionCell(cellIndex);
				var width = captionCell != null 
					? captionCell.Width 
					: 100.0;
				
				var bulletValues = new List<double>();

				bulletValues.Add(ConvertRawResult(cell.RawValue));
				bulletValues.Add(GetBulletSeriesValue(metricSeries.DataDefinition.BulletSettings.TargetSeries, gridRow));
				bulletValues.Add(GetBulletSeriesValue(metricSeries.DataDefinition.BulletSettings.GoodSeries, gridRow));
				bulletValues.Add(GetBulletSeriesValue(metricSeries.DataDefinition.BulletSettings.PoorSeries, gridRow));
				bulletValues.Add(GetBulletSeriesValue(metricSeries.DataDefinition.BulletSettings.SatisfactorySeries, gridRow));

				return _pdfGenerator.GetGridChart(_parentIds, _component.Id, metricSeries.SeriesId, bulletValues.ToArray(), width, height, backgroundColor);
			}
			catch (Exception ex)
			{
				Logger.Error("Could not print bullet", ex);
				return null;
			}
		}

		/// <summary>
		/// Constant settings return their value. Series settings use the series' position in the
		/// component's Series list as an index into the row's AllCells, so that list and the cell
		/// order must match. Anything unresolved yields 0.
		/// </summary>
		private double GetBulletSeriesValue(BulletSeriesSettings bulletSeriesSettings, GridRow gridRow)
		{
			if (bulletSeriesSettings.ValueType == EValueType.Constant)
			{
				return bulletSeriesSettings.Value;
			}
			else if (bulletSeriesSettings.ValueType == EValueType.Series)
			{
				var seriesIndex = _component.DataDefinition.Series.IndexOf(
					item => item.SeriesId == bulletSeriesSettings.SeriesId);

				if (seriesIndex != -1 && gridRow.AllCells.Count() > seriesIndex)
				{
					return ConvertRawResult(gridRow.AllCells[seriesIndex].RawResult);
				}
			}

			return 0.0;
		}

		private double ConvertRawResult(object result)
		{
			if (result != null)
			{
				return Convert.ToDouble(result);
			}

			return 0.0;
		}

		/// <summary>
		/// Builds a temporary component holding a deep clone of the series, so the report's own
		/// series is not changed. The row's dimension path becomes filtered drill-downs, with the
		/// spark's drill-down placed first. Data is then queried over the cell's interval, and the
		/// first cell of each returned row becomes one spark point.
		/// </summary>
		private Image GetSpark(GridCell cell, List<CellData> dimensionValues, int cellIndex, double height,
			BaseSeries metricSeries, Color backgroundColor)
		{
			try
			{
				var interval = cell.SparkInterval;
				var drillDownId = cell.SparkDrilldownId;

				var component = new Component();
				metricSeries = metricSeries.DeepClone();
				metricSeries.DataDefinition.AbsentValuesFillType = EAbsentValuesFillType.SeriesIntermediateIntervals;
				component.DataDefinition.ShowAllTimeIntervals = EShowAllTimeIntervals.NonEmpty;
				component.DataDefinition.Series.Add(metricSeries);

				BaseDrillDown currentDrillDown = null;
				// Pairs each of the row's dimension values with the drill-down at the same level
				// in _gridData.RowsDrillDowns, and turns each dimension level into a drill-down
				// filtered to that single value.
				for (var rowIndex = 0; rowIndex < dimensionValues.Count; rowIndex++)
				{
					var id = dimensionValues[rowIndex].Id;
					var drillDown = _gridData.RowsDrillDowns[rowIndex];
					if (drillDown is DimensionDrillDown)
					{
						var drillDownWithFilter = new DimensionDrillDown
						{
							DimensionId = drillDown.Id,
							InUse = true
						};
						drillDownWithFilter.DimensionFilterValues.Add(new DimensionFilterValue(id));
						component.DataDefinition.DrillDowns.Add(drillDownWithFilter);

						if (drillDownId == drillDown.Id)
						{
							currentDrillDown = drillDownWithFilter;
						}
					}
				}

				// If the spark's drill-down is one of the row levels, its entry is removed here so
				// the Insert below moves it to the front. Otherwise a clone is taken from the grid
				// component's definition, with ChartDimensionId set.
				if (currentDrillDown != null)
				{
					component.DataDefinition.DrillDowns.Remove(currentDrillDown);
				}
				else
				{
					var component1 = _component.DataDefinition.FindDrillDown(drillDownId);
					if (component1 != null)
					{
						currentDrillDown = component1.DeepClone();
						currentDrillDown.InUse = true;
						currentDrillDown.ChartDimensionId = "Dimension1";
					}
				}

				component.DataDefinition.DrillDowns.Insert(0, currentDrillDown);

				component.DataDefinition.TimeSettings.ChartDateType = EChartDateType.Start;
				component.DataDefinition.TimeSettings.Interval = interval.MakeCopy();
				component.Appearances = new BaseComponentAppearance[1];
				component.ComponentAppearance = new SparkLineAppearance();
				component.GenericComponentAppearance<SparkLineAppearance>().SparkSettings =
					metricSeries.DataDefinition.SparkSettings;

				var width = _gridData.GetCaptionCell(cellIndex)?.Width ?? 100.0;

				var dataRequestConfiguration = RequestConfigurationHelper.GetDataRequestConfiguration(component);
				// Whether the time filter applies follows the cell's own setting.
				dataRequestConfiguration.ApplyTimeFilter = cell.ApplyTimeInterval;
				var filters = new List<GroupFilter>();
				// Without a report the spark is queried with an empty filter list, though driver
				// groups and parent ids still apply.
				if (_report != null)
				{
					filters = FiltrationHelper.MergeFilters(_report.Filters, _report.ViewFilters);
				}
				
				FiltrationHelper.ApplyFilters(filters, component, dataRequestConfiguration,
					_affectedDriverGroups, new List<Guid>(_parentIds), _driverGroups);

				// One value per returned data row; a row with no cells contributes 0.
				var sparkValues = CommonDataProvider.GetData(_sessionDocuments, _project, dataRequestConfiguration, component, _userProperties).DataRows
					.Select(row => ConvertRawResult(row.Cells.Count > 0 ? row.Cells[0].RawResult : null)).ToArray();
				
				return _pdfGenerator.GetGridChart(_parentIds, _component.Id, metricSeries.SeriesId, sparkValues, width, height, backgroundColor);
			}
			catch (Exception ex)
			{
				Logger.Error("Could not print spark", ex);
				return null;
			}
		}

		/// <summary>
		/// Every row starts from a Times Roman 11 black style; the individual cells supply their
		/// own TableStyle.
		/// </summary>
		private Ixbedor.Insight.Pdf.Row CreateRow(Ixbedor.Insight.Pdf.Table table)
		{
			return table.Rows.NewRow(new TableStyle(new PdfFont("TimesRoman"), 11, System.Windows.Media.Colors.Black));
		}

		#region Header

		/// <summary>
		/// Walks the caption tree level by level, adding one header row per level. On the first
		/// row, each cell spans as many rows as its chain of spanned cells. For example, caption A
		/// whose only child B has an empty value spans two rows, and on the second row B becomes a
		/// fake placeholder of B's ColSpan instead of a new cell.
		/// </summary>
		private void CreateHeader(List<GridCell> firstRowCell, Ixbedor.Insight.Pdf.Table table)
		{
			var children = firstRowCell;
			while (children.Count > 0)
			{
				var row = CreateRow(table);
				row.Header = true;

				var nextChildren = new List<GridCell>();
				foreach (var cell in children)
				{
					var value = GetValue(cell);
					if (row.Index > 0 && isSpanedCell(firstRowCell, cell))
					{
						row.Cells.AddFake(cell.ColSpan);
					}
					else
					{
						var rowHeight = row.Index == 0 ? GetSpanedCells(cell).Count() : 1;
						var style = GetStyle(null, cell);
						row.Cells.Add(value, cell.ColSpan, rowHeight, style);
					}

					nextChildren.AddRange(cell.Children);
				}
				children = nextChildren;
			}
		}

		/// <summary>
		/// Only chains starting at top-level captions are checked, so spanning is recognised only
		/// for cells beneath a first-row caption.
		/// </summary>
		private bool isSpanedCell(List<GridCell> firstRowCell, GridCell captionCell)
		{
			return firstRowCell.SelectMany(GetSpanedCells)
				.Any(cell => cell == captionCell);
		}

		/// <summary>
		/// Returns the first non-empty value down the spanned chain, or null when every value in
		/// the chain is empty.
		/// </summary>
		private string GetValue(GridCell cell)
		{
			return GetSpanedCells(cell)
				.SkipWhile(gridCell => string.IsNullOrEmpty(gridCell.Value))
				.FirstOrDefault()
				?.Value;
		}

		/// <summary>
		/// Yields the cell, then follows the chain through children that are the only child and
		/// either have an empty value or repeat the parent's Id.
		/// </summary>
		private IEnumerable<GridCell> GetSpanedCells(GridCell cell)
		{
			yield return cell;
			var children = cell.Children;
			while (children.Count == 1 && (string.IsNullOrEmpty(children[0].Value) || children[0].Id == cell.Id))
			{
				yield return children[0];
				children = children[0].Children;
			}
		}

		/// <summary>
		/// Recursion adds only leaf widths, giving one column per leaf caption.
		/// </summary>
		private void CreateColumns(IEnumerable<GridCell> captionCells, List<double> table)
		{
			foreach (var cell in captionCells)
			{
				if (cell.Children.Count > 0)
				{
					CreateColumns(cell.Children, table);
				}
				else
				{
					table.Add(cell.Width);
				}
			}
		}

		#endregion

		#region Style

		/// <summary>
		/// Header cells pass a null row, and dimension-column cells pass a null cell and fall back
		/// to the row's ScopeCellStyle. A null odd flag disables alternate-row shading.
		/// </summary>
		private TableStyle GetStyle(GridRow row, GridCell cell, bool? odd = null)
		{
			var printSettings = _component.GenericComponentAppearance<GridAppearance>().GridPrintSettings; 
			var scopeCellStyle = cell?.GridCellStyle ?? row.ScopeCellStyle;

			var fontStyle = GetFontStyle(scopeCellStyle);
			var font = TextDataProvider
				.GetPDFFont(scopeCellStyle.TextStyle.Font.FontFamily, fontStyle);

			var textColor = GetTextColor(cell, row, scopeCellStyle);
			var textAlignment = GetTextAlignment(scopeCellStyle);
			var backColor = GetBgColor(row, scopeCellStyle, odd, printSettings, ComponentStyle);

			// The key combines the resolved colours with the text style and border width, so cells
			// that differ only by inherited colours still get distinct cached styles.
			var newStyle = new GridCellStyle(scopeCellStyle.TextStyle, backColor, textColor, scopeCellStyle.BorderWidth);
			return _styles.GetOrAdd(newStyle, cellStyle =>
			{
				var textPdfColor = string.IsNullOrEmpty(textColor)
					? System.Windows.Media.Colors.Transparent
					: ColorConverter.GetColor(textColor);
				
				var backColorPdf = string.IsNullOrEmpty(backColor)
					? System.Windows.Media.Colors.Transparent
					: ColorConverter.GetColor(backColor);

				// A cell border appears only when cell borders are printed and the style's width
				// is positive.
				var border = printSettings.PrintCellBorders && cellStyle.BorderWidth > 0
					? new Border(cellStyle.BorderWidth, BorderColor)
					: null;

				return new TableStyle(font, cellStyle.TextStyle.Font.FontSize, textPdfColor)
				{
					TextAlign = textAlignment,
					VerticalAlignment = VerticalAlignment.Center,
					BackColor = backColorPdf,
					Underline = scopeCellStyle.TextStyle.Font.Underline,
					Border = border
				};
			});
		}

		private static FontStyle GetFontStyle(GridCellStyle gridCellStyle)
		{
			var fontStyle = FontStyle.Regular;
			if (gridCellStyle.TextStyle.Font.Bold)
			{
				fontStyle |= FontStyle.Bold;
			}
			if (gridCellStyle.TextStyle.Font.Italic)
			{
				fontStyle |= FontStyle.Italic;
			}
			if (gridCellStyle.TextStyle.Font.Underline)
			{
				fontStyle |= FontStyle.Underline;
			}
			return fontStyle;
		}

		/// <summary>
		/// Priority order: the cell's own colour, the style colour, the row foreground, then the
		/// font colour. Returns null when none of them is set.
		/// </summary>
		private static string GetTextColor(GridCell cell, GridRow row, GridCellStyle gridCellStyle)
		{
			return new[]
				{
					cell?.TextColor,
					gridCellStyle.Color,
					row?.Foreground,
					gridCellStyle.TextStyle.Font.Color
				}
				.FirstOrDefault(color => color.IsNotEmpty());
		}

		private static TextAlignment GetTextAlignment(GridCellStyle gridCellStyle)
		{
			switch (gridCellStyle.TextStyle.AlignType)
			{
				case EAlignType.Left:
					return TextAlignment.Left;
				case EAlignType.Center:
					return TextAlignment.Center;
				case EAlignType.Right:
					return TextAlignment.Right;
				case EAlignType.Justify:
					return TextAlignment.Justify;
				default:
					return TextAlignment.Left;
			}
		}

		/// <summary>
		/// Everything is skipped unless PrintBackground is on. Priority order: cell style
		/// background, row background, solid text-style background, non-transparent solid component
		/// background, then alternate-row shading. For example, an odd row with no other colour set
		/// and PrintRowAlteration on gets the light shade.
		/// </summary>
		private static string GetBgColor(GridRow row,
			GridCellStyle scopeCellStyle,
			bool? odd,
			GridPrintSettings printSettings,
			TextStyle componentStyle)
		{
			if (printSettings.PrintBackground)
			{
				if (!string.IsNullOrEmpty(scopeCellStyle.Background))
				{
					return scopeCellStyle.Background;
				}

				if (row?.Background != null)
				{
					return row.Background;
				}

				if (scopeCellStyle.TextStyle.Background is SolidBackground solidBackground)
				{
					return solidBackground.Color;
				}

				// A component background equal to fully transparent ARGB is skipped, so it falls
				// through to row alternation.
				if (componentStyle?.Background is SolidBackground cSolidBackground && cSolidBackground.Color != "#00000000")
				{
					return cSolidBackground.Color;
				}

				if (printSettings.PrintRowAlteration && odd.HasValue)
				{
					return odd.Value ? "#FFF9F9F9" : "#FFFFFFFF";
				}
			}
			return null;
		}

		/// <summary>
		/// Same priority chain as GetBgColor but without the component style, converted to a Color;
		/// with no colour it returns Transparent.
		/// </summary>
		private static Color GetBackgroundColor(GridRow row,
			GridCellStyle scopeCellStyle,
			bool? odd,
			GridPrintSettings printSettings)
		{
			var result = GetBgColor(row, scopeCellStyle, odd, printSettings, null);
			if (!string.IsNullOrEmpty(result))
			{
				return ColorConverter.GetColor(result);
			}
			return Colors.Transparent;
		}

		#endregion

		/// <summary>
		/// When debug logging is on, logs the start and finish of an operation and its elapsed
		/// seconds; CallerMemberName fills the name with the calling method. Otherwise it returns
		/// an empty disposable and records no timing.
		/// </summary>
		private static class TimeTracker
		{
			public static IDisposable StartOperation([CallerMemberName]string name = null)
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug($"Start <{name}>");
					var startNew = Stopwatch.StartNew();
					return Disposable.Create(() => Logger.Debug($"Finish <{name}>: elapsed - {startNew.Elapsed.TotalSeconds} sec"));
				}

				return Disposable.Empty;
			}
		}

		#endregion
	}
}
