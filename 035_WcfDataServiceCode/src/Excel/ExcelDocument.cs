using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Ixbedor.Insight.Common;
using Font = DocumentFormat.OpenXml.Spreadsheet.Font;
using Color = DocumentFormat.OpenXml.Spreadsheet.Color;

/// <example>
/// Using OpenXml SDK
/// https://msdn.microsoft.com/en-us/library/office/gg278308.aspx open
/// https://msdn.microsoft.com/en-us/library/office/cc850833.aspx create
/// https://msdn.microsoft.com/en-us/library/office/ff478529.aspx sheet
/// https://github.com/OpenXmlDev/Open-Xml-PowerTools
/// 
/// Using OpenXml
/// https://docs.microsoft.com/en-us/office/open-xml/concepts index
/// https://docs.microsoft.com/en-us/office/open-xml/how-to-parse-and-read-a-large-spreadsheet formats exists
/// 
/// Cell Reference
/// https://github.com/ClosedXML/ClosedXML/wiki/Cell-Reference
/// https://docs.microsoft.com/en-us/office/open-xml/working-with-spreadsheet-documents-that-have-many-rows example
/// 
/// Excel documentation
/// https://support.office.com/en-us/article/excel-specifications-and-limits-1672b34d-7043-467e-8e27-269d656771c3 limits
/// </example>
namespace WcfDataService.Code.Excel
{
  /// <summary>
  /// Methods of creating Excel documents
  /// https://msdn.microsoft.com/ru-ru/library/documentformat.openxml.spreadsheet.aspx
  /// </summary>
  internal class ExcelDocument : IDisposable
  {
    /// <summary>
    /// ("mm-dd-yy", new NumberingFormat() {NumberFormatId = 14})
    /// </summary>
    private Dictionary<string, NumberingFormat> _numberFormats;

    /// <summary>
    /// Generate next valid id when AddNumberFormat adding a number format 
    /// </summary>
    private UInt32 _numberFormatMaxId;

    /// <summary>
    /// Counter of borders
    /// </summary>
    private uint _bordersCount;
    private uint _fillCount;

    /// <summary>
    /// Shared string table part and its table
    /// </summary>
    private SharedStringTablePart _sharedStringTablePart;
    private SharedStringTable _sharedStringTable;

    /// <summary>
    /// Expose a existing or new document
    /// </summary>
    private SpreadsheetDocument _document;

    /// <summary>
    /// What is the next spreadsheet id
    /// </summary>
    private uint _sheetId;

    /// <summary>
    /// List of cached cell formats
    /// </summary>
    private List<CellFormat> _cellFormats;
    private Dictionary<uint, Row> _cachedRows = new Dictionary<uint, Row>();
    private Stream _xlsxStream = new MemoryStream();

    /// <summary>
    /// Current sheet index (0-based)
    /// </summary>
    private int _currentSheetIndex;

    /// <summary>
    /// Create new excel document
    /// </summary>
    private void CreateXMLDocument()
    {
      // Create the Excel Document
      _document = SpreadsheetDocument.Create(_xlsxStream, SpreadsheetDocumentType.Workbook);

      // Create the workbook
      WorkbookPart workbookPart = _document.AddWorkbookPart();
      Workbook workbook = workbookPart.Workbook = new Workbook();

      // Add only a Sheets toosl
      workbook.AppendChild(new Sheets());

      // Load styles part
      WorkbookStylesPart wbsp = workbookPart.AddNewPart<WorkbookStylesPart>();
      wbsp.Stylesheet = CreateDefaultStylesheet();
    }

    /// <summary>
    /// Create workbook page
    /// </summary>
    private bool CreateSheetIfNecessary(int sheetIndex)
    {
      bool needCreateSheet = false;
      var sheets = _document.WorkbookPart.WorksheetParts.ToList();
      // This keeps adding sheets until sheetIndex exists, so asking for index 3 on an empty
      // workbook creates four sheets.
      while (sheets.Count <= sheetIndex)
      {
        // Create new page part
        WorksheetPart wsp = _document.WorkbookPart.AddNewPart<WorksheetPart>();
        Worksheet ws = wsp.Worksheet = CreateWorksheet();

        // Always generate SheetData
        SheetData sheetData = new SheetData();
        ws.Append(sheetData);

        // https://msdn.microsoft.com/ru-ru/library/office/ff478529.aspx
        // Page must add to Sheets tool as Sheet tools
        Sheet sheet = new Sheet()
        {
          Id = _document.WorkbookPart.GetIdOfPart(wsp),
          Name = "Sheet_" + (_sheetId + 1),
          SheetId = ++_sheetId
        };
        _document.WorkbookPart.Workbook.Sheets.Append(sheet);

        sheets = _document.WorkbookPart.WorksheetParts.ToList();

        needCreateSheet = true;
      }
      return needCreateSheet;
    }

    /// <summary>
    /// Create a worksheet
    /// </summary>
    /// <returns></returns>
    private Worksheet CreateWorksheet()
    {
      Worksheet ws = new Worksheet();

      SheetFormatProperties sheetFormat = new SheetFormatProperties()
      {
        DefaultRowHeight = 15,
        DyDescent = .25
      };

      return ws;
    }

