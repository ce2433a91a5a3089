/*
 * Shared groundwork for grid exports. The constructor loads the grid data for the report filters.
 * It stores any load failure or row-limit breach in _error instead of throwing, so a subclass's
 * Generate can still write the message. Subclasses build their header rows through
 * CreateHeaders(GridData), which adds a caption column for each extra dimension and then calls the
 * per-format abstract overload. They convert cell text with GetValue, TryGetUrlValue and
 * GetHtmlEncode. Sheet names, series dimension items and record or process holders are cached per
 * instance, so they persist for the generator's lifetime.
 */
namespace WcfDataService.Code.GridComponentData
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.Exceptions;
    using IxbeDor.Insight.Common.TypeUtils;
    using IxbeDor.Insight.DataDefs.AuthenticationCore;
    using IxbeDor.Insight.DataDefs.Components;
    using IxbeDor.Insight.DataDefs.Components.Process;
    using IxbeDor.Insight.DataDefs.DataService;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataDefs.Process;
    using IxbeDor.Insight.DataDefs.Project;

    internal abstract class BaseExcelGenerator : BaseReportGenerator
    {
        /// <summary>
        /// Passed to GetGridData and read by subclasses to choose between one column per dimension
        /// (flat) and indented dimension values.
        /// </summary>
        protected bool _flatExport;
        protected ProjectStorageHolder _project;
        protected CultureInfo Culture;
        /// <summary>
        /// Holds the load failure or the too-many-rows exception; null when the grid data loaded
        /// within the limit.
        /// </summary>
        protected Exception _error;

        /// <summary>
        /// Per-format header writer: receives the caption tree to lay out starting at output row
        /// deepIdx, and whether links should be exported as their text.
        /// </summary>
        protected abstract void CreateHeaders(GridData gridData, List<GridCell> captionCells, int deepIdx, bool exportUrlAsText);

        /// <summary>
        /// Cache of loaded record or process documents keyed by their id, filled by GetHtmlEncode
        /// so each document is loaded once.
        /// </summary>
        protected readonly Dictionary<Guid, IDimensionItemsHolder> DimensionHolders
            = new Dictionary<Guid, IDimensionItemsHolder>();

        /// <summary>
        /// Cache of dimension items keyed by series id; a null lookup result is stored too, so it
        /// is not recomputed.
        /// </summary>
        protected Dictionary<Guid, DimensionItem> DimensionItems
            = new Dictionary<Guid, DimensionItem>();

        protected IList<GridData> _gridsData = new List<GridData>();
        /// <summary>
        /// One-based index of the next output row; header building starts from its current value.
        /// </summary>
        protected int _rowIndex = 1;

        /// <summary>
        /// Used as a set of sheet names already handed out; the values are always null.
        /// </summary>
        private readonly Dictionary<string, string> _uniqueTitles
            = new Dictionary<string, string>();

        internal BaseExcelGenerator(ReportFiltersData reportFiltersData, bool flatExport)
            : base(reportFiltersData)
        {
            // _sessionDocuments is set by the base constructor, and the culture lookup below needs
            // its session user.
            if (_sessionDocuments == null)
            {
                throw new ArgumentNullException();
            }

            _flatExport = flatExport;
            _project = ReportFiltersData.Project;

            try
            {
                _gridsData = ReportFiltersData.GetGridData(_flatExport);

                // The limit counts rows of each grid separately and trips at equality, so a grid
                // with exactly ExportMaxNumberOfRows rows is rejected. The loaded data stays in
                // _gridsData.
                if (_gridsData.Any(data => data.Rows.Count >= Config.ExportMaxNumberOfRows))
                {
                    _error = new TooManyRowsException((int)Config.ExportMaxNumberOfRows);
                }
            }
            catch (Exception e)
            {
                _error = e;
            }

            // Set after the try block so it is available even when loading failed; GetValue parses
            // numbers with it.
            Culture = CultureInfo.CreateSpecificCulture(_sessionDocuments.Session.User.UserCultureInfo.Locale);
        }

        /// <summary>
        /// Builds the caption list for the header. With dimension names [Region, Country, City] and
        /// captions [C0, V1], the list becomes [C0, Country, City, V1]. Each inserted cell copies
        /// C0's id, style and children, so every dimension column spans the same sub-headers.
        /// </summary>
        protected void CreateHeaders(GridData gridData)
        {
            bool urlAsText = gridData.ExportUrlAsText;
            var dimensionNames = gridData.DimensionNames(_project).ToList();

            var captions = new List<GridCell>(gridData.AllCaptionCells);

            if (dimensionNames.Count > 0 && captions.Count > 0)
            {
                var cells = new List<GridCell>();
                for (var k = 1; k < dimensionNames.Count; k++)
                {
                    string name = dimensionNames[k];
                    var cell = new GridCell(captions[0].Id, name, captions[0].TextStyle, null);
                    cell.Children.AddRange(captions[0].Children);
                    cells.Add(cell);
                }

                captions.InsertRange(1, cells);
            }

            CreateHeaders(gridData, captions, _rowIndex, urlAsText);
        }

        /// <summary>
        /// Finds the view that contains the component: first the component's own ParentId, then
        /// each of parentIds in order, stopping at the first id that loads as a "View" document.
        /// Returns null when nothing loads or the loaded document is not a ViewComponent.
        /// </summary>
        protected ViewComponent GetViewComponent(Component component, Guid[] parentIds)
        {
            IIdentifiable document = null;
            if (component.ParentId != Guid.Empty && _project.Work.TryLoadDocument(
                    component.ParentId,
                    null,
                    out document,
                    "View"))
            {
                return document as ViewComponent;
            }

            if (parentIds.Any(parentId => _project.Work.TryLoadDocument(parentId, null, out document, "View")))
            {
                return document as ViewComponent;
            }

            return null;
        }

        /// <summary>
        /// Returns a sheet name that is unique within this generator and records it, so each call
        /// reserves its name.
        /// </summary>
        protected string GetUniqueSheetName(GridData gridData, GridComponentData gridComponentData, int index)
        {
            string proceedTitle = GetTitle(gridData, gridComponentData, index);

            if (string.IsNullOrWhiteSpace(proceedTitle))
            {
                proceedTitle = $"Sheet{index}";
            }

            // Replaces the characters Excel forbids in sheet names with '-'.
            proceedTitle = Regex.Replace(proceedTitle, @"['*\[\]\\/:?]", "-", RegexOptions.IgnoreCase);
            // Trimmed to 28 characters before any numeric suffix is appended.
            proceedTitle = proceedTitle.Substring(0, Math.Min(proceedTitle.Length, 28));

            // Tries suffixes until the name is free: "Sales" becomes "Sales_1", then "Sales_2";
            // "Q_" becomes "Q_1"; "My_Report" becomes "My_Report_1", because "Report" is not a
            // number.
            while (_uniqueTitles.ContainsKey(proceedTitle))
            {
                int lastSpace = proceedTitle.LastIndexOf('_');
                if (lastSpace == -1)
                {
                    proceedTitle += "_1";
                }
                else if (lastSpace == proceedTitle.Length - 1)
                {
                    proceedTitle += "1";
                }
                else if (!uint.TryParse(proceedTitle.Substring(lastSpace + 1), out var number))
                {
                    proceedTitle += "_1";
                }
                else
                {
                    proceedTitle = proceedTitle.Substring(0, lastSpace + 1) + ++number;
                }
            }

            var uniqueTitle = proceedTitle;
            _uniqueTitles.Add(uniqueTitle, null);
            return uniqueTitle;
        }

        /// <summary>
        /// A row with no dimension values is treated as the grand total even when IsTotal is false.
        /// </summary>
        protected bool IsTotal(GridRow gridRow)
        {
            return gridRow.DimensionValues.Count == 0 || gridRow.IsTotal;
        }

        /// <summary>
        /// Gives the label for a total row: the grid's TotalName for the grand total, or the first
        /// dimension value's Id for a flagged subtotal. Returns null for ordinary rows.
        /// </summary>
        protected string GetTotalName(GridRow gridRow, GridData gridData)
        {
            if (gridRow == null)
            {
                throw new ArgumentNullException(nameof(gridRow));
            }

            if (gridData == null)
            {
                throw new ArgumentNullException(nameof(gridData));
            }

            if (gridRow.DimensionValues.Count == 0)
            {
                return gridData.GridAppearance.TotalName;
            }

            return gridRow.IsTotal ? gridRow.DimensionValues.First().Id : null;
        }

        /// <summary>
        /// Picks a sheet title in this order: the grid's own title, then the view name with the
        /// index appended, then the enclosing view's name with the index appended. Returns null
        /// when none applies, and GetUniqueSheetName then falls back to "Sheet{index}".
        /// </summary>
        protected string GetTitle(GridData gridData, GridComponentData gridComponentData, int index)
        {
            string title;
            if (!string.IsNullOrWhiteSpace(gridData.Title))
            {
                title = gridData.Title;
            }
            else if (!string.IsNullOrWhiteSpace(gridComponentData.ViewName))
            {
                title = $"{gridComponentData.ViewName}{index}";
            }
            else
            {
                Component component = gridData.Component;
                // The component's own id is excluded so the search does not find the grid itself.
                Guid[] parentIds = gridComponentData.ParentIds
                    .Where(parentId => parentId != component.Id).ToArray();

                ViewComponent parent = GetViewComponent(component, parentIds);
                title = parent != null ? $"{parent.Name}{index}" : null;
            }

            return title;
        }

        /// <summary>
        /// Classifies a cell for export. Strings, non-numeric values and translated numeric values
        /// return valueStr as type String. Otherwise the displayed text is tested under Culture as
        /// a plain number, then with the percent symbol removed, then as currency, and finally the
        /// series format name is checked. On the first match the type becomes Number, or Currency
        /// when formattedExcel is set, and the text is replaced by the raw value's default
        /// formatting. For example, "45 %" fails the first parse, and after "%" is stripped it
        /// parses, so it becomes a Number.
        /// </summary>
        protected string GetValue(object rawValue, string valueStr, out CellType type, bool formattedExcel = false, BaseSeries series = null, DimensionItem dimensionItem = null)
        {
            type = CellType.String;
            
            if (!(rawValue is string))
            {
                if (ExportHelper.IsNumericType(rawValue))
                {
                    // A translation table maps numbers to labels, so the displayed label is kept
                    // as text.
                    if (dimensionItem?.TranslationTable != null)
                    {
                        return valueStr;
                    }

                    double val;

                    NumberStyles style = NumberStyles.AllowLeadingWhite |
                                         NumberStyles.AllowTrailingWhite |
                                         NumberStyles.AllowLeadingSign |
                                         NumberStyles.AllowDecimalPoint |
                                         NumberStyles.AllowThousands |
                                         NumberStyles.AllowExponent;

                    var percentSymbol = Culture.NumberFormat.PercentSymbol;
                    var currencySymbol = Culture.NumberFormat.CurrencySymbol;
                    bool isFormatName = !string.IsNullOrEmpty(series?.Appearance.FormatName);

                    if (double.TryParse(valueStr, style, Culture, out val))
                    {
                        type = CellType.Number;
                        valueStr = ValueFormatAssistant.FormatValueByDefault(rawValue);
                    }
                    else if (valueStr.Contains(percentSymbol) && double.TryParse(
                                 valueStr.Replace(percentSymbol, string.Empty),
                                 style,
                                 Culture,
                                 out val))
                    {
                        type = CellType.Number;
                        valueStr = ValueFormatAssistant.FormatValueByDefault(rawValue);
                    }
                    else if (double.TryParse(valueStr, NumberStyles.Currency, Culture, out val) ||
                             valueStr.Contains(currencySymbol))
                    {
                        type = formattedExcel ? CellType.Currency : CellType.Number;
                        valueStr = ValueFormatAssistant.FormatValueByDefault(rawValue);
                    }
                    else if (isFormatName)
                    {
                        type = CellType.Number;
                        valueStr = ValueFormatAssistant.FormatValueByDefault(rawValue);
                    }
                }
            }

            return valueStr;
        }

        /// <summary>
        /// Counts captions at each depth of the tree in sumByLevel, which all recursive calls
        /// share. Only the top-level call (deep 0) returns the widest level. For children [A, B],
        /// where A has children [x, y, z], the levels count 2 and 3, so the result is 3. A null or
        /// empty list returns 0.
        /// </summary>
        protected static int MaxChildren(List<GridCell> captionCells, int deep, List<int> sumByLevel)
        {
            if (captionCells == null || captionCells.Count == 0)
            {
                return 0;
            }

            if (deep < sumByLevel.Count)
            {
                sumByLevel[deep] += captionCells.Count;
            }
            else
            {
                sumByLevel.Add(captionCells.Count);
            }

            captionCells.ForEach(el => MaxChildren(el.Children, deep + 1, sumByLevel));
            return deep == 0 ? sumByLevel.Max() : 0;
        }

        /// <summary>
        /// Extracts from the first anchor tag in value either the link text (urlAsText) or the href
        /// value, falling back to the link text when there is no href. For "&lt;a
        /// href='page'&gt;Go&lt;/a&gt;" it returns "Go" or "page". It returns null when value holds
        /// no anchor, and callers then keep the original text.
        /// </summary>
        public static string TryGetUrlValue(string value, bool urlAsText)
        {
            value = value.Trim();
            var regex = @"<a[\s]+([^>]+)>((?:.(?!\<\/a\>))*.)<\/a>";
            var attrInfo = @"(\S+)=[""']?((?:.(?![""']?\s+(?:\S+)=|[>""']))+.)[""']?";
            var match = Regex.Match(value, regex, RegexOptions.CultureInvariant | RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (!match.Success || match.Groups.Count != 3)
            {
                return null;
            }

            if (!urlAsText)
            {
                var attrs = Regex.Match("<a " + match.Groups[1].Value + ">",
                    attrInfo,
                    RegexOptions.CultureInvariant | RegexOptions.Singleline | RegexOptions.IgnoreCase);
                while (attrs.Success)
                {
                    var hrefFound = false;
                    // The attribute groups come in name, value order, so the group after the one
                    // equal to "href" is the link target.
                    foreach (Group attr in attrs.Groups)
                    {
                        if (hrefFound)
                        {
                            return attr.Value;
                        }

                        if (attr.Value.Equals("href", StringComparison.InvariantCultureIgnoreCase))
                        {
                            hrefFound = true;
                        }
                    }

                    attrs = attrs.NextMatch();
                }
            }

            return match.Groups[2].Value;
        }

        /// <summary>
        /// Reports whether the source field of the series is flagged HtmlEncode. Record series
        /// resolve through their record and FieldPath. Process attribute series resolve only inside
        /// a process component. Any other case returns false.
        /// </summary>
        protected bool GetHtmlEncode(Component component, Guid seriesId)
        {
            bool htmlEncode = false;
            var series = component.DataDefinition.Series.FirstOrDefault(el => el.SeriesId == seriesId);

            IDimensionItemsHolder holder = null;
            string fieldPath = null;
            if (series is RecordSeries recordSeries)
            {
                var record = recordSeries.Record;
                fieldPath = recordSeries.FieldPath;
                if (!DimensionHolders.TryGetValue(record.Id, out holder))
                {
                    holder = _project.Work.LoadDocument(record);
                    DimensionHolders[record.Id] = holder;
                }
            }

            if (series is ProcessAttributeSeries processSeries && component is ProcessComponent processComp)
            {
                var process = processComp.Process;
                fieldPath = processSeries.AttributePath;
                if (!DimensionHolders.TryGetValue(process.Id, out holder))
                {
                    holder = _project.Work.LoadDocument(process);
                    DimensionHolders[process.Id] = holder;
                }
            }

            if (holder != null && !string.IsNullOrEmpty(fieldPath))
            {
                var item = holder.Items.FirstOrDefault(i => i.Id == fieldPath);
                if (item != null)
                {
                    htmlEncode = item.HtmlEncode;
                }
            }

            return htmlEncode;
        }
        
        /// <summary>
        /// Returns the series' dimension item, computing it on first use and caching it in
        /// DimensionItems.
        /// </summary>
        protected DimensionItem GetDimensionItem(BaseSeries series, GridData gridData)
        {
            if (series == null)
            {
                return null;
            }

            if (!DimensionItems.TryGetValue(series.SeriesId, out var item))
            {
                DimensionItems[series.SeriesId] = item = gridData.GetDimensionItem(series);
            }

            return item;
        }

        #region CellType enum

        protected enum CellType
        {
            String,
            Number,
            Currency
        }

        #endregion
    }
}
