/*
 * Builds an xlsx workbook in a memory stream with the Open XML SDK and hands the stream back from
 * Close. Cells are written in one of two modes. In DOM mode, rows are created and cached per sheet
 * and cells are appended with explicit references. In streaming mode, which runs from
 * CreateXmlWriter to CloseXmlWriter, an OpenXmlWriter fills a replacement worksheet part with
 * cells in position order and no references, padding gaps with empty cells. When the writer
 * closes, the workbook's sheet entry is pointed at the new part. Styles (fonts, fills, borders,
 * number formats, cell formats) are appended to one shared stylesheet through counters cached at
 * construction, and column widths are estimated by measuring text with System.Drawing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using BlipFill = DocumentFormat.OpenXml.Drawing.Spreadsheet.BlipFill;
using BottomBorder = DocumentFormat.OpenXml.Spreadsheet.BottomBorder;
using Color = DocumentFormat.OpenXml.Spreadsheet.Color;
using Fill = DocumentFormat.OpenXml.Spreadsheet.Fill;
using Font = DocumentFormat.OpenXml.Spreadsheet.Font;
using Fonts = DocumentFormat.OpenXml.Spreadsheet.Fonts;
using FromMarker = DocumentFormat.OpenXml.Drawing.Spreadsheet.FromMarker;
using FontScheme = DocumentFormat.OpenXml.Spreadsheet.FontScheme;
using ForegroundColor = DocumentFormat.OpenXml.Spreadsheet.ForegroundColor;
using LeftBorder = DocumentFormat.OpenXml.Spreadsheet.LeftBorder;
using NonVisualDrawingProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualDrawingProperties;
using NonVisualPictureDrawingProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualPictureDrawingProperties;
using NonVisualPictureProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualPictureProperties;
using PatternFill = DocumentFormat.OpenXml.Spreadsheet.PatternFill;
using Picture = DocumentFormat.OpenXml.Drawing.Spreadsheet.Picture;
using RightBorder = DocumentFormat.OpenXml.Spreadsheet.RightBorder;
using ShapeProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.ShapeProperties;
using TableStyles = DocumentFormat.OpenXml.Spreadsheet.TableStyles;
using TopBorder = DocumentFormat.OpenXml.Spreadsheet.TopBorder;
using ToMarker = DocumentFormat.OpenXml.Drawing.Spreadsheet.ToMarker;
using Underline = DocumentFormat.OpenXml.Spreadsheet.Underline;
using UseLocalDpi = DocumentFormat.OpenXml.Office2010.Drawing.UseLocalDpi;

namespace WcfDataService.Code.Excel
{
    /// <summary>
    /// Lifecycle: construct, select a sheet with CurrentSheetIndex, add cells, rows, styles, merges
    /// and images, then call Close once to get the finished stream. Sheets come into existence on
    /// first access by index.
    /// </summary>
    internal class ExcelDocument : IDisposable
    {
        /// <summary>
        /// The package is written into this stream. Dispose releases only the package, so the
        /// stream survives and Close can return it.
        /// </summary>
        private Stream _xlsxStream = new MemoryStream();

        private SpreadsheetDocument _document;
        /// <summary>
        /// A single Row instance is reused as the start element for every streamed row. It carries
        /// no RowIndex, so streamed rows take consecutive positions.
        /// </summary>
        private readonly Row _row = new Row();
        /// <summary>
        /// Reused template for every streamed cell. OpenXmlWriter serializes its state at write
        /// time, so PrepareCell must reset it before each write.
        /// </summary>
        private readonly Cell _cell = new Cell();
        /// <summary>
        /// Written as a placeholder to pad skipped columns in streaming mode.
        /// </summary>
        private readonly Cell _emptyCell = new Cell();
        /// <summary>
        /// Per-row cell counts keyed by row index. The dictionary is cleared each time a writer is
        /// created.
        /// </summary>
        private readonly Dictionary<int, int> _cellCounts = new Dictionary<int, int>();
        /// <summary>
        /// Trimmed from the end of a cell reference to leave only the column letters, e.g. "AB12"
        /// becomes "AB".
        /// </summary>
        private readonly char[] _digits = {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9'};
        /// <summary>
        /// Last SheetId handed out. It is pre-incremented, so the first sheet gets 1.
        /// </summary>
        private uint _sheetId;

        /// <summary>
        /// Static, so one counter is shared by every instance in the process and each call yields
        /// the next "rIdN".
        /// </summary>
        private static int relationShipId;
        private OpenXmlWriter _xmlWriter;
        /// <summary>
        /// Cells written so far in the current streamed row. It is reset by StartRow and used to
        /// pad up to a requested column.
        /// </summary>
        private int _cellCount;

        private WorksheetPart _worksheetPart;
        /// <summary>
        /// Relationship id of the sheet being replaced. CloseXmlWriter looks up the Sheet entry by
        /// this id.
        /// </summary>
        private string _origninalSheetId;
        private string _replacementPartId;
        private WorksheetPart _replacementPart;

        /// <summary>
        /// Partial formats (font, fill, alignment) keyed by FormatData hash, so equal FormatData
        /// reuses one fill and font.
        /// </summary>
        private Dictionary<int, CellFormat> _partialCellFormats = new Dictionary<int, CellFormat>();
        /// <summary>
        /// Final style index for each combined key of partial format, number format and border.
        /// </summary>
        private Dictionary<int, uint> _cellFormatIds = new Dictionary<int, uint>();

        /// <summary>
        /// Mirrors the stylesheet's CellFormats in order, so a list index equals a cell StyleIndex.
        /// </summary>
        private List<CellFormat> _cellFormats;
        /// <summary>
        /// Rows handed out by GetRow for the current sheet, keyed by row index. The cache is
        /// cleared when CurrentSheetIndex changes.
        /// </summary>
        private Dictionary<uint, Row> _cachedRows = new Dictionary<uint, Row>();

        private int _currentSheetIndex;

        /// <summary>
        /// Custom number formats keyed by format code, which lets AddNumberFormat reuse an id for a
        /// repeated code.
        /// </summary>
        private Dictionary<string, NumberingFormat> _numberFormats;
        private uint _numberFormatMaxId;
        private uint _bordersCount;
        private uint _fillCount;
        /// <summary>
        /// Created on the first AddSharingString call and reused afterwards.
        /// </summary>
        private SharedStringTablePart _sharedStringTablePart;
        private SharedStringTable _sharedStringTable;

        /// <summary>
        /// Pairs a font with a string value.
        /// </summary>
        class CellValueInfo
        {
            internal Font Font { get; set; }
            internal StringValue Value { get; set; }
        }

        /// <summary>
        /// The stylesheet must exist before the counters are read, so CreateXMLDocument runs first.
        /// With the default stylesheet this gives FontsCount 1, two borders, two fills, two cell
        /// formats and no custom number formats.
        /// </summary>
        internal ExcelDocument()
        {
            CreateXMLDocument();
            FontsCount = (uint)Stylesheet.Fonts.ChildElements.Count;
            _cellFormats = Stylesheet.CellFormats.ChildElements.OfType<CellFormat>().ToList();
            _numberFormats = Stylesheet.NumberingFormats
                .ChildElements.OfType<NumberingFormat>()
                .ToDictionary(el => (string)el.FormatCode);
            // With no custom formats this is Max(164, 0) = 164, so the first AddNumberFormat call
            // assigns 165. With existing formats the counter continues from the highest id, but
            // never from below 164.
            _numberFormatMaxId = Math.Max(164u, _numberFormats.Count > 0 ? (uint)_numberFormats.Max(el => el.Value.NumberFormatId) : 0u);
            _bordersCount = (uint)Stylesheet.Borders.ChildElements.Count;
            _fillCount = (uint)Stylesheet.Fills.ChildElements.Count;
        }

        /// <summary>
        /// Clears the values PrepareCell may have set on the shared cell. If a previous null value
        /// removed CellValue, a new one is created before its text is cleared.
        /// </summary>
        private void ResetCell()
        {
            _cell.StyleIndex = null;
            _cell.CellReference = null;

            if (_cell.CellValue == null)
                _cell.CellValue = new CellValue();
            _cell.CellValue.Text = null;
        }

        /// <summary>
        /// Loads the shared _cell for a streaming write. DataType is always overwritten. A null
        /// value removes CellValue, so the cell is written with no value element.
        /// </summary>
        private void PrepareCell(string value, EnumValue<CellValues> valueType, string cellReference, uint? styleIndex)
        {
            ResetCell();

            _cell.DataType = valueType;
            if (styleIndex != null)
                _cell.StyleIndex = styleIndex.Value;

            if (!string.IsNullOrEmpty(cellReference))
                _cell.CellReference = cellReference;

            if (value != null)
                _cell.CellValue.Text = ReplaceNonPrintableSymbols(value);
            else
                _cell.CellValue = null;
        }

        #region Open XML writer

        /// <summary>
        /// Opens a row element in streaming mode. Each call must be matched by EndRow before the
        /// next row or before CloseXmlWriter. _cellCount is reset even when no writer is active.
        /// </summary>
        internal void StartRow()
        {
            _xmlWriter?.WriteStartElement(_row);
            _cellCount = 0;
        }

        /// <summary>
        /// Closes the element opened by StartRow. Without it, later cells would nest inside the
        /// wrong row.
        /// </summary>
        internal void EndRow()
        {
            _xmlWriter?.WriteEndElement();
        }

        /// <summary>
        /// Each iteration writes a self-contained empty row, so count rows are skipped in streamed
        /// output. In DOM mode nothing happens.
        /// </summary>
        internal void AddEmptyRow(int count = 1)
        {
            if (_xmlWriter != null)
            {
                for (int i = 0; i < count; i++)
                    _xmlWriter.WriteElement(_row);
            }
        }

        /// <summary>
        /// Pads skipped columns. _cellCount advances with each placeholder so later column
        /// arithmetic stays aligned.
        /// </summary>
        internal void AddEmptyCell(int count = 1)
        {
            if (_xmlWriter != null)
            {
                for (int i = 0; i < count; i++)
                {
                    _xmlWriter.WriteElement(_emptyCell);
                    _cellCount++;
                }
            }
        }

        /// <summary>
        /// Order matters: the Worksheet start element, then Columns copied from the original sheet
        /// (Columns must precede SheetData), then the SheetData start element. The original part
        /// stays in the package until CloseXmlWriter, so CopyRow, CopyColumns and CopyMergeCells
        /// can still read it.
        /// </summary>
        internal void CreateXmlWriter()
        {
            _worksheetPart = GetWorksheet(CurrentSheetIndex).WorksheetPart;

            WorkbookPart workbookpart = _document.WorkbookPart;
            // The Sheet entry references its part by this relationship id. CloseXmlWriter swaps it
            // for the replacement part's id.
            _origninalSheetId = workbookpart.GetIdOfPart(_worksheetPart);

            // Add a new part as type SpreadSheetPart
            _replacementPart = workbookpart.AddNewPart<WorksheetPart>();
            _replacementPartId = workbookpart.GetIdOfPart(_replacementPart);

            // From here on, AddCell, StartRow, EndRow, AddEmptyRow and AddEmptyCell write into the
            // replacement part instead of the DOM.
            _xmlWriter = OpenXmlWriter.Create(_replacementPart);
            _xmlWriter.WriteStartElement(new Worksheet());

            CopyColumns();

            _xmlWriter.WriteStartElement(new SheetData());
            _cellCounts.Clear();
        }

        /// <summary>
        /// Must follow CreateXmlWriter exactly once, since it dereferences _xmlWriter and leaves it
        /// null. The first end element closes SheetData, then merges are written, because
        /// MergeCells must follow SheetData inside Worksheet.
        /// </summary>
        internal void CloseXmlWriter()
        {
            _xmlWriter.WriteEndElement();

            CopyMergeCells();

            // Write end element for the Worksheet.
            _xmlWriter.WriteEndElement();
            _xmlWriter.Close();
            // Clearing the writer switches AddCell and the row methods back to DOM mode.
            _xmlWriter = null;

            // Get a reference to the workbook part.
            WorkbookPart workbookpart = _document.WorkbookPart;

            // Point the original sheet to the replacement part.
            _ = workbookpart.Workbook.Descendants<Sheet>().First(s => s.Id.Value.Equals(_origninalSheetId)).Id.Value =
                _replacementPartId;

            // Finally, delete the old worksheet part.
            workbookpart.DeletePart(_worksheetPart);
        }

        /// <summary>
        /// Counts cells per row index, starting each row at 1 on first sight.
        /// </summary>
        private void AddCellCount(int rowIndex)
        {
            if (!_cellCounts.ContainsKey(rowIndex))
            {
                _cellCounts.Add(rowIndex, 1);
            }
            else
            {
                _cellCounts[rowIndex] = _cellCounts[rowIndex] + 1;
            }
        }

        /// <summary>
        /// Streams a row read from the original worksheet DOM, deep-cloning each cell. GetRow
        /// returns only rows cached by earlier GetRow calls on this sheet; otherwise it appends a
        /// new empty row to the original sheet, so the copy is empty.
        /// </summary>
        internal void CopyRow(int rowIndex)
        {
            if (_xmlWriter != null)
            {
                Row row = GetRow((uint)rowIndex);
                List<Cell> cells = row.ChildElements.OfType<Cell>().ToList();

                StartRow();

                int prevColumnIndex = 1;

                foreach (Cell cell in cells)
                {
                    Cell newcell = (Cell)cell.CloneNode(true);

                    // Column letters map to a 1-based index. Example: cells at A and C with
                    // prevColumnIndex 1. A is column 1, so nothing is padded, it is written, and
                    // prev becomes 2. C is column 3, so one empty cell is padded, prev becomes 3,
                    // C is written, and prev becomes 4.
                    int columnIndex = ExcelHelper.GetColumnIndex(cell.CellReference.Value.TrimEnd(_digits));

                    if (columnIndex > prevColumnIndex)
                    {
                        AddEmptyCell(columnIndex - prevColumnIndex);
                        prevColumnIndex = columnIndex;
                    }

                    // Streamed cells carry no reference and are placed by position, so the padding
                    // above keeps them in their original columns.
                    newcell.CellReference = null;

                    // Write the cell to the new worksheet.
                    _xmlWriter.WriteElement(newcell);
                    _cellCount++;
                    prevColumnIndex++;
                }

                EndRow();
            }
        }

        /// <summary>
        /// Writes the first MergeCells element of the original sheet, which includes merges added
        /// through MergeCells before the writer was created.
        /// </summary>
        private void CopyMergeCells()
        {
            Worksheet sheetData = GetWorksheet(CurrentSheetIndex);
            if (sheetData.Elements<MergeCells>().Any())
            {
                MergeCells mergeCells = sheetData.Elements<MergeCells>().First();
                _xmlWriter.WriteElement(mergeCells);
            }
        }

        /// <summary>
        /// Copies the first Columns element of the original sheet, for example the widths inserted
        /// by AdjustColumnsWidth.
        /// </summary>
        private void CopyColumns()
        {
            Worksheet worksheet = GetWorksheet(CurrentSheetIndex);

            if (worksheet.Elements<Columns>().Any())
            {
                Columns columns = worksheet.Elements<Columns>().First();
                _xmlWriter.WriteElement(columns);
            }
        }
        #endregion
        /// <summary>
        /// append a cell to the row in a sheet
        /// </summary>
        /// <returns>column index</returns>
        internal int AddCell(int rowIndex, string value, EnumValue<CellValues> valueType, uint formatId)
        {
            // In streaming mode, rowIndex is ignored: the cell lands after the last one written in
            // the open row, and -1 is returned because no column is tracked here.
            if (_xmlWriter != null)
            {
                PrepareCell(value, valueType, null, formatId);
                WriteCell();

                return -1;
            }
            // DOM mode assumes the row's cells fill columns from 1 without gaps. Example: a row
            // holding 2 cells gets the new cell at column 3, and 3 is returned.
            Row row = GetRow((uint)rowIndex);
            List<Cell> cells = row.ChildElements.OfType<Cell>().ToList();

            string reference = ExcelHelper.GetCellReference(cells.Count + 1, rowIndex);
            Cell cell = CreateCell(value, valueType, reference, formatId);
            row.Append(cell);

            return cells.Count + 1;
        }

        internal void AddCell(int rowIndex, int colIndex, string value, EnumValue<CellValues> valueType, uint? formatId)
        {
            // Streaming mode pads up to colIndex. Example: _cellCount 2 and colIndex 5 pads 2
            // empty cells (columns 3 and 4) before writing. If colIndex is not past the current
            // position, no padding happens and the cell is written at the next position.
            if (_xmlWriter != null)
            {
                if (colIndex > _cellCount + 1)
                {
                    AddEmptyCell(colIndex - _cellCount - 1);
                }

                PrepareCell(value, valueType, null, formatId);

                WriteCell();
            }
            else
            {
                Row row = GetRow((uint)rowIndex);
                List<Cell> cells = row.ChildElements.OfType<Cell>().ToList();
                string cellRef = ExcelHelper.GetCellReference(colIndex, rowIndex);
                // Cells are matched by their exact reference string, so only DOM cells written
                // with references are found.
                Cell cell = cells.FirstOrDefault(c => (string)c.CellReference == cellRef);
                if (cell != null)
                {
                    // For an existing cell, a null value keeps the old value, the data type is
                    // replaced, and StyleIndex is left as it was, so formatId is ignored.
                    if (value != null)
                    {
                        cell.CellValue = new CellValue(ReplaceNonPrintableSymbols(value));
                    }
                    cell.DataType = valueType;
                }
                else
                {
                    cell = CreateCell(value, valueType, cellRef, formatId);
                    row.Append(cell);
                }
            }
        }

        /// <summary>
        /// Writes the prepared shared cell and advances the streamed column position.
        /// </summary>
        private void WriteCell()
        {
            _xmlWriter.WriteElement(_cell);
            _cellCount++;
        }

        /// <summary>
        /// Scans SheetData by RowIndex rather than using the row cache. Rows emitted by the
        /// streaming writer are not in the DOM, so they count as 0.
        /// </summary>
        internal int CellCount(int rowIndex)
        {
            Row row = TryGetRow(rowIndex);
            if (row != null)
                return row.ChildElements.OfType<Cell>().Count();
            return 0;
        }

        /// <summary>
        /// Resolves the current worksheet and passes GetRow as a callback, so the helper reaches
        /// rows through the same cache.
        /// </summary>
        internal void MergeCells(int columnStart, int rowStart, int columnEnd, int rowEnd)
        {
            string sheetId = GetSheet(CurrentSheetIndex).Id.Value;
            Worksheet worksheet = ((WorksheetPart)_document.WorkbookPart.GetPartById(sheetId)).Worksheet;
            ExcelHelper.MergeCells(worksheet, columnStart, rowStart, columnEnd, rowEnd, GetRow);
        }

        // Add a WorkSheetDrawing instance to the drawings part.
        internal void AddImage(byte[] imageData, int rowIndex = 1)
        {
            // Define drawings
            DrawingsPart drawingPart = null;
            // Picks the worksheet part by its position among the workbook's worksheet parts.
            WorksheetDrawing worksheetDrawing = null;
            List<WorksheetPart> wsParts = _document.WorkbookPart.WorksheetParts.ToList();
            WorksheetPart wsPart = wsParts[CurrentSheetIndex];

            // An id is drawn even if an existing drawings part is reused. The check at the end
            // compares against it to detect whether the part was created here.
            string drawingRelationshipId = GetNextRelationShipId();
            if (wsPart.DrawingsPart == null)
            {
                // Add a new drawings part to the worksheet part.
                drawingPart = wsPart.AddNewPart<DrawingsPart>(drawingRelationshipId);

                // Create the worksheet drawing part and assign to the drawings part.
                worksheetDrawing = new WorksheetDrawing();
                // The xdr and a prefixes are declared on the root, so the anchor elements
                // serialize under them.
                worksheetDrawing.AddNamespaceDeclaration("xdr", "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing");
                worksheetDrawing.AddNamespaceDeclaration("a", "http://schemas.openxmlformats.org/drawingml/2006/main");

                drawingPart.WorksheetDrawing = worksheetDrawing;
            }
            else if (wsPart.DrawingsPart != null && wsPart.DrawingsPart.WorksheetDrawing != null)
            {
                drawingPart = wsPart.DrawingsPart;
                worksheetDrawing = wsPart.DrawingsPart.WorksheetDrawing;
            }

            // Define the reference of the image.
            string inageRelationshipId = GetNextRelationShipId();

            if (worksheetDrawing != null)
            {
                // The anchor spans from (rowIndex, column 0) to (rowIndex + 30, column 10).
                // Example: the default rowIndex 1 gives rows 1 to 31.
                TwoCellAnchor twoCellAnchor = AddTwoCellAnchor(rowIndex, 0, rowIndex + 30, 10, inageRelationshipId);
                worksheetDrawing.Append(twoCellAnchor);
            }

            // Create Image Part
            ImagePart imagePart = drawingPart.AddNewPart<ImagePart>("image/png", inageRelationshipId);

            //get image from array
            Image image = GetImageFromData(imageData);

            GenerateImagePartContent(imagePart, image);

            // A Drawing element is appended only when the drawings part was created by this call.
            if (wsPart.DrawingsPart != null && wsPart.DrawingsPart.WorksheetDrawing != null
                && wsPart.GetIdOfPart(wsPart.DrawingsPart) == drawingRelationshipId)
            {
                Drawing drawing = new Drawing
                {
                    Id = drawingRelationshipId
                };

                wsPart.Worksheet.Append(drawing);
            }
        }

        private static Image GetImageFromData(byte[] imageData)
        {
            // The stream is not disposed here, because GDI+ needs it to stay open for the lifetime
            // of the Image.
            MemoryStream stream = new MemoryStream(imageData);
            return Image.FromStream(stream);
        }

        /// <summary>
        /// Example: if the counter stands at 3, the call returns "rId4". A new instance does not
        /// restart the counter.
        /// </summary>
        private string GetNextRelationShipId()
        {
            relationShipId = relationShipId + 1;
            return "rId" + relationShipId;
        }

        /// <summary>
        /// Save leaves the stream at its end, so it is rewound before FeedData copies it into the
        /// part.
        /// </summary>
        private void GenerateImagePartContent(ImagePart imagePart, Image image)
        {
            MemoryStream stream = new MemoryStream();
            image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            stream.Position = 0;
            imagePart.FeedData(stream);
            stream.Close();
        }

        /// <summary>
        /// Builds the anchor children in the order the schema expects: from marker, to marker,
        /// picture, client data. Each marker lists column, column offset, row and row offset in
        /// that order.
        /// </summary>
        private TwoCellAnchor AddTwoCellAnchor(int startRow, int startColumn, int endRow, int endColumn, string imagerId)
        {
            TwoCellAnchor twoCellAnchor = new TwoCellAnchor { EditAs = EditAsValues.OneCell };

            FromMarker fromMarker = new FromMarker();
            ColumnId columnId1 = new ColumnId {Text = startColumn.ToString()};
            ColumnOffset columnOffset1 = new ColumnOffset {Text = "0"};
            RowId rowId1 = new RowId {Text = startRow.ToString()};
            RowOffset rowOffset1 = new RowOffset {Text = "0"};

            fromMarker.Append(columnId1);
            fromMarker.Append(columnOffset1);
            fromMarker.Append(rowId1);
            fromMarker.Append(rowOffset1);

            ToMarker toMarker = new ToMarker();
            ColumnId columnId2 = new ColumnId { Text = endColumn.ToString() };
            ColumnOffset columnOffset2 = new ColumnOffset { Text = "152381" };
            RowId rowId2 = new RowId { Text = endRow.ToString() };
            RowOffset rowOffset2 = new RowOffset { Text = "152381" };

            toMarker.Append(columnId2);
            toMarker.Append(columnOffset2);
            toMarker.Append(rowId2);
            toMarker.Append(rowOffset2);

            // Picture Property
            Picture picture1 = new Picture();
            NonVisualPictureProperties nonVisualPictureProperties1 = new NonVisualPictureProperties();
            // Every image gets the same non-visual id and name.
            NonVisualDrawingProperties nonVisualDrawingProperties1 = new NonVisualDrawingProperties
            {
                Id = 2U,
                Name = "Picture 1"
            };

            NonVisualPictureDrawingProperties nonVisualPictureDrawingProperties1 = new NonVisualPictureDrawingProperties();

            // Locks the aspect ratio when the picture is resized.
            PictureLocks pictureLocks1 = new PictureLocks {NoChangeAspect = true};

            nonVisualPictureDrawingProperties1.Append(pictureLocks1);

            nonVisualPictureProperties1.Append(nonVisualDrawingProperties1);
            nonVisualPictureProperties1.Append(nonVisualPictureDrawingProperties1);

            BlipFill blipFill1 = new BlipFill();

            // Embed links the picture to the ImagePart registered under this relationship id.
            Blip blip1 = new Blip { Embed = imagerId };
            blip1.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");

            BlipExtensionList blipExtensionList1 = new BlipExtensionList();

            BlipExtension blipExtension1 = new BlipExtension
            {
                Uri = "{28A0092B-C50C-407E-A947-70E740481C1C}"
            };

            UseLocalDpi useLocalDpi1 = new UseLocalDpi {Val = false};
            useLocalDpi1.AddNamespaceDeclaration("a14", "http://schemas.microsoft.com/office/drawing/2010/main");

            blipExtension1.Append(useLocalDpi1);

            blipExtensionList1.Append(blipExtension1);

            blip1.Append(blipExtensionList1);
            // Stretch with an empty FillRectangle scales the image to fill the anchor rectangle.
            Stretch stretch1 = new Stretch();
            FillRectangle fillRectangle1 = new FillRectangle();

            stretch1.Append(fillRectangle1);

            blipFill1.Append(blip1);
            blipFill1.Append(stretch1);

            ShapeProperties shapeProperties1 = new ShapeProperties();

            Transform2D transform2D1 = new Transform2D();
            Offset offset1 = new Offset {X = 0L, Y = 0L};
            Extents extents1 = new Extents {Cx = 152381L, Cy = 152381L};

            transform2D1.Append(offset1);
            transform2D1.Append(extents1);

            PresetGeometry presetGeometry1 = new PresetGeometry { Preset = ShapeTypeValues.Rectangle };
            AdjustValueList adjustValueList1 = new AdjustValueList();

            presetGeometry1.Append(adjustValueList1);

            shapeProperties1.Append(transform2D1);
            shapeProperties1.Append(presetGeometry1);

            picture1.Append(nonVisualPictureProperties1);
            picture1.Append(blipFill1);
            picture1.Append(shapeProperties1);
            ClientData clientData = new ClientData();

            twoCellAnchor.Append(fromMarker);
            twoCellAnchor.Append(toMarker);
            twoCellAnchor.Append(picture1);
            twoCellAnchor.Append(clientData);

            return twoCellAnchor;
        }

        internal CellFormat GetCellFormat(uint formatId)
        {
            // The list index equals the style index. An id beyond the list throws
            // ArgumentOutOfRangeException.
            return _cellFormats[(int)formatId];
        }

        internal uint AddCellFormat(FormatData partialFormatData, string numberFormat, uint borderId = 0)
        {
            // A blank number format maps to id 0, which leaves ApplyNumberFormat false below.
            uint numberFormatId = string.IsNullOrWhiteSpace(numberFormat) ? 0 : AddNumberFormat(numberFormat);
            // The cache key is hash-based: a partial-format hash XORed with the number-format
            // hash and the border id, so two different inputs with colliding hashes would share
            // a format id.
            int partialCellFormatKey = partialFormatData.GetHashCode();
            int key = partialCellFormatKey ^ (numberFormat ?? string.Empty).GetHashCode() ^ borderId.GetHashCode();
            uint formatId;
            CellFormat cellFormat;
            // Example: two calls with the same FormatData, "0.00" and borderId 0 build the format
            // once. The second call returns the cached style index without touching the
            // stylesheet.
            if (!_cellFormatIds.TryGetValue(key, out formatId))
            {
                CellFormat partialCellFormat;
                if (!_partialCellFormats.TryGetValue(partialCellFormatKey, out partialCellFormat))
                {
                    partialCellFormat = CreatePartialCellFormat(partialFormatData);
                    _partialCellFormats[partialCellFormatKey] = partialCellFormat;
                }
                // NOTE CellFormats are reused in Cells. But CellFormats can be copied (CreateCellFormat) to be used with number formats
                //      ApplyFont shows whether the CellFormat has own font or uses the font info from Font list
                //      In the same way ApplyNumberFormat flag shows whether the CellFormat has the number format info or uses formatId
                //              formatId is the number format specific id (decimal, date, etc.) and can be a standard built-in id or custom id defined in Number format list
                //         numberFormatId is the id of number format itself (indepent of what the number format represents - decimal, date, text, custom, etc.)
                cellFormat = new CellFormat(partialCellFormat.OuterXml)
                {
                    NumberFormatId = numberFormatId,
                    ApplyNumberFormat = numberFormatId != 0,
                    BorderId = borderId,
                };
                // Cloning through OuterXml gives each CellFormat its own element, since one
                // element cannot sit both in the cache and in the stylesheet.
                formatId = AddCellFormat(cellFormat);
                _cellFormatIds.Add(key, formatId);
            }
            cellFormat = GetCellFormat(formatId);
            return formatId;
        }

        /// <summary>
        /// Copies a partial format and sets its number format. ApplyNumberFormat is true only for a
        /// non-zero id.
        /// </summary>
        private CellFormat CreateCellFormat(CellFormat partialCellFormat, uint numberFormatId)
        {
            return new CellFormat(partialCellFormat.OuterXml)
            {
                NumberFormatId = numberFormatId,
                ApplyNumberFormat = numberFormatId != 0
            };
        }

        /// <summary>
        /// Each call appends a new fill and/or font to the stylesheet. The per-FormatData cache in
        /// AddCellFormat keeps equal inputs from repeating this.
        /// </summary>
        private CellFormat CreatePartialCellFormat(FormatData data)
        {
            uint fillId = 0;
            // Add fill if the cell has background color
            if (!string.IsNullOrWhiteSpace(data.Background))
            {
                Fill fill = new Fill
                {
                    PatternFill = new PatternFill
                    {
                        PatternType = PatternValues.Solid,
                        ForegroundColor = new ForegroundColor { Rgb = data.Background }
                    }
                };
                fillId = AddFill(fill);
            }

            uint fontId = 0;
            // Add font if the cell has font info
            if (data.FontSize > 0 && !string.IsNullOrWhiteSpace(data.Color) && !string.IsNullOrWhiteSpace(data.FontFamily))
            {
                Font font = new Font
                {
                    FontName = new FontName() {Val = data.FontFamily},
                    FontSize = new FontSize {Val = data.FontSize}
                };
                if (data.IsUnderlined) font.Underline = new Underline();
                if (data.IsItalic) font.Italic = new Italic();
                if (data.IsBold) font.Bold = new Bold();
                font.Color = new Color {Rgb = data.Color};
                // Drop the font color when it is the same as the background color
                if (!string.IsNullOrWhiteSpace(data.Background) &&
                    data.Color.Length == 8 && data.Background.Length == 8 &&
                    data.Color.Substring(2, 6) == data.Background.Substring(2, 6))
                {
                    font.Color = null;
                }

                fontId = AddFont(font);
            }

            // FormatId 0 points at the single cell style format in the default stylesheet.
            // ApplyAlignment and ApplyFont are always set.
            CellFormat cellFormat = new CellFormat
            {
                FontId = fontId,
                FillId = fillId,
                FormatId = 0,
                Alignment = data.Alignment,
                ApplyAlignment = true,
                ApplyFont = true,
            };
            return cellFormat;
        }

        /// <summary>
        /// A Bold element is always added, with Val carrying isBold.
        /// </summary>
        internal static Font CreateFont(double fontSize, string fontName, bool isBold = false)
        {
            Font font1 = new Font
            {
                FontSize = new FontSize { Val = fontSize },
                FontName = new FontName() { Val = fontName },
                Bold = new Bold {Val = isBold}
            };

            return font1;
        }

        /// <summary>
        /// Applies the same style to all four sides. The result must go through AddBorder to get an
        /// id usable in AddCellFormat.
        /// </summary>
        internal static Border CreateBorder(BorderStyleValues borderStyle)
        {
            return CreateBorder(borderStyle, borderStyle, borderStyle, borderStyle);
        }

        internal static Border CreateBorder(BorderStyleValues left, BorderStyleValues top, BorderStyleValues right, BorderStyleValues bottom)
        {
            var border = new Border();
            border.LeftBorder = new LeftBorder { Style = left };
            border.TopBorder = new TopBorder { Style = top };
            border.RightBorder = new RightBorder { Style = right };
            border.BottomBorder = new BottomBorder { Style = bottom };
            return border;
        }

        /// <summary>
        /// Returns the stylesheet's first font, Calibri 11 in the default stylesheet.
        /// First&lt;CellStyles&gt; throws if the stylesheet has no CellStyles element.
        /// </summary>
        internal Font GetNormalFont()
        {
            var stylesheet = _document.WorkbookPart.WorkbookStylesPart.Stylesheet;
            uint normalStyleFormatId =
                stylesheet.ChildElements.First<CellStyles>().ChildElements.OfType<CellStyle>().FirstOrDefault(el => (string)el.Name == "Normal")?.FormatId
                    ?? 0u;
            var cellStyleFormats = stylesheet.GetFirstChild<CellStyleFormats>();
            var fonts = stylesheet.ChildElements.First<Fonts>();
            return fonts.ChildElements.First<Font>();
        }

        /// <summary>
        /// Creates one Column per index, each with Min = Max = col and a measured width. An empty
        /// range (columnFrom &gt; columnTo) inserts nothing. The element goes before SheetData,
        /// where the schema places Columns.
        /// </summary>
        internal void AdjustColumnsWidth(int columnFrom, int columnTo, int rowFrom, int rowTo)
        {
            Columns columns = new Columns();
            for (int col = columnFrom; col <= columnTo; col++)
            {
                double width = GetColumnMaxCellWidth(col, rowFrom, rowTo);
                Column column = new Column()
                {
                    Min = (uint) col,
                    Max = (uint) col,
                    Width = width,
                    CustomWidth = true
                };
                columns.Append(column);
            }
            if (columns.Any())
            {
                var worksheet = GetWorksheet(CurrentSheetIndex);
                worksheet.InsertBefore<Columns>(columns, worksheet.GetFirstChild<SheetData>());
            }
        }

        /// <summary>
        /// Creates sheets up to sheetIndex if they do not exist yet.
        /// </summary>
        internal void SetSheetName(int sheetIndex, string name)
        {
            var sheet = GetSheet(sheetIndex);
            sheet.Name = name;
        }

        internal int CurrentSheetIndex
        {
            get { return _currentSheetIndex; }
            // Cached rows belong to the previous sheet's SheetData, so changing the index clears
            // the cache. Assigning the same index keeps it.
            set
            {
                if (_currentSheetIndex == value)
                    return;
                _currentSheetIndex = value;
                _cachedRows.Clear();
            }
        }

        /// <summary>
        /// Saves the workbook, then disposes the package, which writes all parts into the stream.
        /// The instance cannot be used afterwards, and the caller owns the returned stream.
        /// </summary>
        internal Stream Close()
        {
            _document.WorkbookPart.Workbook.Save();
            Dispose();
            return _xlsxStream;
        }

        /// <summary>
        /// No worksheet is created here. The first sheet appears when a method first resolves a
        /// sheet by index.
        /// </summary>
        private void CreateXMLDocument()
        {
            // Create a spreadsheet document in the memory stream.
            // By default, AutoSave = true, Editable = true, and Type = xlsx.
            _document = SpreadsheetDocument.Create(_xlsxStream, SpreadsheetDocumentType.Workbook);

            // Add a WorkbookPart to the document.
            WorkbookPart workbookpart = _document.AddWorkbookPart();
            workbookpart.Workbook = new Workbook();

            // Add a Sheets element to the Workbook.
            workbookpart.Workbook.AppendChild(new Sheets());

            // Add a WorkbookStylesPart.
            WorkbookStylesPart workbookStylesPart = workbookpart.AddNewPart<WorkbookStylesPart>();

            // Prepare a root element for the Stylesheet.
            workbookStylesPart.Stylesheet = CreateDefaultStylesheet();
        }

        /// <summary>
        /// Adds sheets until the part count exceeds sheetIndex. Example: index 2 on an empty
        /// workbook creates "Sheet_1", "Sheet_2" and "Sheet_3" with SheetIds 1 to 3. The return
        /// value tells whether any sheet was added.
        /// </summary>
        private bool CreateSheetIfNecessary(int sheetIndex)
        {
            bool sheetCreated = false;
            while (_document.WorkbookPart.WorksheetParts.ToList().Count <= sheetIndex)
            {
                // Add a new worksheet part to the workbook.
                WorksheetPart newWorksheetPart = _document.WorkbookPart.AddNewPart<WorksheetPart>();
                newWorksheetPart.Worksheet = CreateWorksheet();
                SheetData sheetData = new SheetData();
                newWorksheetPart.Worksheet.Append(sheetData);

                // The name uses _sheetId + 1 before the pre-increment below, so name number and
                // SheetId match.
                Sheet sheet = new Sheet()
                {
                    Id = _document.WorkbookPart.GetIdOfPart(newWorksheetPart),
                    Name = "Sheet_" + (_sheetId + 1),
                    SheetId = ++_sheetId
                };
                _document.WorkbookPart.Workbook.Sheets.Append(sheet);
                sheetCreated = true;
            }
            return sheetCreated;
        }

        /// <summary>
        /// Returns a new, empty Worksheet to which the caller appends SheetData.
        /// </summary>
        private Worksheet CreateWorksheet()
        {
            Worksheet worksheet = new Worksheet();

            SheetFormatProperties properties = new SheetFormatProperties();
            properties.DefaultRowHeight = 15d;
            properties.DyDescent = 0.25;

            return worksheet;
        }

        /// <summary>
        /// DOM counterpart of PrepareCell. A null value leaves the cell with no CellValue, and a
        /// null styleIndex leaves it on style 0.
        /// </summary>
        private static Cell CreateCell(string value, EnumValue<CellValues> valueType, string cellReference, uint? styleIndex)
        {
            Cell cell = new Cell {DataType = valueType};
            if (!string.IsNullOrEmpty(cellReference))
                cell.CellReference = cellReference;
            if (value != null)
                cell.CellValue = new CellValue(ReplaceNonPrintableSymbols(value));
            if (styleIndex != null)
                cell.StyleIndex = styleIndex.Value;
            return cell;
        }

        private static string ReplaceNonPrintableSymbols(string value)
        {
            return Regex.Replace(value, @"[\x00-\x08]|[\x0B\x0C]|[\x0E-\x1F]", @"?");
        }

        /// <summary>
        /// Sheets are indexed by their position among the children of the Sheets element.
        /// </summary>
        private Sheet GetSheet(int sheetIndex)
        {
            CreateSheetIfNecessary(sheetIndex);
            return _document.WorkbookPart.Workbook.Sheets.ToList()[sheetIndex] as Sheet;
        }

        private SheetData GetSheetData(int sheetIndex)
        {
            return GetWorksheet(sheetIndex).GetFirstChild<SheetData>();
        }

        /// <summary>
        /// Follows the sheet's relationship id to its worksheet part.
        /// </summary>
        private Worksheet GetWorksheet(int sheetIndex)
        {
            string sheetId = GetSheet(sheetIndex).Id.Value;
            return ((WorksheetPart)_document.WorkbookPart.GetPartById(sheetId)).Worksheet;
        }

        private Row TryGetRow(int rowIndex)
        {
            // A linear scan that ignores the cache and returns null when no row has this RowIndex.
            return GetSheetData(CurrentSheetIndex).OfType<Row>().FirstOrDefault(r => r.RowIndex != null && r.RowIndex.Value == rowIndex);
        }

        /// <summary>
        /// Looks only in the cache. An uncached index gets a new Row appended at the end of
        /// SheetData, so row order follows the order of first requests. Requesting indices in
        /// ascending order keeps them sorted.
        /// </summary>
        private Row GetRow(uint rowIndex)
        {
            Row row;
            if (_cachedRows.TryGetValue(rowIndex, out row))
                return row;
            SheetData sheetData = GetSheetData(CurrentSheetIndex);
            row = new Row
            {
                RowIndex = rowIndex
            };
            sheetData.Append(row);
            _cachedRows.Add(rowIndex, row);
            return row;
        }

        /// <summary>
        /// Selects cells whose reference has the requested column letters and a row number within
        /// startRow..endRow. Example: "B12" splits into "B" and 12.
        /// </summary>
        private Cell[] GetColumnCells(int col, int startRow, int endRow)
        {
            SheetData sheetData = GetSheetData(CurrentSheetIndex);
            string columnName = ExcelHelper.GetColumnName(col);
            bool nullOrEmptyRef = false;

            Cell[] cellsInColumn = sheetData.Descendants<Cell>()
                .Where(el =>
                {
                    string cellReference = el.CellReference;
                    if (string.IsNullOrEmpty(cellReference))
                    {
                        nullOrEmptyRef = true;
                        return false;
                    }

                    string thisColumnName = new String(cellReference
                        .TakeWhile(ch => char.IsLetter(ch)).ToArray());
                    // uint.Parse throws if the text after the letters is not a plain number.
                    uint rowIndex = uint.Parse(cellReference.Substring(thisColumnName.Length));
                    return thisColumnName == columnName
                           && rowIndex >= startRow
                           && rowIndex <= endRow;
                })
                .ToArray();
            // Fallback used when nothing matched but some cells had no reference, as CopyRow and
            // streamed rows produce. It picks the col-th cell by position. Example: startRow 2,
            // endRow 4, col 3 skips the first row, takes up to three rows, and uses their third
            // cells. Blank Cell objects fill the remaining slots.
            if (nullOrEmptyRef && cellsInColumn.Length == 0)
            {   // NOTE This is a temporarily hack.
                int rowsCount = endRow - startRow + 1;
                cellsInColumn = new Cell[rowsCount];
                for (int cellNumber = 0; cellNumber < rowsCount; cellNumber++)
                    cellsInColumn[cellNumber] = new Cell();
                List<Row> rows = sheetData.Descendants<Row>().Skip(startRow - 1).Take(rowsCount).ToList();
                int i = 0;
                foreach (Row row in rows)
                {
                    Cell[] cells = row.Descendants<Cell>().ToArray();
                    if (cells.Length >= col)
                    {
                        cellsInColumn[i] = cells[col - 1];
                    }
                    i++;
                }
            }

            return cellsInColumn;
        }

        #region Fonts

        /// <summary>
        /// Set from the stylesheet at construction and advanced by AddFont. It is the next font's
        /// id.
        /// </summary>
        private uint FontsCount { get; set; }

        /// <summary>
        /// Example: with one font, the new font is appended, Count becomes 2, and id 1 is returned.
        /// </summary>
        private uint AddFont(Font font)
        {
            Stylesheet.Fonts.Append(font);
            Stylesheet.Fonts.Count = ++FontsCount;
            return FontsCount - 1;
        }

        #endregion

        #region Cell formats

        /// <summary>
        /// Keeps the mirror list and the stylesheet in step, so the returned index is both the list
        /// position and the style index.
        /// </summary>
        private uint AddCellFormat(CellFormat cellFormat)
        {
            _cellFormats.Add(cellFormat);
            Stylesheet.CellFormats.Append(cellFormat);
            Stylesheet.CellFormats.Count = (uint)_cellFormats.Count;
            return (uint)_cellFormats.Count - 1;
        }

        #endregion

        #region Borders

        /// <summary>
        /// The default stylesheet holds two borders, so the first added border gets id 2.
        /// </summary>
        internal uint AddBorder(Border border)
        {
            Stylesheet.Borders.Append(border);
            Stylesheet.Borders.Count = ++_bordersCount;
            return _bordersCount - 1;
        }

        #endregion

        /// <summary>
        /// The default stylesheet holds two fills, so the first added fill gets id 2.
        /// </summary>
        private uint AddFill(Fill fill)
        {
            Stylesheet.Fills.Append(fill);
            Stylesheet.Fills.Count = ++_fillCount;
            return _fillCount - 1;
        }

        /// <summary>
        /// Each call appends a new item even for a repeated string, and returns its zero-based
        /// index. Example: the first call returns 0 and leaves Count and UniqueCount at 1.
        /// </summary>
        public uint AddSharingString(string value)
        {
             if (_sharedStringTablePart == null)
             {
                // Resolving the worksheet also creates the current sheet if it does not exist yet.
                Worksheet worksheet = GetWorksheet(CurrentSheetIndex);

                _sharedStringTablePart = _document.WorkbookPart.AddNewPart<SharedStringTablePart>();
                _sharedStringTablePart.SharedStringTable = _sharedStringTable = new SharedStringTable() { UniqueCount = 0, Count = 0 };
            }

            SharedStringItem temp = new SharedStringItem();
            DocumentFormat.OpenXml.Spreadsheet.Text temp1 = new DocumentFormat.OpenXml.Spreadsheet.Text(value);
            temp.Append(temp1);
            _sharedStringTable.Append(temp);
            uint returnValue = _sharedStringTable.Count;
            _sharedStringTable.Count = _sharedStringTable.Count + 1;
            _sharedStringTable.UniqueCount = _sharedStringTable.UniqueCount + 1;

            return returnValue;
        }

        /// <summary>
        /// Starts from the default column width, so the result never drops below it. Cells inside
        /// multi-column merges and cells without a value are skipped. Every other value is measured
        /// in its own cell font, and the widest wins.
        /// </summary>
        private double GetColumnMaxCellWidth(int col, int startRow, int endRow)
        {
            Cell[] columnCells = GetColumnCells(col, startRow, endRow);

            double result = CalcDefaultColumnWidth();

            Dictionary<string, byte> allMergedCells = GetMergedCells();

            foreach (Cell cell in columnCells)
            {
                if (cell.CellValue != null)
                {
                    if (string.IsNullOrEmpty(cell.CellReference)
                        || !allMergedCells.ContainsKey(cell.CellReference))
                    {
                        string value = cell.CellValue.Text;
                        if (!string.IsNullOrEmpty(value))
                        {
                            // Numbers with a locale-tagged format are measured in their formatted
                            // date text rather than the raw serial number.
                            if (cell.DataType == CellValues.Number)
                                value = TryGetDateTimeValue(cell, value);

                            Font font = GetCellFont(cell);
                            double fontSize = font.FontSize.Val;
                            string fontName = font.FontName.Val;

                            result = Math.Max(GetValueWidth(value, fontName, (float)fontSize), result);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only format codes starting with "[$-" are treated as dates. The text up to ']' and any
        /// ";@" are removed, and the rest becomes a .NET format string. Example: "[$-1]yyyy;@"
        /// becomes "{0:yyyy}", so the OLE Automation serial is shown as its year.
        /// </summary>
        private string TryGetDateTimeValue(Cell cell, string value)
        {
            try
            {
                var styleIndex = cell.StyleIndex;
                if (styleIndex != null)
                {
                    CellFormat cellFormat = GetCellFormat(styleIndex);
                    string formatCode = GetNumberFormat(cellFormat.NumberFormatId).FormatCode.Value;
                    if (formatCode.StartsWith("[$-"))
                    {
                        int position = formatCode.IndexOf(']');
                        formatCode = formatCode.Substring(position + 1).Replace(";@", "");
                        formatCode = "{0:" + formatCode + "}";
                        DateTime datetime = DateTime.FromOADate(Double.Parse(value));
                        value = String.Format(formatCode, datetime);
                    }
                }
            }
            catch
            {
            }
            return value;
        }

        /// <summary>
        /// Returns a set (values unused) of every cell reference inside a merge that spans more
        /// than one column. Single-column merges are skipped, so their cells still count toward
        /// width.
        /// </summary>
        private Dictionary<string, byte> GetMergedCells()
        {
            Dictionary<string, byte> allCells = new Dictionary<string, byte>();
            Worksheet worksheetPart = GetWorksheet(CurrentSheetIndex);

            var mergeCells = worksheetPart.GetFirstChild<MergeCells>();

            if (mergeCells == null)
                return allCells;

            var mergedCellsList = mergeCells.OfType<MergeCell>().ToList();
            foreach (var mergedCell in mergedCellsList)
            {
                // Get a list of the cells in the range.
                CellLinkRange cellRange = CellLinkRange.TryCreate(mergedCell.Reference);
                if (cellRange.LinkStart.Column == cellRange.LinkEnd.Column)
                {
                    continue;
                }

                foreach (CellLink item in cellRange.AllLinks)
                {
                    string cellRef = item.ToString();
                    if (!allCells.ContainsKey(cellRef))
                    {
                        allCells.Add(cellRef, 0);
                    }
                }
            }

            return allCells;
        }

        /// <summary>
        /// Turns a measured pixel width into column-width units. The width is padded by (length +
        /// 1.8) / length, then scaled by the normal font's digit width. Example: a 7 px digit gives
        /// normalCharWidth 9.140625 and wideValue 64, so "abcd" measured at 28 px becomes 28 / 4 ×
        /// 5.8 = 40.6 px, and 9.140625 / 64 × 40.6 ≈ 5.80.
        /// </summary>
        private double GetValueWidth(string value, string fontName, float fontSize)
        {
            Font normalFont = GetNormalFont();
            Font font = new Font
            {
                FontSize = new FontSize { Val = fontSize },
                FontName = new FontName {Val = fontName}
            };

            // Measure the width of the value with the given font name and font size.
            double normalCharWidth = CalcRoundedCellWidth('0', normalFont);
            double maxDigitWidth = GetStringWidthPx('0'.ToString(), normalFont);
            double width = GetStringWidthPx(value, font);    // NOTE Assume that "0" has max width and adjust the final width with the factor

            width = width / value.Length * (value.Length + 1.8);

            // The pixel width of a column normalCharWidth units wide, truncated to whole pixels.
            // It is the same formula as CalcDefaultColumnWidthInPixels.
            double wideValue = (Math.Truncate((normalCharWidth * 256 + Math.Truncate(128 / maxDigitWidth)) / 256 * maxDigitWidth));
            return (normalCharWidth / wideValue * width);
        }

        /// <summary>
        /// Rounded width of the digit '0' in the normal font.
        /// </summary>
        private double CalcRoundedNormalCharWith()
        {
            Font normalFont = GetNormalFont();
            return CalcRoundedCellWidth('0', normalFont);
        }

        /// <summary>
        /// Rounds a character's pixel width up to a multiple of 8 after adding padding, then
        /// converts back in 1/256 steps. Example: w_font 7 gives w_medium 61 (61 % 8 = 5), (61 + 3)
        /// / 7 × 256 = 2340.57, truncated to 2340, and 2340 / 256 = 9.140625.
        /// </summary>
        private double CalcRoundedCellWidth(char ch, Font font)
        {
            double w_font = GetStringWidthPx(ch.ToString(), font);
            int w_medium = (int)(8 * w_font + 5);
            return (int)((w_medium + (8 - (w_medium % 8))) / (float)w_font * 256) / 256f;
        }

        /// <summary>
        /// A sheet-level DefaultColumnWidth takes precedence. Otherwise the width comes from the
        /// normal font's '0'.
        /// </summary>
        private double CalcDefaultColumnWidth()
        {
            Worksheet worksheet = GetWorksheet(CurrentSheetIndex);
            SheetFormatProperties sheetFormatProperties = worksheet.SheetFormatProperties;
            if (sheetFormatProperties != null && sheetFormatProperties.DefaultColumnWidth != null)
                return sheetFormatProperties.DefaultColumnWidth.Value;
            Font font = GetNormalFont();
            return CalcRoundedCellWidth('0', font);
        }

        /// <summary>
        /// Example: a default width of 9.140625 with a 7 px digit gives trunc((2340 + 18) / 256 ×
        /// 7) = 64 px.
        /// </summary>
        private double CalcDefaultColumnWidthInPixels()
        {
            Font normalFont = GetNormalFont();
            double maxDigitWidth = GetStringWidthPx('0'.ToString(), normalFont);
            return Math.Truncate((CalcDefaultColumnWidth() * 256 + Math.Truncate(128 / maxDigitWidth)) / 256 * maxDigitWidth);
        }

        /// <summary>
        /// Measures with GenericTypographic, so GDI+ adds no padding. The result is truncated to
        /// whole pixels, and the font size is taken in points at 96 DPI.
        /// </summary>
        private double GetStringWidthPx(string str, Font measureFont)
        {

            // Measure the width of the given string with the given font and size.

            System.Drawing.Font sharingFont = new System.Drawing.Font(measureFont.FontName.Val, (float)(double)measureFont.FontSize.Val, GraphicsUnit.Point);
            using (Graphics g = CreateGraphics())
            {
                SizeF sizeF = g.MeasureString(str, sharingFont, int.MaxValue, StringFormat.GenericTypographic);
                return (int)sizeF.Width;
            }
        }

        /// <summary>
        /// The fixed 96 DPI resolution makes measurements independent of the host display. The
        /// caller disposes the returned Graphics.
        /// </summary>
        private static Graphics CreateGraphics()
        {
            Bitmap bmp = new Bitmap(10, 10);
            bmp.SetResolution(96, 96);
            return Graphics.FromImage(bmp);
        }

        #region Number formats

        /// <summary>
        /// Format codes are deduplicated. Example: on a fresh document, "0.00" gets 165, "0%" gets
        /// 166, and "0.00" again returns 165 without touching the stylesheet.
        /// </summary>
        private uint AddNumberFormat(string cellFormat)
        {
            NumberingFormat numberFormat;
            if (_numberFormats.TryGetValue(cellFormat, out numberFormat))
                return (uint)numberFormat.NumberFormatId;

            numberFormat = new NumberingFormat
            {
                NumberFormatId = ++_numberFormatMaxId,
                FormatCode = (StringValue)cellFormat
            };
            _numberFormats.Add(cellFormat, numberFormat);
            Stylesheet.NumberingFormats.Append(numberFormat);
            Stylesheet.NumberingFormats.Count = (uint)(_numberFormats.Count + 1);
            return (uint)numberFormat.NumberFormatId;
        }

        /// <summary>
        /// Only custom formats are in the dictionary. A built-in id has no entry, so First throws
        /// InvalidOperationException.
        /// </summary>
        internal NumberingFormat GetNumberFormat(uint numberFormatId)
        {
            return _numberFormats.First(nf => nf.Value.NumberFormatId == numberFormatId).Value;
        }

        #endregion

        /// <summary>
        /// The font list is copied to an array on each call, and the font id is its index.
        /// </summary>
        private Font GetFont(uint fontId)
        {
            return Stylesheet.GetFirstChild<Fonts>().OfType<Font>().ToArray()[(int) fontId];
        }

        /// <summary>
        /// A cell with no style falls back to the normal font. Otherwise the font comes from the
        /// FontId of its cell format.
        /// </summary>
        private Font GetCellFont(Cell cell)
        {
            if (cell.StyleIndex == null)
            {
                return GetNormalFont();
            }
            
            uint styleIndex = cell.StyleIndex.Value;
            uint fontId = (uint)GetCellFormat(styleIndex).FontId;

            return GetFont(fontId);
        }

        private WorkbookStylesPart StylesPart => _document.WorkbookPart.WorkbookStylesPart;

        private Stylesheet Stylesheet => StylesPart.Stylesheet;

        /// <summary>
        /// Builds the minimal stylesheet the constructor's counters start from: one Calibri 11
        /// font, two fills (none and gray125), two borders (empty, and thin on all sides), one cell
        /// style format, two cell formats and the "Normal" cell style. Children are appended in the
        /// order the schema requires.
        /// </summary>
        internal static Stylesheet CreateDefaultStylesheet()
        {
            // x14ac is marked ignorable, and both prefixes are declared below so the
            // markup-compatibility attribute resolves.
            Stylesheet stylesheet1 = new Stylesheet { MCAttributes = new MarkupCompatibilityAttributes{Ignorable = "x14ac"}};
            stylesheet1.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            stylesheet1.AddNamespaceDeclaration("x14ac", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac");

            NumberingFormats numberingFormats1 = new NumberingFormats { Count = 0U };

            Fonts fonts1 = new Fonts { Count = 0U, KnownFonts = true };

            Font font1 = new Font();
            FontSize fontSize1 = new FontSize { Val = 11D };
            Color color1 = new Color { Theme = (UInt32Value)1U };
            FontName fontName1 = new FontName { Val = "Calibri" };
            FontFamilyNumbering fontFamilyNumbering1 = new FontFamilyNumbering { Val = 2 };
            FontScheme fontScheme1 = new FontScheme { Val = FontSchemeValues.Minor };

            font1.Append(fontSize1);
            font1.Append(color1);
            font1.Append(fontName1);
            font1.Append(fontFamilyNumbering1);
            font1.Append(fontScheme1);

            fonts1.Append(font1);

            Fills fills1 = new Fills { Count = 2U };

            Fill fill1 = new Fill();
            PatternFill patternFill1 = new PatternFill { PatternType = PatternValues.None };

            fill1.Append(patternFill1);

            Fill fill2 = new Fill();
            PatternFill patternFill2 = new PatternFill { PatternType = PatternValues.Gray125 };

            fill2.Append(patternFill2);

            fills1.Append(fill1);
            fills1.Append(fill2);

            Borders borders1 = new Borders { Count = 2U };

            Border border1 = new Border();
            LeftBorder leftBorder1 = new LeftBorder();
            RightBorder rightBorder1 = new RightBorder();
            TopBorder topBorder1 = new TopBorder();
            BottomBorder bottomBorder1 = new BottomBorder();
            DiagonalBorder diagonalBorder1 = new DiagonalBorder();

            border1.Append(leftBorder1);
            border1.Append(rightBorder1);
            border1.Append(topBorder1);
            border1.Append(bottomBorder1);
            border1.Append(diagonalBorder1);

            Border border2 = new Border();

            LeftBorder leftBorder2 = new LeftBorder { Style = BorderStyleValues.Thin  };
            Color color2 = new Color { Indexed = (UInt32Value)64U };

            leftBorder2.Append(color2);

            RightBorder rightBorder2 = new RightBorder { Style = BorderStyleValues.Thin  };
            Color color3 = new Color { Indexed = (UInt32Value)64U };

            rightBorder2.Append(color3);

            TopBorder topBorder2 = new TopBorder { Style = BorderStyleValues.Thin  };
            Color color4 = new Color { Indexed = (UInt32Value)64U };

            topBorder2.Append(color4);

            BottomBorder bottomBorder2 = new BottomBorder { Style = BorderStyleValues.Thin   };
            Color color5 = new Color { Indexed = (UInt32Value)64U };

            bottomBorder2.Append(color5);
            DiagonalBorder diagonalBorder2 = new DiagonalBorder();

            border2.Append(leftBorder2);
            border2.Append(rightBorder2);
            border2.Append(topBorder2);
            border2.Append(bottomBorder2);
            border2.Append(diagonalBorder2);

            borders1.Append(border1);
            borders1.Append(border2);

            CellStyleFormats cellStyleFormats1 = new CellStyleFormats { Count = 1U };
            CellFormat cellFormat1 = new CellFormat { NumberFormatId = 0U, FontId = 0U, FillId = 0U, BorderId = 0U };

            cellStyleFormats1.Append(cellFormat1);

            CellFormats cellFormats1 = new CellFormats { Count = 2U };
            CellFormat cellFormat2 = new CellFormat { NumberFormatId = 0U, FontId = 0U, FillId = 0U, BorderId = 0U, FormatId = 0U };
            // Style index 1 references border 1, so cells given StyleIndex 1 get a thin border on
            // every side without calling AddCellFormat.
            CellFormat cellFormat3 = new CellFormat { NumberFormatId = 0U, FontId = 0U, FillId = 0U, BorderId = 1U, FormatId = 0U, ApplyBorder = true };

            cellFormats1.Append(cellFormat2);
            cellFormats1.Append(cellFormat3);

            CellStyles cellStyles1 = new CellStyles { Count = (UInt32Value)1U };
            // GetNormalFont looks up the style named "Normal" here.
            CellStyle cellStyle1 = new CellStyle { Name = "Normal", FormatId = (UInt32Value)0U, BuiltinId = (UInt32Value)0U };

            cellStyles1.Append(cellStyle1);
            DifferentialFormats differentialFormats1 = new DifferentialFormats { Count = (UInt32Value)0U };
            TableStyles tableStyles1 = new TableStyles { Count = (UInt32Value)0U, DefaultTableStyle = "TableStyleMedium2", DefaultPivotStyle = "PivotStyleLight16" };

            stylesheet1.Append(numberingFormats1);
            stylesheet1.Append(fonts1);
            stylesheet1.Append(fills1);
            stylesheet1.Append(borders1);
            stylesheet1.Append(cellStyleFormats1);
            stylesheet1.Append(cellFormats1);
            stylesheet1.Append(cellStyles1);
            stylesheet1.Append(differentialFormats1);
            stylesheet1.Append(tableStyles1);
            return stylesheet1;
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes only the package. The memory stream stays open so Close can return it, and
        /// calling this directly instead of Close skips the workbook save.
        /// </summary>
        public void Dispose()
        {
            _document.Dispose();
        }

        #endregion
    }

}