    /// <summary>
    /// Add new inline cell
    /// https://msdn.microsoft.com/en-us/library/office/hh298092.aspx
    /// </summary>
    /// <param name="value">value of cell</param>
    /// <param name="valueType">type of cell</param>
    /// <param name="cellReference">cell address</param>
    /// <returns></returns>
    private static Cell CreateCell(string value, EnumValue<CellValues> valueType, string cellReference, uint styleIndex)
    {
      // When the value is null the cell gets no CellValue element, only its type, reference and
      // style.
      Cell cell = new Cell() {DataType = valueType, CellReference = cellReference};
      if (value != null)
        cell.CellValue = new CellValue(value);
      cell.StyleIndex = styleIndex;
      return cell;
    }

    /// <summary>
    /// Get sheet
    /// </summary>
    /// <param name="sheetIndex">sheet index</param>
    /// <returns>sheet</returns>
    private Sheet GetSheet(int sheetIndex)
    {
      CreateSheetIfNecessary(sheetIndex);
      // Sheet entries and worksheet parts are both appended in the same loop, so the same index is
      // used for both lists.
      OpenXmlElement el = _document.WorkbookPart.Workbook.Sheets.ToList()[sheetIndex];
      return (Sheet)el;
    }

    /// <summary>
    /// Get sheet data
    /// </summary>
    /// <param name="sheetIndex">sheet index</param>
    /// <returns>sheet data</returns>
    private SheetData GetSheetData(int sheetIndex)
    {
      Worksheet worksheet = GetWorksheet(sheetIndex);
      SheetData sheetData = worksheet.GetFirstChild<SheetData>();
      return sheetData;
    }

    /// <summary>
    /// Get worksheet
    /// </summary>
    /// <param name="sheetIndex">sheet index</param>
    /// <returns>worksheet</returns>
    private Worksheet GetWorksheet(int sheetIndex)
    {
      CreateSheetIfNecessary(sheetIndex);
      WorksheetPart worksheetPart = _document.WorkbookPart.WorksheetParts.ToList()[sheetIndex];
      return worksheetPart.Worksheet;
    }

    /// <summary>
    /// Tries to getting a row
    /// </summary>
    /// <param name="rowIndex">row index</param>
    /// <returns>row element or null if not exists</returns>
    private Row TryGetRow(int rowIndex)
    {
      SheetData sheetData = GetSheetData(CurrentSheetIndex);
      // This scans SheetData without using the row cache and never creates a row.
      Row row = sheetData.OfType<Row>().FirstOrDefault(r => (uint)r.RowIndex == rowIndex);
      return row;
    }

    /// <summary>
    /// Get row by index
    /// </summary>
    /// <param name="rowIndex">row Index</param>
    /// <returns></returns>
    private Row GetRow(uint rowIndex)
    {
      // Rows are cached only for the current sheet; changing CurrentSheetIndex clears the cache. A
      // new row is always appended at the end of SheetData.
      if (_cachedRows.TryGetValue(rowIndex, out var row))
        return row;

      SheetData sheetData = GetSheetData(CurrentSheetIndex);
      row = new Row() { RowIndex = rowIndex };
      sheetData.Append(row);
      _cachedRows.Add(rowIndex, row);
      return row;
    }

    /// <summary>
    /// Get column cells in specified range
    /// </summary>
    /// <param name="col">Column index</param>
    /// <param name="startRow">The beginning row index if set to 0 the range included from the minimum row index</param>
    /// <param name="endRow">The end row index</param>
    /// <returns>column cell collection</returns>
    private Cell[] GetColumnCells(int col, int startRow, int endRow)
    {
      SheetData sheetData = GetSheetData(CurrentSheetIndex);

      string columnName = ExcelHelper.GetColumnName(col);

      Cell[] cells = sheetData.Descendants<Cell>().Where((el) =>
      {
        string cellRef = el.CellReference;
        // The reference is split into its leading letters and the digits after them. uint.Parse
        // throws if a cell reference has no row number.
        string enCol = new string(cellRef.TakeWhile((ch) => char.IsLetter(ch)).ToArray());
        string enRow = cellRef.Substring(enCol.Length);
        uint nRow = uint.Parse(enRow);
        // Rows are 1-based, so a startRow of 0 includes everything from the first row.
        return enCol == columnName && nRow >= startRow && nRow <= endRow;
      }).ToArray();

      return cells;
    }


    //
    // Styles support
    //

    /// <summary>
    /// Fonts count
    /// </summary>
    private UInt32 FontsCount { get; set; }

    /// <summary>
    /// Add new font
    /// </summary>
    /// <param name="font"></param>
    /// <returns>each append a new id</returns>
    private UInt32 AddFont(Font font)
    {
      Stylesheet.Fonts.Append(font);
      // The Count attribute is not kept up to date by the SDK, so it is set by hand after each
      // append. The return value is the new font's index.
      Stylesheet.Fonts.Count = FontsCount += 1;

      return FontsCount - 1;
    }

