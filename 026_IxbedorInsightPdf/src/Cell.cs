/*
 * Represents one placed table cell and does its drawing after PDFlib has fitted the table.
 * CellsCollection creates each Cell with the name of the match box it gave the PDFlib cell. After
 * fit_table, Table calls AfterFit, which finds that match box on the page, strokes the border
 * according to the table's gridline setting, and fits an optional image inside. It then runs a
 * registered callback with the final inner bounds.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using Ixbedor.Insight.Pdf.Settings;
using PDFlib_dotnet;

namespace Ixbedor.Insight.Pdf
{
    public class Cell
    {
        private readonly Row _row;

        /// <summary>
        /// Optional callback run last in AfterFit, once Bound holds the inner rectangle; generated
        /// images are drawn through it at the fitted size.
        /// </summary>
        private Action<Cell, PdfGraphics> _affterFitAction;

        public Cell(string matchBoxName, Row row)
        {
            _row = row;
            MatchBoxName = matchBoxName;
        }

        public Image Image { get; set; }

        private string MatchBoxName { get; }

        public PictureAlignment Align { get; set; }

        public SizeMode SizeMode { get; set; }

        public TableStyle Style { get; set; }

        public Rect Bound { get; private set; }

        public int ColSpan { get; set; }

        public int RowSpan { get; set; }

        public int ImageHeight { get; set; }

        public string Text { get; set; }

        public VerticalAlignment VarticalAlign { get; set; }

        internal void AfterFit(Action<Cell, PdfGraphics> action)
        {
            _affterFitAction = action;
        }

        internal void AfterFit(PdfGraphics graphics)
        {
            // Bound must be set first because the image fallback and the callback both read it; it
            // stays Rect.Empty when no non-empty match box of this name is on the page.
            Bound = DrawBorder(graphics);

            if (Image != null)
            {
                PDFlib p = graphics.PdfLib;
                // Prefers the match box with the image suffix that CellsCollection.AddImageBox
                // places inside the textflow; when there is none, First falls back to the whole
                // cell Bound.
                Rect rect = p.GetMatchBoxes(MatchBoxName + "image")
                             .Select(mb => mb.Bound)
                             .Concat(new[]
                             {
                                 Bound
                             })
                             .First();

                if (!rect.IsEmpty)
                {
                    int ih = p.LoadImage(Image);
                    FitImageInner(p, ih, rect);
                    p.close_image(ih);
                }
            }

            _affterFitAction?.Invoke(this, graphics);
        }

        private void FitImageInner(PDFlib p, int ih, Rect bound)
        {
            System.Windows.Point location = bound.BottomLeft;
            p.FitImage(ih, location,
                       new FitImageSetting
                       {
                           BoxSize = bound.Size,
                           Position = Align == PictureAlignment.Center ? "center" : "left top",
                           FitMethod = FitMethod.Meet
                       });
        }

        /// <summary>
        /// Uses only the first non-empty match box of this name and returns its rectangle shrunk
        /// inside the drawn lines. With LineWidth 2, radius is 0.5 and width is 1: Horizontal first
        /// shrinks 0.4 at top and bottom, draws 1-wide lines, then shrinks 0.6 more, 1.0 per side
        /// in all. Both does the same on all four sides, while other gridline values or a null
        /// border leave the rectangle unchanged.
        /// </summary>
        private Rect DrawBorder(PdfGraphics graphics)
        {
            EGridlines lines = _row.Table.ShowLines;
            foreach (MatchBox mb in graphics.PdfLib.GetMatchBoxes(MatchBoxName).ToList().Where(b => !b.Bound.IsEmpty))
            {
                Rect rect = mb.Bound;
                Border border = Style.Border;
                if (border != null)
                {
                    const double k = 0.1;
                    double radius = border.LineWidth / 4.0;
                    double width = border.LineWidth / 2.0;

                    if (lines == EGridlines.Horizontal)
                    {
                        rect.Inflate(0, -radius + k);
                        graphics.DrawLine(rect.TopLeft, rect.TopRight, width, border.Color, LineStyle.Solid);
                        graphics.DrawLine(rect.BottomLeft, rect.BottomRight, width, border.Color, LineStyle.Solid);
                        rect.Inflate(0, -width - k + radius);
                    }
                    else if (lines == EGridlines.Both)
                    {
                        rect.Inflate(-radius + k, -radius + k);
                        graphics.DrawRectangle(rect, width, border.Color);
                        rect.Inflate(-width - k + radius, -width - k + radius);
                    }
                }

                return rect;
            }

            return Rect.Empty;
        }
    }
}
