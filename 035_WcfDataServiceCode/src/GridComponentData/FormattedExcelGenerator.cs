/*
 * Builds a styled Excel workbook with one sheet per grid and returns it as bytes. Generate handles
 * the sheets in order, and each sheet goes through three steps. CreateTitles writes the title, the
 * date range and any filter rows, and sets _startTableRow. The header pass then writes the caption
 * tree below the titles with merged cells, and CreateDataRows adds one spreadsheet row per grid
 * row. These steps share the row cursor _rowIndex and the per-sheet _startDeep, so they must run
 * in that order, while CreateCellFormat and CreateFormatData turn series formats and text styles
 * into format ids registered on the shared ExcelDocument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using WcfDataService.Code.Excel;
using WcfDataService.Code.InsightService;

namespace WcfDataService.Code.GridComponentData
{
    /// <summary>
    /// Note:
    /// Contains only the code related to Excel generation.
    /// Do not mix any non Excel related functionality or mix two code paths into single method.
    /// </summary>
    internal class FormattedExcelGenerator : BaseExcelGenerator
    {
        /// <summary>
        /// First spreadsheet row of the table, in the row numbers AddCell takes. Generate resets it
        /// for each sheet and CreateTitles sets it to 4, plus one per shown filter, plus 3. With no
        /// filters that gives 7.
        /// </summary>
        private int _startTableRow = 7;
        /// <summary>
        /// Depth of the first header row seen, set once on the first non-empty CreateHeaders call;
        /// -1 means not yet set. It is reset for each sheet.
        /// </summary>
        private int _startDeep = -1;
        /// <summary>
        /// Format ids made once by CreateCommonFormats: a bold normal-font style for the date range
        /// line, and a plain style for filter rows.
        /// </summary>
        private static uint _dateRangeFormatId;
        private static uint _dataFormatId;
        private ExcelDocument _excel;
        /// <summary>
        /// Thin border that every header and data format registered by CreateCellFormat uses.
        /// </summary>
        private uint _commonBorderId;
        private IList<GridComponentData> _componentsData; // contains extra parameters explicit for Excel

        internal FormattedExcelGenerator(IList<GridComponentData> componentsData, SessionDocuments sessionDocuments,
                                         ProjectStorageHolder project, LoginDataMap userProperties, bool flatExport)
            : base(componentsData, sessionDocuments, project, userProperties, flatExport)
        {
            // Generate reads this list by the same index as _gridsData, so both lists must line up
            // entry for entry.
            _componentsData = componentsData;
        }

        /// <summary>
        /// Writes each grid to its own sheet in list order, then closes the document and copies the
        /// resulting stream into a byte array.
        /// </summary>
        internal override byte[] Generate()
        {
            byte[] buffer;
            _excel = new ExcelDocument();
            CreateCommonFormats();
            for (int i = 0; i < _gridsData.Count; i++)
            {
                GridData gridData = _gridsData[i];

                // AddCell takes no sheet argument, so the current sheet is chosen before any cell
                // is written.
                _excel.CurrentSheetIndex = i;
                _excel.SetSheetName(i, GetUniqueSheetName(gridData.Title, _viewNames[i]));

                // Per-sheet reset: setting _startDeep to -1 lets the first header row of this
                // sheet become the top depth again.
                _startTableRow = 0;
                _startDeep = -1;
                CreateTitles(gridData, _componentsData[i]);

                // Headers start at the row CreateTitles left. The header pass raises _rowIndex to
                // the deepest header row, and CreateDataRows counts on from there.
                _rowIndex = _startTableRow;
                var sheetViewExportUrlAsText = gridData.ExportUrlAsText;

                CreateHeaders(gridData);
                CreateDataRows(gridData);
            }
            Stream stream = _excel.Close();
            var reader = new BinaryReader(stream);
            // Rewind before reading, since ReadBytes reads from the current position; it then
            // reads the stream's whole Length in one call.
            stream.Position = 0;
            buffer = reader.ReadBytes((Int32) stream.Length);
            return buffer;
        }

        /// <summary>
        /// Writes the grid title on row 2 and "From - To" on row 4. When the grid's print settings
        /// show filters, it also writes one row for each non-time dimension filter that has values,
        /// from row 5 down. For example, two such filters take rows 5 and 6 and leave
        /// _startTableRow at 6 + 3 = 9.
        /// </summary>
        private void CreateTitles(GridData gridData, GridComponentData gridComponentData)
        {
            var titleFormatData = CreateFormatData(false, gridData.TitleStyle);
            uint titleStyleId = _excel.AddCellFormat(titleFormatData, string.Empty, 0);

            string title = gridData.Title;
            string dateRangeTitle = string.Format("{0} - {1}", gridData.TimeInterval.From, gridData.TimeInterval.To);

            _excel.AddCell(2, title, CellValues.String, titleStyleId);

            _excel.AddCell(4, dateRangeTitle, CellValues.String, _dateRangeFormatId);

            _startTableRow = 4;

            if (gridComponentData.GridAppearance.GridPrintSettings.ShowFilters)
            {
                foreach (var groupFilter in gridComponentData.Filters)
                {
                    foreach (DimensionFilterValues dimValue in groupFilter.DimensionValues)
                    {
                        if (!dimValue.IsTimeFilter && dimValue.Values.Count > 0)
                        {
                            // The pre-increment moves to the next row before its first cell. The
                            // second AddCell on the same row puts the value text beside the
                            // dimension id.
                            _excel.AddCell(++_startTableRow, dimValue.DimensionId, CellValues.String, _dataFormatId);
                            _excel.AddCell(_startTableRow, dimValue.ToStringRepresentation(), CellValues.String, _dataFormatId);
                        }
                    }
                }
            }
            // Leaves two empty rows before the table; for example, a last filter on row 6 puts the
            // table at row 9.
            _startTableRow += 3;
        }

        /// <summary>
        /// Writes one header row per depth of the caption tree, using deepIdx as the row number,
        /// and recurses into children on the next row. Each caption is repeated over
        /// maxChildrenCount consecutive columns (at least one) and merged across them. A top-level
        /// caption that spans one column is merged downward instead. An empty caption list ends the
        /// recursion.
        /// </summary>
        protected override void CreateHeaders(GridData gridData, List<GridCell> captionCells, int deepIdx, bool exportUrlAsText)
        {
            if (captionCells.Count == 0)
            {
                return;
            }
            // Only the first non-empty call sets _startDeep, so it keeps the top header row for
            // the vertical merge below.
            if (_startDeep == -1)
            {
                _startDeep = deepIdx;
            }
            foreach (var captionCell in captionCells)
            {
                var mergedCellIndexes = new List<int>();
                var maxChildrenCount = MaxChildren(captionCell.Children, 0, mergedCellIndexes);

                var mergedCellRefs = new List<int>();

                // One past the row's current cell count, which is the position the next AddCell on
                // this row fills. It is kept for MergeCells.
                var rowIndex = _excel.CellCount(deepIdx) + 1;
                mergedCellRefs.Add(rowIndex);

                bool _, textIntervalFormat;
                var numberFormatId = CreateCellFormat(gridData.Component, captionCell, out _, out textIntervalFormat);

                var cellRef = _excel.AddCell(deepIdx, captionCell.Value, CellValues.String, numberFormatId);

                // Repeats the caption so a parent spans as many columns as MaxChildren reports.
                // For example, a count of 3 writes it three times and merges columns c to c+2.
                for (int i = 1; i < maxChildrenCount; i++)
                {
                    rowIndex = _excel.CellCount(deepIdx) + 1;
                    mergedCellRefs.Add(rowIndex);

                    cellRef = _excel.AddCell(deepIdx, captionCell.Value, CellValues.String, numberFormatId);
                }

                if (mergedCellRefs.Count > 1)
                {
                    _excel.MergeCells(mergedCellRefs[0], deepIdx, mergedCellRefs[mergedCellRefs.Count - 1], deepIdx);
                }

                CreateHeaders(gridData, captionCell.Children, deepIdx + 1, exportUrlAsText);

                // Handles a top-level caption that spans a single column and for which MaxChildren
                // recorded entries. An empty caption is filled from its first non-empty
                // descendant. The caption's column is then merged from _startDeep down by the
                // entry count; for example, _startDeep 7 with two entries merges rows 7 to 9.
                if (_startDeep == deepIdx && maxChildrenCount <= 1 && mergedCellIndexes.Count > 0)
                {
                    if (string.IsNullOrEmpty(captionCell.Value))
                    {
                        var value = GetFirstChildNonemptyValue(captionCell.Children);

                        // Writes to the caption's own cell through the reference AddCell returned,
                        // so an empty caption shows its descendant's text.
                        _excel.AddCell(deepIdx, cellRef, value, CellValues.String, numberFormatId);
                    }

                    var srow = _startDeep;
                    var erow = srow + mergedCellIndexes.Count;
                    _excel.MergeCells(mergedCellRefs[0], srow, mergedCellRefs[0], erow);
                }
            }
            // Keeps the deepest header row written so far, so data rows start just below it.
            _rowIndex = Math.Max(deepIdx, _rowIndex);

            _excel.AdjustColumnsWidth(1, captionCells.Count + 1, _startTableRow, _rowIndex);
        }

        /// <summary>
        /// Returns the first non-empty Value among these cells. Failing that, it searches each
        /// cell's children in order, depth first, and returns the first hit. A null list, an empty
        /// list or a tree with no text gives an empty string.
        /// </summary>
        private string GetFirstChildNonemptyValue(List<GridCell> gridCells)
        {
            var result = string.Empty;

            if (gridCells != null && gridCells.Count != 0)
            {
                var nonemptyCell = gridCells.FirstOrDefault(el => !string.IsNullOrEmpty(el.Value));
                if (nonemptyCell != null)
                {
                    return nonemptyCell.Value;
                }

                foreach (var item in gridCells)
                {
                    result = GetFirstChildNonemptyValue(item.Children);
                    if (!string.IsNullOrEmpty(result))
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds one spreadsheet row per grid row below the headers: dimension columns first, then
        /// one column per non-null cell. Returns at once when there are no rows, which leaves
        /// _rowIndex unchanged.
        /// </summary>
        private void CreateDataRows(GridData gridData)
        {
            var startY = _rowIndex;
            var exportUrlAsText = gridData.ExportUrlAsText;

            int columnCount = 0;
            var dimensionNames = gridData.DimensionNames().ToList();
            var currentDimensionRecord = new List<string> { string.Empty };

            if (gridData.Rows.Count == 0)
            {
                return;
            }

            foreach (var row in gridData.Rows)
            {
                var currentY = ++_rowIndex;

                // A row with no dimension values has only a scope cell. It goes in the first
                // column, and empty cells pad the other dimension columns.
                if (gridData.HasDimensionColumn())
                {
                    if (row.DimensionValues.Count == 0)
                    {
                        bool _, __;
                        var numberFormatId = CreateCellFormat(gridData.Component, row.ScopeCell, out _, out __);
                        _excel.AddCell(currentY, row.ScopeCell.Value, CellValues.String, numberFormatId);

                        for (int i = 1; i < dimensionNames.Count; i++)
                        {
                            _excel.AddCell(currentY, string.Empty, CellValues.String, numberFormatId);
                        }
                    }
                    else
                    {
                        bool isDateTimeFormat, isInterval;
                        var numberFormatId = CreateCellFormat(gridData.Component, row.ScopeCell, out isDateTimeFormat, out isInterval,
                                                              row.Background, row.Foreground);

                        // Flat export writes the full dimension path on each leaf row.
                        // currentDimensionRecord holds the scope values by depth: it is cut back
                        // to DimensionValues.Count - 1 entries and the scope value is appended.
                        // For example, with two dimensions, A at depth 1 gives [A] and the row is
                        // skipped with its cells. Then X at depth 2 gives [A, X] and writes both,
                        // and a following Y at depth 2 writes A and Y. Without flat export, the
                        // scope value goes in the column equal to its depth.
                        if (_flatExport)
                        {
                            if (currentDimensionRecord.Count >= row.DimensionValues.Count)
                                currentDimensionRecord.RemoveRange(row.DimensionValues.Count - 1, currentDimensionRecord.Count - row.DimensionValues.Count + 1);

                            currentDimensionRecord.Add(row.ScopeCell.Value);

                            if (currentDimensionRecord.Count == dimensionNames.Count)
                            {
                                for (int i = 0; i < row.DimensionValues.Count; i++)
                                {
                                    _excel.AddCell(currentY, currentDimensionRecord[i], CellValues.String, numberFormatId);
                                }
                            }
                            else
                            {
                                // Undoes the increment so the next grid row reuses this row
                                // number.
                                _rowIndex--;
                                continue;
                            }
                        }
                        else
                            _excel.AddCell(currentY, row.DimensionValues.Count, row.ScopeCell.Value, CellValues.String, numberFormatId);
                    }
                }
                // Cell columns start right after the dimension columns. Null cells are skipped
                // without taking a column.
                var xIndex = dimensionNames.Count;

                foreach (var cell in row.Cells)
                {
                    if (cell != null)
                    {
                        // The type comes from RawValue rather than Value, so a numeric raw value
                        // is written as a number.
                        var valueType = GetValueType(cell.RawValue);
                        var cellValue = cell.RawValue == null ? null : cell.RawValue.ToString();

                        // If it's a hyperlink, clean it all up
                        if (cellValue != null && valueType == CellType.String)
                        {
                            // A non-null result from TryGetUrlValue replaces the text;
                            // exportUrlAsText is passed through to it.
                            var urlValue = TryGetUrlValue(cellValue, exportUrlAsText);

                            if (urlValue != null)
                            {
                                cellValue = urlValue;
                            }
                        }

                        // The matching series supplies the format name used for interval values
                        // below. It is null when no series matches.
                        var series = gridData.Component.DataDefinition.Series.FirstOrDefault(el => el.SeriesId == cell.SeriesId);


                        var numberFormatId = CreateCellFormat(gridData.Component, cell, out bool isDateTimeFormat, out bool isInterval,
                                                              row.Background, row.Foreground);

                        EnumValue<CellValues> valueOoXmlType = GetValueType(valueType);
                        if (cell.RawValue != null)
                        {
                            // Date formats need the cell stored as a number, so the type is
                            // cleared. A DateTime becomes its OLE Automation serial in invariant
                            // culture; for example, 1900-01-01 becomes "2". Other raw types keep
                            // their text.
                            if (isDateTimeFormat)
                            {
                                valueOoXmlType = null;
                                if (cell.RawValue is DateTime dt)
                                {
                                    cellValue = dt.ToOADate().ToString(System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }

                            // Interval-format ints and doubles are written as preformatted text.
                            // The text uses the series format name, or an empty name when no
                            // series matches, and the session user's settings.
                            if (isInterval)
                            {
                                if (cell.RawValue is double || cell.RawValue is int)
                                {
                                    string format = series != null ? series.Appearance.FormatName : string.Empty;
                                    cellValue = ValueFormatAssistant.FormatObjectValue(_sessionDocuments.Formats, cell.RawValue,
                                                                                       format, _sessionDocuments.Session.User);
                                    valueOoXmlType = CellValues.String;
                                }
                            }
                        }
                        // The pre-increment puts the first cell in column dimensionNames.Count +
                        // 1.
                        _excel.AddCell(currentY, ++xIndex, cellValue, valueOoXmlType, numberFormatId);
                        columnCount = Math.Max(columnCount, xIndex);
                    }
                }
            }
            // Widths are fitted over the header rows and at most the first 15 data rows. For
            // example, startY 9 with 100 rows stops at row 24.
            var endY = Math.Min(_rowIndex, startY + 15);
            _excel.AdjustColumnsWidth(1, columnCount, _startTableRow, endY);
        }

        /// <summary>
        /// Only non-string values that IsNumericType accepts map to Number; anything else maps to
        /// String.
        /// </summary>
        private static CellType GetValueType(object rawValue)
        {
            // Inverse logic required. Text values in rare occasions come as "double" and get
            // exported as NUMBER type in reports
            var cellType = CellType.String;

            if (!(rawValue is string) && IsNumericType(rawValue))
            {
                cellType = CellType.Number;
            }
            return cellType;
        }

        /// <summary>
        /// Maps to OOXML cell types. Currency is stored as a plain number, and any other CellType
        /// throws ArgumentException.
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
        /// Registers the shared thin border and the two fixed formats. Generate calls this once per
        /// workbook before any sheet, so the ids hold for every sheet.
        /// </summary>
        private void CreateCommonFormats()
        {
            var normalFont = _excel.GetNormalFont();
            var commonBorder = ExcelDocument.CreateBorder(BorderStyleValues.Thin);
            _commonBorderId = _excel.AddBorder(commonBorder);

            var defaultFormat = new FormatData();
            var dateRangeTitleFormat = new FormatData
                                    {
                FontSize = (double)normalFont.FontSize.Val,
                FontFamily = (string)normalFont.FontName.Val,
                IsBold = true
            };

            // Uses border id 0 rather than _commonBorderId, unlike the grid cell formats.
            _dataFormatId = _excel.AddCellFormat(defaultFormat, string.Empty, 0);
            _dateRangeFormatId = _excel.AddCellFormat(dateRangeTitleFormat, string.Empty, 0);
        }

        /// <summary>
        /// Chooses the number format from the cell's series and registers a cell format that
        /// combines it with the text style, colors and common border. Record roll-up series use
        /// "Number, no decimal". A name found among the session formats gives that format's
        /// StringFormat and interval flag. Otherwise "Date", "Date, with time" and "Full" map to
        /// fixed Excel date codes and set isDateTimeFormat, and any other name falls back to the
        /// "Number" session format, or to none. A cell with no matching series gets no number
        /// format, and both flags stay false.
        /// </summary>
        private uint CreateCellFormat(Component component, GridCell cell, out bool isDateTimeFormat, out bool isIntervalFormat,
                                      string rowBackground = null, string rowForeground = null)
        {
            isDateTimeFormat = false;
            isIntervalFormat = false;
            var numberFormat = string.Empty;
            var series = component.DataDefinition.Series.FirstOrDefault(el => el.SeriesId == cell.SeriesId);

            if (series != null)
            {
                string seriesType;
                // Fix for converter bug PAS-20067
                if (series is RecordSeries recordSeries && recordSeries.RollUpMethod.RollUpType == EStatementType.Record)
                    seriesType = "Number, no decimal";
                else
                    seriesType = series.Appearance.FormatName;

                var format = _sessionDocuments.Formats.FirstOrDefault(el => el.Name == seriesType);
                if (format == null)
                {
                    switch (seriesType)
                    {
                        case "Date":
                            isDateTimeFormat = true;
                            numberFormat = "m/d/yyyy;@";
                            break;
                        case "Date, with time":
                            isDateTimeFormat = true;
                            numberFormat = @"[$-409]mm/dd/yy\ h:mm\ AM/PM;@";
                            break;
                        case "Full":
                            isDateTimeFormat = true;
                            numberFormat = @"[$-409]mmmm dd yyyy\  h:mm:ss\ AM/PM;@";
                            break;
                        default:
                            format = _sessionDocuments.Formats.FirstOrDefault(el => el.Name == "Number");
                            numberFormat = format != null ? format.StringFormat : string.Empty;
                            break;
                    }
                }
                else
                {
                    // A session format found by name never marks the cell as a date; only the
                    // three fallback names above do.
                    isIntervalFormat = format.IntervalFormat;
                    numberFormat = format.StringFormat;
                }
            }

            // A raw string containing CR or LF turns on wrap text, so its line breaks show.
            var hasLineBreaks = cell.RawValue is string && ((string)cell.RawValue).Any(ch => ch == '\r' || ch == '\n');
            // The cell's own background and text color replace the row's only when they are
            // non-empty.
            var cellFormatData = CreateFormatData(hasLineBreaks, cell.TextStyle,
                                                  string.IsNullOrEmpty(cell.Background) ? rowBackground : cell.Background,
                                                  string.IsNullOrEmpty(cell.TextColor) ? rowForeground : cell.TextColor);
            var numberFormatId = _excel.AddCellFormat(cellFormatData, numberFormat, _commonBorderId);
            return numberFormatId;
        }

        /// <summary>
        /// Builds FormatData from a TextStyle: vertical centering, wrap on line breaks, and
        /// horizontal alignment from AlignType. The explicit background and font color arguments
        /// take precedence over the style's own. An AlignType other than the four handled values
        /// throws IndexOutOfRangeException.
        /// </summary>
        private FormatData CreateFormatData(bool hasLineBreaks, TextStyle style, string cellBackground = null, string cellFontColor = null)
        {
            var alignment = new Alignment { Vertical = VerticalAlignmentValues.Center, WrapText = hasLineBreaks};
            switch (style.AlignType)
            {
                    // The value of 1 comes from Aligment.Horizontal value for LEFT
                case EAlignType.Left:
                    alignment.Horizontal = HorizontalAlignmentValues.Left;
                    break;
                case EAlignType.Right:
                    alignment.Horizontal = HorizontalAlignmentValues.Right;
                    break;
                case EAlignType.Middle:
                    alignment.Horizontal = HorizontalAlignmentValues.Center;
                    break;
                case EAlignType.Wrap:
                    alignment.Horizontal = HorizontalAlignmentValues.Justify;
                    break;
                default:
                    throw new IndexOutOfRangeException(style.AlignType.ToString());
            }

            string background = null;
            string fontColor = null;
            if (!string.IsNullOrWhiteSpace(cellBackground))
            {
                var color = ColorConverter.GetColor(cellBackground);
                // The converted color's text is stored without its first character.
                background = color.ToString().Substring(1);
            }
            else if (style.Background is SolidBackground)
            {
                // Only a solid style background gives a fill; other background kinds leave
                // background null.
                background = ((SolidBackground) style.Background).Color;
                var color = ColorConverter.GetColor(background);
                background = color.ToString().Substring(1);
            }

            if (!string.IsNullOrWhiteSpace(cellFontColor))
            {
                var color = ColorConverter.GetColor(cellFontColor);
                fontColor = color.ToString().Substring(1);
            }
            else if (!string.IsNullOrWhiteSpace(style.Font.Color))
            {
                // The style's font color is used only when no explicit font color is given.
                fontColor = ColorConverter.GetColor(style.Font.Color).ToString().Substring(1);
            }
            var newFormatData = new FormatData
                                    {
                                        Alignment = alignment,
                                        Background = background,
                                        Color = fontColor,
                                        FontFamily = style.Font.FontFamily,
                                        FontSize = style.Font.FontSize,
                                        IsBold = style.Font.Bold,
                                        IsItalic = style.Font.Italic,
                                        IsUnderlined = style.Font.Underline
                                    };
            return newFormatData;
        }
    }

    #region GridData dependencies

    /// <summary>
    /// One field of a delimited line. It holds the value, replaced by TryGetUrlValue's result when
    /// that is non-null, and the delimiter that SRow joins with.
    /// </summary>
    internal struct SCell
    {
        internal readonly char Delimiter;
        private readonly string Value;

        internal SCell(string value, char columnDelimiter, bool urlAsText = false)
        {
            var urlValue = BaseExcelGenerator.TryGetUrlValue(value, urlAsText);

            Value = urlValue ?? value;
            Delimiter = columnDelimiter;
        }


        public override string ToString()
        {
            // Blank values and values that contain the delimiter or a line break are quoted, with
            // embedded quotes doubled. For example, with a comma delimiter, a"b,c becomes "a""b,c".
            if (string.IsNullOrWhiteSpace(Value) || Value.Contains(Delimiter) || Value.Contains('\r') || Value.Contains('\n'))
            {

                // A null value becomes two quote characters.
                return string.Format("\"{0}\"", (Value ?? string.Empty).Replace("\"", "\"\""));
            }
            return Value;
        }
    }

    /// <summary>
    /// Joins its cells into one line using the first cell's delimiter. An empty row gives an empty
    /// string.
    /// </summary>
    internal class SRow : System.Collections.ObjectModel.Collection<SCell>
    {
        public override string ToString()
        {
            if (this.Count == 0)
            {
                return string.Empty;
            }

            return string.Join(this[0].Delimiter.ToString(), this);
        }
    }
    #endregion


}