    /// <summary>
    /// Add new cell format
    /// </summary>
    /// <param name="cellFormat"></param>
    /// <returns></returns>
    private UInt32 AddCellFormat(CellFormat cellFormat)
    {
      _cellFormats.Add(cellFormat);
      Stylesheet.CellFormats.Append(cellFormat);
      // _cellFormats mirrors Stylesheet.CellFormats one-to-one; GetCellFormat indexes into it
      // directly.
      Stylesheet.CellFormats.Count = (UInt32)_cellFormats.Count;

      return (uint)(_cellFormats.Count - 1);
    }

    /// <summary>
    /// Add a border
    /// </summary>
    /// <param name="border">A new border</param>
    /// <returns>border id</returns>
    internal uint AddBorder(Border border)
    {
      Stylesheet.Borders.Append(border);
      // The return value is the zero-based index of the appended border, which is what BorderId
      // refers to.
      Stylesheet.Borders.Count = _bordersCount += 1;

      return _bordersCount - 1;
    }

    /// <summary>
    /// Add a fill
    /// </summary>
    /// <param name="fill">A new fill</param>
    /// <returns>fill id</returns>
    private uint AddFill(Fill fill)
    {
      Stylesheet.Fills.Append(fill);
      // The return value is the zero-based index of the appended fill, which is what FillId refers
      // to.
      Stylesheet.Fills.Count = _fillCount += 1;

      return _fillCount - 1;
    }

    /// <summary>
    /// Adds a sharing string to common sharing string table
    /// </summary>
    /// <param name="value">value</param>
    /// <returns>value id</returns>
    public uint AddSharingString(string value)
    {
      // Always generated sheet and sharing string table
      if (_sharedStringTablePart is null)
      {
        // This makes sure at least one worksheet exists before the shared string part is added.
        GetWorksheet(CurrentSheetIndex);
        _sharedStringTablePart = _document.WorkbookPart.AddNewPart<SharedStringTablePart>();
        _sharedStringTablePart.SharedStringTable = _sharedStringTable =
          new SharedStringTable() {UniqueCount = 0, Count = 0};
      }

      SharedStringItem sharedStringItem = new SharedStringItem();       // Container for the new SharedStringItem
      Text t = new Text(value);                                         // Text object with a value
      sharedStringItem.Append(t);                                       // Add the Text object to the SharedStringItem
      _sharedStringTable.Append(sharedStringItem);                      // Append the new SharedStringTable to the SharedStringtable
      // The post-increment returns the old count, which is the zero-based index of the item just
      // appended. Strings are never deduplicated, so UniqueCount always equals Count.
      uint index = _sharedStringTable.Count++;
      _sharedStringTable.UniqueCount += 1;                              // Increment the UniqueCount property
      return index;
    }


    /// <summary>
    /// Get maximum width of all cells in a column
    /// https://stackoverflow.com/a/12445148 larger than column
    /// </summary>
    /// <param name="col">Column index</param>
    /// <param name="startRow">The beginning row index</param> example: 2
    /// <param name="endRow">The end row index</param> example: 2000
    /// <returns></returns>
    private double GetColumnMaxCellWidth(int col, int startRow, int endRow)
    {
      Cell[] cells = GetColumnCells(col, startRow, endRow);
      // The default column width is the floor, so a column never shrinks below it even when it is
      // empty.
      double maxWidth = CalcDefaultColumnWidth();
      var mergedCells = GetMergedCells();

      foreach (var cell in cells)
      {
        // Cells in horizontal merges are skipped because their text spreads over several columns
        // and would inflate this one.
        if (cell.CellValue is null || mergedCells.ContainsKey(cell.CellReference))
          continue;

        string cellValue = cell.CellValue.Text;

        if(string.IsNullOrEmpty(cellValue))
          continue;

        var font = GetCellFont(cell);
        var fontSize = font.FontSize.Val;
        var fontName = font.FontName.Val;

        double width = GetValueWidth(cellValue, fontName, (float)fontSize);
        maxWidth = Math.Max(width, maxWidth);
      }

      return maxWidth;
    }

    private Dictionary<string, byte> GetMergedCells()
    {
      var rtn = new Dictionary<string, byte>();
      Worksheet worksheet = GetWorksheet(CurrentSheetIndex);
      MergeCells mergedCells = worksheet.GetFirstChild<MergeCells>();

      if (mergedCells is null) 
        return rtn;

      var mergedCellsList = mergedCells.OfType<MergeCell>().ToList();

      foreach (var mergedCell in mergedCellsList)
      {
        var cellRef = CellLinkRange.TryCreate(mergedCell.Reference);
        // Only merges spanning more than one column are collected. A merge within a single column
        // still counts toward that column's width.
        if (cellRef.LinkStart.Column == cellRef.LinkEnd.Column)
          continue;


        foreach (var link in cellRef.AllLinks)
        {
          var cellRefStr = link.ToString();
          if (!rtn.ContainsKey(cellRefStr))
            rtn.Add(cellRefStr, 0);
        }
      }

      return rtn;
    }

