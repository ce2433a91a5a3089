/*
 * Builds one table row in PDFlib, one cell at a time. Each Add turns a style (the given one or the
 * row's) into PDFlib option strings and places the cell with add_table_cell at the current column.
 * It then advances the column position by the span and records a Cell carrying a match box name,
 * so the cell can be found again after the table is fitted. Text cells go through a textflow that
 * may also hold an empty match box reserving room for an image. Image-only cells put the image
 * straight into the table cell and raise the row height for later cells.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Ixbedor.Insight.Pdf.Settings;
using PDFlib_dotnet;

namespace Ixbedor.Insight.Pdf
{
    public class CellsCollection : IEnumerable<Cell>
    {
        private readonly PdfGraphics _graphics;
        private readonly Row _row;
        /// <summary>
        /// Zero-based column where the next cell starts; PDFlib receives it plus one.
        /// </summary>
        private int _lastAddCellIndex;
        /// <summary>
        /// Row height passed to every later cell of this row; starts at 10 and only grows when
        /// image cells need more.
        /// </summary>
        private double _minRowHieght = 10;

        private List<Cell> Cells { get; } = new List<Cell>();

        public CellsCollection(Row row)
        {
            _row = row;
            _graphics = _row.Table.Graphics;
        }

        public IEnumerator<Cell> GetEnumerator()
        {
            return Cells.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(string text, string url, int colspan, TableStyle cellStyle = null)
        {
            Add(text, colspan, cellStyle);
        }

        public void Add(string text, int colspan, TableStyle cellStyle = null)
        {
            AddInner(text, colspan, cellStyle, null, 0, PictureAlignment.Center, SizeMode.Clip, true);
        }

        public void Add(string text, int colspan, int rowSpan, TableStyle cellStyle = null)
        {
            AddInner(text, colspan, rowSpan, cellStyle, null, 0, PictureAlignment.Center, SizeMode.Clip, true);
        }

        private Cell AddInner(string text, int colspan, TableStyle cellStyle, Image image, int imageHeight, PictureAlignment tableStyle,
                              SizeMode getStyle,
                              bool textBelowImage)
        {
            return AddInner(text, colspan, 1, cellStyle, image, imageHeight, tableStyle, getStyle, textBelowImage);
        }

        private Cell AddInner(string text, int colspan, int rowSpan, TableStyle cellStyle, Image image, int imageHeight, PictureAlignment tableStyle,
                              SizeMode getStyle,
                              bool textBelowImage)
        {
            TableStyle cs = cellStyle ?? _row.RowStyle;

            int fontId = cs.Font.GetFontId(_graphics);
            MatchBoxSetting mbs = CreateMatchbox();

            Table table = _row.Table;

            // The margin adds the border width to the padding so text clears the lines that
            // Cell.DrawBorder strokes inside the match box.
            double padding = table.CellPadding + (cs.Border?.LineWidth ?? 0);
            // Width of the starting column only, also used for spanning cells and for choosing the
            // fit options below.
            double colwidth = table.Columns[_lastAddCellIndex];
            // -1 asks PDFlib for a new textflow; each add_textflow returns the handle to continue
            // with.
            int tflow = -1;

            // With textBelowImage false the image box is appended before the text; with true it is
            // appended after it.
            if (!textBelowImage && image != null)
            {
                tflow = AddImageBox(_graphics, tflow, imageHeight, cs);
            }

            PDFlib p = _graphics.PdfLib;
            tflow = p.add_textflow(tflow, text,
                                   FormattableString.Invariant($" font={fontId} fontsize={cs.FontSize} leading=100%  fillcolor={{{cs.TextColor.GetSettings()}}} strokecolor={{{cs.TextColor.GetSettings()}}} alignment={PdfGraphics.TextAlignmentOpt(cs.TextAlign)} hyphenchar=none adjustmethod=split"));

            if (textBelowImage && image != null)
            {
                tflow = AddImageBox(_graphics, tflow, imageHeight, cs);
            }

            // Columns narrower than 20 use fitmethod auto, wider ones clip. Below 5 no textflow is
            // attached at all and the margin is dropped, so such a cell shows only its fill.
            string fitOption = $" textflow={tflow} fittextflow={{ firstlinedist=capheight fitmethod={(colwidth < 20 ? "auto" : "clip")} verticalalign={cs.VerticalAlignment}}} ";
            if (colwidth < 5)
            {
                padding = 0;
                fitOption = "";
            }

            // fillcolor sits inside the matchbox braces: the string opens matchbox={ and the final
            // two braces close fillcolor and then matchbox.
            string opt = fitOption + FormattableString.Invariant($" colwidth={colwidth} colspan={colspan} rowspan={rowSpan} margin={padding} matchbox={{{mbs.GetSettings()}") +
                         $" fillcolor ={{ {cs.BackColor.GetSettings().DefaultIfEmpty("none")}}}}}";
            opt += FormattableString.Invariant($" rowheight={ _minRowHieght}");
            // On the first cell the handle is -1, so add_table_cell creates the table; the
            // returned handle is stored for later cells and for fitting.
            table.TableHandler = p.add_table_cell(table.TableHandler, _lastAddCellIndex + 1, _row.Index + 1, "", opt);
            _lastAddCellIndex += colspan;
            // The Cell keeps the same match box name so AfterFit can look it up; Cells.Count at
            // naming time made that name distinct within the row.
            var myCell = new Cell(mbs.Name, _row)
            {
                Text = text,
                Image = image,
                Align = tableStyle,
                SizeMode = getStyle,
                Style = cs,
                ColSpan = colspan,
                RowSpan = rowSpan,
                ImageHeight = imageHeight,
                VarticalAlign = cs.VerticalAlignment
            };

            Cells.Add(myCell);
            return myCell;
        }

        public void Add(Image image, int imageHeight, PictureAlignment tableStyle, SizeMode getStyle, string text, bool textBelowImage, int colspan, TableStyle cellStyle = null)
        {
            AddInner(text, colspan, cellStyle, image, imageHeight, tableStyle, getStyle, textBelowImage);
        }

        /// <summary>
        /// Reserves image space inside the textflow as an empty match box with the image suffix
        /// that Cell.AfterFit looks for. The Cell is not yet added, so CreateMatchbox yields the
        /// same base name as the cell's own box. Height follows the font's ascender and descender,
        /// width is imageHeight, and the second call closes the box.
        /// </summary>
        private int AddImageBox(PdfGraphics graphics, int textflow, int imageHeight, TableStyle style)
        {
            MatchBoxSetting mbs = CreateMatchbox();
            mbs.Name += "image";
            mbs.BoxHeight = "ascender descender";
            mbs.BoxWidth = imageHeight.ToString();

            string option = $"matchbox={{{mbs.GetSettings()}}}" + style.Font.GetFontOpt(graphics, style.FontSize);
            textflow = graphics.PdfLib.add_textflow(textflow, "", option);
            textflow = graphics.PdfLib.add_textflow(textflow, "", "matchbox=end");
            return textflow;
        }

        public void Add(Image image, TableStyle cellStyle)
        {
            TableStyle cs = cellStyle ?? _row.RowStyle;

            PDFlib p = _graphics.PdfLib;
            Table table = _row.Table;
            MatchBoxSetting mbs = CreateMatchbox();
            int ih = p.LoadImage(image);
            int padding = table.CellPadding;
            double colwith = table.Columns[_lastAddCellIndex];
            System.Windows.Size sz = _graphics.GetImageSize(ih);
            // Row height keeps the image's aspect ratio at the column width: a 200 by 100 image in
            // a 100-wide column gives ratio 2 and height 50, so _minRowHieght becomes 50 for this
            // and all later cells of the row.
            double imageRatio = sz.Width / sz.Height;
            double rowHight = colwith / imageRatio;
            _minRowHieght = Math.Max(_minRowHieght, rowHight);

            string imageopt = $" image={ih}";
            imageopt += FormattableString.Invariant($" colwidth={colwith}");
            imageopt += FormattableString.Invariant($" rowHeight={_minRowHieght}");
            imageopt += $" margin={padding}";

            imageopt += " matchbox={ ";
            imageopt += $" fillcolor={{ {cs.BackColor.GetSettings().DefaultIfEmpty("none")}}} ";
            imageopt += $"{mbs.GetSettings()}";
            imageopt += " }";
            Logger.Debug(imageopt);

            table.TableHandler = p.add_table_cell(table.TableHandler, _lastAddCellIndex + 1, _row.Index + 1, "", imageopt);
            _lastAddCellIndex += 1;

            // No Image is set on this Cell, so AfterFit only draws its border; PDFlib places the
            // picture through the image option.
            var myCell = new Cell(mbs.Name, _row)
                         {
                             Style = cs,
                             VarticalAlign = cs.VerticalAlignment
                         };
            Cells.Add(myCell);
        }

        public void Add(string text)
        {
            Add(text, 1, _row.RowStyle);
        }

        /// <summary>
        /// The name joins the table's UniqId, the row index and the number of cells already in this
        /// row, so names differ across tables, rows and cells.
        /// </summary>
        private MatchBoxSetting CreateMatchbox()
        {
            return new MatchBoxSetting
                   {
                       Name = $"TableCell{_row.Table.UniqId}_{_row.Index}_{Cells.Count}"
                   };
        }

        /// <summary>
        /// The image is not built here. The callback runs after the table is fitted, asks spark for
        /// an image of the cell's inner height, and stretches it over Bound.
        /// </summary>
        public void Add(Func<double, Image> spark, TableStyle cellStyle)
        {
            AddInner("", 1, cellStyle, null, 0, PictureAlignment.Center, SizeMode.Stretch, true)
                .AfterFit((myCell, graphics) =>
                          {
                              Image img = spark.Invoke(myCell.Bound.Height);
                              graphics.DrawImage(img, myCell.Bound, PictureAlignment.Center, SizeMode.Stretch);
                          });
        }

        /// <summary>
        /// Moves the column position right by colSpan without creating a PDFlib cell or a Cell, so
        /// the next Add starts that many columns further on.
        /// </summary>
        public void AddFake(int colSpan)
        {
            _lastAddCellIndex += colSpan;
        }
    }
}