    /// <summary>
    /// Gets the width of a string. 
    /// This imitates the exact rules that MS Excel uses to calculate the width of strings 
    /// https://stackoverflow.com/a/12445148
    /// https://social.msdn.microsoft.com/Forums/en-US/7112fe52-3090-4f2d-8758-55b39990442c/openxml-autofit-columns-like-msexcel?forum=oxmlsdk
    /// </summary>
    /// <param name="value">value</param>
    /// <returns>caption width</returns>
    private double GetValueWidth(string value, string fontName, float fontSize)
    {
      var normalFont = GetNormalFont();
      Font font = new Font()
      {
        FontSize = new FontSize() { Val = fontSize },
        FontName = new FontName() { Val = fontName }
      };

      double normalCharWidth = CalcRoundedCellWidth('0', normalFont);
      double normalCharWidthPx = GetStringWidthPx('0'.ToString(), normalFont);
      double valueWidthPx = GetStringWidthPx(value, font);
      // This adds room for 1.8 extra characters at the value's average character width. For
      // example, 10 characters measuring 70 px become 70 / 10 * 11.8 = 82.6 px.
      valueWidthPx = valueWidthPx / value.Length * (value.Length + 1.8d);
      // This is the pixel width of one default-width column including Excel's padding. With a
      // width of 9.140625 and '0' at 7 px: (2340 + 18) / 256 * 7 = 64.48, which truncates to 64.
      double pixelsWithExcelPadding = Math.Truncate((normalCharWidth * 256 +
        Math.Truncate(128 / normalCharWidthPx)) / 256 * normalCharWidthPx);
      // This converts pixels back to Excel width units by the ratio of the normal character width
      // to the padded column pixels.
      double valueWidthExcel = (normalCharWidth / pixelsWithExcelPadding) * valueWidthPx;

      return valueWidthExcel;
    }

    private double CalcRoundedNormalCharWith()
    {
      Font normalFont = GetNormalFont();
      return CalcRoundedCellWidth('0', normalFont);
    }

    /// <summary>
    /// Get rounded width using Excel rules
    /// </summary>
    /// <param name="ch"></param>
    /// <param name="font"></param>
    /// <returns></returns>
    private double CalcRoundedCellWidth(char ch, Font font)
    {
      // Measure the string
      double maxWidthPixels = GetStringWidthPx(ch.ToString(), font);
      // This is Excel's rounding of a column width. If '0' measures 7 px: pixels = 61, padding =
      // 3, rounded = 64, width = 64/7 = 9.142857, truncated to 1/256 gives 9.140625. When pixels
      // is already a multiple of 8, padding is 8, not 0.
      int pixels = (int)(8d * maxWidthPixels + 5);
      int padding = 8 - pixels % 8;
      int roundedPixels = pixels + padding;
      float width = roundedPixels / (float)maxWidthPixels;
      // The width is truncated to whole 1/256 units, the precision Excel keeps for column widths.
      float roundedWidth = (int)( width * 256 ) / 256f;

      return roundedWidth;
    }

    /// <summary>
    /// Calculate Excel default column width
    /// https://stackoverflow.com/a/12445148
    /// </summary>
    /// <returns></returns>
    private double CalcDefaultColumnWidth()
    {
      Worksheet ws = GetWorksheet(CurrentSheetIndex);
      SheetFormatProperties sheetFormat = ws.SheetFormatProperties;

      if (!(sheetFormat is null) && !(sheetFormat.DefaultColumnWidth is null))
        return sheetFormat.DefaultColumnWidth.Value;

      Font normalFont = GetNormalFont();
      double roundedWidth = CalcRoundedCellWidth('0', normalFont);

      return roundedWidth;
    }

    private double CalcDefaultColumnWidthInPixels()
    {
      Font normalFont = GetNormalFont();
      double maxWidthPixels = GetStringWidthPx('0'.ToString(), normalFont);
      double defaultColumnWidth = CalcDefaultColumnWidth();
      double result = Math.Truncate((defaultColumnWidth * 256 +
        Math.Truncate(128d / maxWidthPixels)) / 256 * maxWidthPixels);

      return result;
    }

    private double GetStringWidthPx(string str, Font measureFont)
    {
      System.Drawing.Font measureFontDrawing = new System.Drawing.Font(
        (string)measureFont.FontName.Val,
        (float)measureFont.FontSize.Val,
        GraphicsUnit.Point);
      float width = 0;

      using (Graphics g = CreateGraphics())
      {
        // MeasureString with GenericTypographic leaves out GDI+ padding. The result is cut to
        // whole pixels, so each call loses up to one pixel.
        width = (int)g.MeasureString(str, measureFontDrawing, Int32.MaxValue, StringFormat.GenericTypographic).Width;
      }

      return width;
    }

    private static Graphics CreateGraphics()
    {
      Bitmap dummy = new Bitmap(10, 10);
      // At 96 DPI a font given in points measures in the same pixels Excel's width rules assume.
      dummy.SetResolution(96, 96);
      var g = Graphics.FromImage(dummy);
      return g;
    }

    /// <summary>
    /// https://stackoverflow.com/a/9051662
    /// </summary>
    /// <param name="cellFormat"></param>
    /// <returns></returns>
    private uint AddNumberFormat(string cellFormat)
    {
      if (_numberFormats.TryGetValue(cellFormat, out var numberingFormat))
        return numberingFormat.NumberFormatId;

      numberingFormat = new NumberingFormat()
      {
        NumberFormatId = ++_numberFormatMaxId,
        FormatCode = cellFormat
      };

      _numberFormats.Add(cellFormat, numberingFormat);
      Stylesheet.NumberingFormats.Append(numberingFormat);
      Stylesheet.NumberingFormats.Count = (uint)(_numberFormats.Count + 1);
      return (uint)(numberingFormat.NumberFormatId);
    }

    private Font GetFont(uint fontId)
    {
      Fonts fonts = Stylesheet.GetFirstChild<Fonts>();
      Font[] fontArray = fonts.OfType<Font>().ToArray();
      return fontArray[fontId];
    }

    private Font GetCellFont(Cell cell)
    {
      // A cell with no StyleIndex uses cell format 0, whose font is the normal font.
      if (cell.StyleIndex is null)
        return GetNormalFont();

      uint formatId = cell.StyleIndex.Value;
      CellFormat cellFormat = GetCellFormat(formatId);
      uint fontId = (uint)cellFormat.FontId;
      Font font = GetFont(fontId);

      return font;
    }

    #region Styles

    /// <summary>
    /// Cell format (styles) workbook part
    /// </summary>
    private WorkbookStylesPart StylesPart => _document.WorkbookPart.WorkbookStylesPart;

    /// <summary>
    /// Cell format (styles) workbook definition
    /// </summary>
    private Stylesheet Stylesheet => StylesPart.Stylesheet;

    /// <summary>
    /// https://msdn.microsoft.com/en-us/library/office/gg278314.aspx
    /// OpenXml requires the fonts storage format, cells styles, borders
    /// 
    /// </summary>
    /// <returns></returns>
    internal static Stylesheet CreateDefaultStylesheet()
    {
      // x14ac is declared ignorable so readers that do not know that namespace can still open the
      // file.
      Stylesheet ss = new Stylesheet() { MCAttributes = new MarkupCompatibilityAttributes() { Ignorable = "x14ac" } };
      ss.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
      ss.AddNamespaceDeclaration("x14ac", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac");

      NumberingFormats numberingFormats = new NumberingFormats() { Count = 0 };
      Fonts fonts = new Fonts() { Count = 0, KnownFonts = true };
      Font font = new Font();
      FontSize fsize = new FontSize() { Val = 11 };
      Color color = new Color() { Theme = 1 };
      FontName fname = new FontName() { Val = "Calibri" };
      FontFamilyNumbering fnumbering = new FontFamilyNumbering() { Val = 2 };
      FontScheme fscheme = new FontScheme() { Val = FontSchemeValues.Minor };
      font.Append(fsize);
      font.Append(color);
      font.Append(fname);
      font.Append(fnumbering);
      font.Append(fscheme);
      fonts.Append(font);


      // Fills 0 (none) and 1 (gray125) are the two entries Excel expects first. Fills added later
      // start at index 2.
      Fills fills = new Fills() { Count = 2 };
      Fill fill = new Fill();
      PatternFill patternFill = new PatternFill() { PatternType = PatternValues.None };
      fill.Append(patternFill);
      Fill fill2 = new Fill();
      PatternFill patternFill2 = new PatternFill() { PatternType = PatternValues.Gray125 };
      fill2.Append(patternFill2);
      fills.Append(fill);
      fills.Append(fill2);

      Borders borders = new Borders() { Count = 2 };
      Border border = new Border();
      LeftBorder leftBorder = new LeftBorder();
      RightBorder rightBorder = new RightBorder();
      TopBorder topBorder = new TopBorder();
      BottomBorder bottomBorder = new BottomBorder();
      DiagonalBorder diagonalBorder = new DiagonalBorder();
      border.Append(leftBorder);
      border.Append(rightBorder);
      border.Append(topBorder);
      border.Append(bottomBorder);
      border.Append(diagonalBorder);

      // Border 1 is a thin line on all four sides; cell format 1 uses it.
      Border border2 = new Border();
      LeftBorder leftBorder2 = new LeftBorder() { Style = BorderStyleValues.Thin };
      var leftBorder2Color = new Color() { Indexed = (UInt32Value)64U };
      leftBorder2.Append(leftBorder2Color);
      RightBorder rightBorder2 = new RightBorder() { Style = BorderStyleValues.Thin };
      var rightBorder2Color = new Color() { Indexed = (UInt32Value)64U };
      rightBorder2.Append(rightBorder2Color);
      TopBorder topBorder2 = new TopBorder() { Style = BorderStyleValues.Thin };
      var topBorder2Color = new Color() { Indexed = (UInt32Value)64U };
      topBorder2.Append(topBorder2Color);
      BottomBorder bottomBorder2 = new BottomBorder() { Style = BorderStyleValues.Thin };
      var bottomBorder2Color = new Color() { Indexed = (UInt32Value)64U };
      bottomBorder2.Append(bottomBorder2Color);
      DiagonalBorder diagonalBorder2 = new DiagonalBorder();
      border2.Append(leftBorder2);
      border2.Append(rightBorder2);
      border2.Append(topBorder2);
      border2.Append(bottomBorder2);
      border2.Append(diagonalBorder2);


      borders.Append(border);
      borders.Append(border2);

      CellStyleFormats cellStyleFormats = new CellStyleFormats() { Count = 1 };
      CellFormat cellFormat = new CellFormat() { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0 };
      cellStyleFormats.Append(cellFormat);

      // Cell format 0 is the plain default and format 1 is the same with the thin border.
      CellFormats cellFormats = new CellFormats() { Count = 2 };
      CellFormat cellFormat2 = new CellFormat() { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0, FormatId = 0 };
      CellFormat cellFormat3 = new CellFormat() { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 1, FormatId = 0, ApplyBorder = true, };
      cellFormats.Append(cellFormat2);
      cellFormats.Append(cellFormat3);

      CellStyles cellStyles = new CellStyles() { Count = 1 };
      // GetNormalFont looks up the style named "Normal" here.
      CellStyle cellStyle = new CellStyle() { Name = "Normal", FormatId = 0, BuiltinId = 0 };
      cellStyles.Append(cellStyle);

      DifferentialFormats differentialFormats = new DifferentialFormats() { Count = 0 };
      TableStyles tableStyles = new TableStyles()
      {
        Count = 0,
        DefaultTableStyle = "TableStyleMedium2",
        DefaultPivotStyle = "PivotStyleLight16"
      };

      ss.Append(numberingFormats);
      ss.Append(fonts);
      ss.Append(fills);
      ss.Append(borders);
      ss.Append(cellStyleFormats);
      ss.Append(cellFormats);
      ss.Append(cellStyles);
      ss.Append(differentialFormats);
      ss.Append(tableStyles);
      return ss;
    }


    /// <summary>
    /// Cached partial cell formats and cell format ids by hash
    /// </summary>
    private Dictionary<int, CellFormat> _partialCellFormats = new Dictionary<int, CellFormat>();
    private Dictionary<int, uint> _cellFormatIds = new Dictionary<int, uint>();

    #endregion

    /// <summary>
    /// Initialize a new object of storage format Excel document parameters
    /// </summary>
    internal ExcelDocument()
    {
      CreateXMLDocument();
      // The counters start from the default stylesheet: 1 font, 2 fills, 2 borders, 2 cell
      // formats, no number formats.
      FontsCount = (uint)Stylesheet.Fonts.ChildElements.Count;
      _cellFormats = Stylesheet.CellFormats.ChildElements.OfType<CellFormat>().ToList();
      _numberFormats = Stylesheet
        .NumberingFormats
        .ChildElements
        .OfType<NumberingFormat>().ToDictionary(el => (string)el.FormatCode);

      // Custom number format ids start above 164 because the ids below it are reserved for
      // built-in formats. With no custom formats loaded the first one added gets id 165.
      _numberFormatMaxId = Math.Max(164, _numberFormats.Count > 0 ?
        (uint)_numberFormats .Max(el => el.Value.NumberFormatId) :
        0u);
        
      _bordersCount = (uint)Stylesheet.Borders.ChildElements.Count;
      _fillCount = (uint)Stylesheet.Fills.ChildElements.Count;
    }

    /// <summary>
    /// Append a cell
    /// </summary>
    /// <param name="rowIndex"></param>
    /// <param name="value"></param>
    /// <param name="valueType"></param>
    /// <param name="formatId"></param>
    /// <returns>column index</returns>
    internal int AddCell(int rowIndex, string value, EnumValue<CellValues> valueType, uint formatId)
    {
      Row row = GetRow((uint)rowIndex);
      var currentCells = row.ChildElements.OfType<Cell>().ToList();
      // The column comes from the row's current cell count, so it matches only when cells in that
      // row were added left to right without gaps.
      var cellRef = ExcelHelper.GetCellReference(currentCells.Count + 1, rowIndex);
      var cell = CreateCell(value, valueType, cellRef, formatId);
      row.Append(cell);
      return currentCells.Count + 1;
    }

    /// <summary>
    /// Sets a cell to a specific position. Use it if you want to save the consistency of the table
    /// </summary>
    /// <param name="rowIndex">row index</param>
    /// <param name="colIndex">column index</param>
    /// <param name="value">cell value</param>
    /// <param name="valueType">type of value</param>
    /// <param name="formatId">format index</param>
    /// <returns></returns>
    internal void AddCell(int rowIndex, int colIndex, string value, EnumValue<CellValues> valueType, uint formatId)
    {
      Row row = GetRow((uint)rowIndex);

      var currentCells = row.ChildElements.OfType<Cell>().ToList();
      var cellRef = ExcelHelper.GetCellReference(colIndex, rowIndex);
      var currentCell = currentCells.FirstOrDefault(c => c.CellReference == cellRef);

      // rewrite value if exists
      if (!(currentCell is null))
      {
        // An existing cell keeps its old StyleIndex. formatId is applied only when the cell is
        // created.
        if (value != null)
          currentCell.CellValue = new CellValue(value);
        currentCell.DataType = valueType;
        return;
      }

      currentCell = CreateCell(value, valueType, cellRef, formatId);
      row.Append(currentCell);
    }

    internal int CellCount(int rowIndex)
    {
      Row row = TryGetRow(rowIndex);
      int cellCount = row is null ? 0 : row.ChildElements.OfType<Cell>().Count();
      return cellCount;
    }

    /// <summary>
    /// Merge cells
    /// </summary>
    /// <param name="columnStart">Starting column ordinal number (1-based)</param>
    /// <param name="rowStart">Initial line index (1-based)</param>
    /// <param name="columnEnd">Last column ordinal number (1-based)</param>
    /// <param name="rowEnd">The final line index</param>
    internal void MergeCells(int columnStart, int rowStart, int columnEnd, int rowEnd)
    {
      // This uses the current sheet's part directly, so the sheet must already exist. GetRow is
      // passed along so merged ranges can create or reuse cached rows.
      var wsp = _document.WorkbookPart.WorksheetParts.ToList()[CurrentSheetIndex];
      Worksheet worksheet = wsp.Worksheet;
      ExcelHelper.MergeCells(worksheet, columnStart, rowStart, columnEnd, rowEnd, GetRow);
    }

    /// <summary>
    /// Gets a style by Id
    /// </summary>
    /// <param name="formatId">format (style) id</param>
    /// <returns>cell format</returns>
    internal CellFormat GetCellFormat(uint formatId)
    {
      return _cellFormats[(int)formatId];
    }

    /// <summary>
    /// Add a cell format (style)
    /// </summary>
    /// <param name="partialFormatData">data</param>
    /// <param name="numberFormat">Format, e.g. "#,##0.000"</param>
    /// <param name="borderId">Border id</param>
    /// <returns>format (style) identifier</returns>
    internal uint AddCellFormat(FormatData partialFormatData, string numberFormat, uint borderId = 0)
    {
      // A blank or whitespace-only number format maps to id 0, the built-in General format.
      uint numberFormatId = string.IsNullOrWhiteSpace(numberFormat) ? 0 : AddNumberFormat(numberFormat);
      int partialCollHash = partialFormatData.GetHashCode();
      // The cache key mixes the style data with the number format text and the border id, so the
      // same style used with two number formats or borders gets two separate cell formats.
      int collHash = unchecked((partialCollHash ^ (numberFormat ?? string.Empty).GetHashCode()) * 397) ^ (int)borderId;

      if (!_cellFormatIds.TryGetValue(collHash, out uint formatId))
      {
        if (!_partialCellFormats.TryGetValue(partialCollHash, out var partialCellFormat))
        {
          partialCellFormat = CreatePartialCellFormat(partialFormatData);
          _partialCellFormats[partialCollHash] = partialCellFormat;
        }

        // The cached partial format is copied through its XML rather than reused. An element can
        // have only one parent, and each new CellFormat also gets its own number format and
        // border.
        var cellFormat = new CellFormat(partialCellFormat.OuterXml)
        {
          NumberFormatId = numberFormatId,
          ApplyNumberFormat = numberFormatId != 0,
          BorderId = borderId
        };
        // The returned value is the position in CellFormats, which is what a cell's StyleIndex
        // refers to.
        formatId = AddCellFormat(cellFormat);
        _cellFormatIds.Add(collHash, formatId);
      }

      var format = GetCellFormat(formatId);
      return formatId;
    }

    private CellFormat CreateCellFormat(CellFormat partialCellFormat, uint numberFormatId)
    {
      var cellFormat = new CellFormat(partialCellFormat.OuterXml)
      {
        NumberFormatId = numberFormatId,
        ApplyNumberFormat = numberFormatId != 0,

      };

      return cellFormat;
    }

    private CellFormat CreatePartialCellFormat(FormatData data)
    {
      uint fillId = 0;

      // A background value creates a new solid fill on every call. Without one, fill 0 is used.
      if (!string.IsNullOrWhiteSpace(data.Background))
      {
        // https://stackoverflow.com/questions/33833478/stuck-on-how-to-add-background-color-to-a-cell
        var fill = new Fill();
        fill.PatternFill = new PatternFill()
        {
          PatternType = PatternValues.Solid,
          ForegroundColor = new ForegroundColor() { Rgb = (HexBinaryValue)data.Background },
        };

        fillId = AddFill(fill);
      }

      uint fontId = 0;

      // create new font and font id
      if (data.FontSize > 0 && !string.IsNullOrWhiteSpace(data.Color) && !string.IsNullOrWhiteSpace(data.FontFamily))
      {
        var font = new Font();
        font.FontName = new FontName() { Val = data.FontFamily };
        font.FontSize = new FontSize() { Val = data.FontSize };
        if (data.IsUnderlined)
          font.Underline = new Underline();
        if (data.IsItalic)
          font.Italic = new Italic();
        if (data.IsBold)
          font.Bold = new Bold();
        font.Color = new Color() { Rgb = (HexBinaryValue)data.Color };
        fontId = AddFont(font);
      }

      var format = new CellFormat
      {
        FontId = fontId,
        FillId = fillId,
        FormatId = 0,
        Alignment = data.Alignment,
        ApplyAlignment = true,
        ApplyFont = true
      };

      return format;
    }

    /// <summary>
    /// Create new font
    /// </summary>
    /// <param name="fontSize"></param>
    /// <param name="fontName"></param>
    /// <param name="isBold"></param>
    /// <returns></returns>
    internal static Font CreateFont(double fontSize, string fontName, bool isBold = false)
    {
      return new Font()
      {
        FontSize = new FontSize() { Val = fontSize },
        FontName = new FontName() { Val = fontName },
        Bold = new Bold() { Val = isBold }
      };
    }

    internal static Border CreateBorder(BorderStyleValues borderStyle)
    {
      return CreateBorder(borderStyle, borderStyle, borderStyle, borderStyle);
    }

    internal static Border CreateBorder(BorderStyleValues left, BorderStyleValues top, BorderStyleValues right, BorderStyleValues bottom)
    {
      var result = new Border
      {
        LeftBorder = new LeftBorder { Style = left },
        TopBorder = new TopBorder { Style = top },
        RightBorder = new RightBorder { Style = right },
        BottomBorder = new BottomBorder { Style = bottom }
      };

      return result;
    }

    /// <summary>
    /// Gets the standard font
    /// https://msdn.microsoft.com/ru-ru/library/office/hh340259.aspx
    /// </summary>
    /// <returns></returns>
    internal Font GetNormalFont()
    {
      var styles = _document.WorkbookPart.WorkbookStylesPart.Stylesheet;
      var css = styles.ChildElements.First<CellStyles>();
      var normalStyle = css
        .ChildElements
        .OfType<CellStyle>()
        .FirstOrDefault(el => el.Name == "Normal");
      uint normalFormatId = normalStyle.FormatId;
      var styleFormates = styles.GetFirstChild<CellStyleFormats>();
      var fonts = styles.ChildElements.First<Fonts>();
      // The font returned is always the first font in the stylesheet.
      var normalFont = fonts.ChildElements.First<Font>();

      return normalFont;
    }

    /// <summary>
    /// Columns defaults autofit
    /// https://social.msdn.microsoft.com/Forums/en-US/8ab54205-5318-4897-98ff-b0bdc660e869/how-can-auto-fit-the-excel-using-open-xml-sdk
    /// </summary>
    /// <param name="columnFrom">Column index start</param>
    /// <param name="columnTo">Column index end</param>
    /// <param name="rowFrom">Row index start</param>
    /// <param name="rowTo">Row index end</param>
    internal void AdjustColumnsWidth(int columnFrom, int columnTo, int rowFrom, int rowTo)
    {
      var columns = new Columns();
      for (var col = columnFrom; col <= columnTo; col++)
      {
        var maxWidth = GetColumnMaxCellWidth(col, rowFrom, rowTo);
        var column = new Column
        {
          Min = (uint)col,
          Max = (uint)col,
          Width = maxWidth,
          CustomWidth = true
        };

        columns.Append(column);
      }
      Worksheet worksheet = GetWorksheet(CurrentSheetIndex);
      // Columns must come before SheetData in the worksheet, so it is inserted ahead of it.
      worksheet.InsertBefore(columns, worksheet.GetFirstChild<SheetData>());
    }

    internal void SetSheetName(int sheetIndex, string name)
    {
      Sheet sheets = GetSheet(sheetIndex);
      sheets.Name = name;
    }

    /// <summary>
    /// Gets or sets the current sheet index
    /// </summary>
    internal int CurrentSheetIndex
    {
      get { return _currentSheetIndex; }
      set
      {
        // The row cache belongs to one sheet, so it is cleared whenever the current sheet changes.
        if (_currentSheetIndex == value)
          return;

        _currentSheetIndex = value;
        _cachedRows.Clear();
      }
    }

    /// <summary>
    /// Returns the excel file and releases all resources
    /// </summary>
    internal Stream Close()
    {
      // https://msdn.microsoft.com/ru-ru/library/office/cc882318.aspx using
      _document.WorkbookPart.Workbook.Save();
      // Disposing the document writes the package into _xlsxStream, so the stream holds the file
      // only after this call.
      Dispose();
      return _xlsxStream;
    }

    /// <summary>
    /// Releases all resources
    /// </summary>
    public void Dispose()
    {
      _document.Dispose();
    }

    /// <summary>
    /// Cell value with its font
    /// </summary>
    private class CellValueInfo
    {
      internal Font Font { get; set; }

      internal StringValue Value { get; set; }
    }
  }
}
