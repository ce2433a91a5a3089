/*
 * Wraps a PDFlib instance with drawing helpers for rectangles, lines, images, clipping and text
 * boxes, turning WPF/GDI geometry and PdfColor values into PDFlib calls and option strings.
 * Overloads funnel into one full-parameter method per shape, so defaults such as line width and
 * fill-versus-stroke are decided there. Colours are applied through SetColor before a path is
 * painted. PDFlib's graphics state persists between calls, so a colour or line width set by one
 * call stays in effect for the next unless it is changed. Text boxes delegate to TextArea, and
 * font questions go to the shared FontManager.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows;
using IxbeDor.Insight.Common;
using Ixbedor.Insight.Pdf.Fonts;
using PDFlib_dotnet;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Ixbedor.Insight.Pdf
{
    public class PdfGraphics
    {
        public readonly PDFlib PdfLib;
        private readonly FontManager _fontManager;

        internal PdfGraphics(PDFlib pdfLib, FontManager fontManager)
        {
            PdfLib = pdfLib;
            _fontManager = fontManager;
        }


        public void DrawRectangle(Rect rect, double lineWidth, PdfColor lineColor)
        {
            DrawRectangle(rect.X, rect.Y, rect.Width, rect.Height, lineWidth, LineStyle.Solid,
                lineColor, PdfColor.Empty, GraphicsMode.stroke);
        }

        /// <summary>
        /// A zero line width skips setlinewidth, and an Empty stroke colour leaves the stroke
        /// colour untouched; only the fill is painted.
        /// </summary>
        public void DrawRectangle(Rect rect, PdfColor fillColor)
        {
            DrawRectangle(rect.X, rect.Y, rect.Width, rect.Height, 0, LineStyle.Solid,
                PdfColor.Empty, fillColor, GraphicsMode.fill);
        }

        public void DrawRectangle(double x, double y, double width, double height, LineStyle lineStyle,
            PdfColor lineColor, PdfColor fillColor, GraphicsMode mode)
        {
            DrawRectangle(x, y, width, height, 1, lineStyle, lineColor, fillColor, mode);
        }

        /// <summary>
        /// Callers pass the top edge as y, and PDFlib receives y + height as the rectangle corner.
        /// ClipRectangle uses the same convention through rect.Bottom, and DrawImage does the same
        /// for fit_image.
        /// </summary>
        public void DrawRectangle(double x, double y, double width, double height, double lineWidth, LineStyle lineStyle,
            PdfColor lineColor, PdfColor fillColor, GraphicsMode mode)
        {
            SetColor(GraphicsMode.stroke, lineColor);
            SetColor(GraphicsMode.fill, fillColor);

            // A width of 0 or less keeps whatever line width was set last.
            if (lineWidth > 0) PdfLib.setlinewidth(lineWidth);
            PdfLib.rect(x, y + height, width, height);
            // Only fill mode fills; any other mode strokes the outline, so a fill colour set above
            // has no visible effect in that case.
            if (mode == GraphicsMode.fill)
                PdfLib.fill();
            else
                PdfLib.stroke();
        }

        internal void SetColor(GraphicsMode mode, PdfColor color)
        {
            // Empty is a no-op, so the previous colour of that kind remains active; otherwise the
            // option reads like strokecolor={rgb 1 0 0}.
            if (color == PdfColor.Empty) return;
            string type = mode == GraphicsMode.stroke ? "strokecolor" : "fillcolor";
            PdfLib.graphics_option = $"{type}={{{color.GetSettings()}}}";
        }


        public void DrawImage(Image image, Rect rect, PictureAlignment pictureAlignment, SizeMode sizeMode)
        {
            DrawImage(image, rect.X, rect.Y, rect.Width, rect.Height, pictureAlignment, sizeMode);
        }  
        
        public void DrawImage(Image image, double x, double y, double width, double height, PictureAlignment pictureAlignment, SizeMode sizeMode)
        {
            //Image
            ImageConverter converter = new ImageConverter();
            var imgArray = (byte[]) converter.ConvertTo(image, typeof(Byte[]));

            DrawImage(imgArray, x, y, width, height, pictureAlignment, sizeMode);
        }

        public void DrawImage(Image image, double x, double y, double width, double height, SizeMode mode, object o)
        {
            DrawImage(image, x, y, width, height, PictureAlignment.TopLeft, mode);
        }
            
        public void DrawImage(Uri image, double x, double y, double width, double height, PictureAlignment pictureAlignment, SizeMode sizeMode)
        {
            using (WebClient client = new WebClient())
            {
                // The whole image is downloaded synchronously before drawing, and a download
                // failure throws from DownloadData.
                var data = client.DownloadData(image);
                DrawImage(data, x, y, width, height, pictureAlignment, sizeMode);
            }
        }

        /// <summary>
        /// Loads the bytes through a PDFlib virtual file with a fixed name, so that file must be
        /// deleted before the next call reuses the name. Both the failure path and the success path
        /// delete it.
        /// </summary>
        public void DrawImage(byte[] image, double x, double y, double width, double height, PictureAlignment pictureAlignment, SizeMode sizeMode)
        {

            PdfLib.create_pvf("/pvf/image", image, "");

            var imageHandler = PdfLib.load_image("auto", "/pvf/image", "");
            // load_image returns -1 on failure; the virtual file is deleted before throwing.
            if (imageHandler == -1)
            {
                var error = PdfLib.errmsg;
                PdfLib.delete_pvf("/pvf/image");
                throw new Exception("Error: " + error);
            }

            // Numbers go through FormattableString.Invariant so decimals use a dot; width 100.5,
            // height 50, Center and Zoom give boxsize={100.5 50} position={center}
            // fitmethod={auto}.
            var options = FormattableString.Invariant($"boxsize={{{width} {height}}} position={{{PositionOtp(pictureAlignment)}}} ") +
                          $"fitmethod={{{SizeModeOpr(sizeMode)}}}";
            PdfLib.fit_image(imageHandler, x, y + height, options);
            PdfLib.close_image(imageHandler);
            PdfLib.delete_pvf("/pvf/image");
        }

        /// <summary>
        /// Maps SizeMode to PDFlib fitmethod keywords; values without a case throw.
        /// </summary>
        public static string SizeModeOpr(SizeMode mode)
        {
            switch (mode)
            {
                case SizeMode.Stretch:
                    return "entire";
                case SizeMode.Zoom:
                    return "auto";
                case SizeMode.Clip:
                    return "clip";
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }


        /// <summary>
        /// Only Center and TopLeft have a position keyword; any other alignment throws.
        /// </summary>
        public static string PositionOtp(PictureAlignment pictureAlignment)
        {
            switch (pictureAlignment)
            {
                case PictureAlignment.Center:
                    return "center";
                case PictureAlignment.TopLeft:
                    return "left top";
                default:
                    throw new ArgumentOutOfRangeException(nameof(pictureAlignment), pictureAlignment, null);
            }
        }

        public static string TextAlignmentOpt(System.Windows.TextAlignment alignment)
        {
            // Lowercases the enum name for use as the textflow alignment option; e.g. Justify
            // becomes justify.
            return alignment.ToString().ToLower();
        }

        public void DrawTextArea(double x, double y, TextArea textArea)
        {
            textArea.Draw(x, y);
        }

        /// <summary>
        /// Sets the line width and colour, then strokes a single straight segment from the first
        /// point to the second.
        /// </summary>
        public void DrawLine(double x1, double y1, double x2, double y2, double thickness, LineStyle solid, PdfColor pdfColor)
        {
            PdfLib.setlinewidth(thickness);
            SetColor(GraphicsMode.stroke, pdfColor);
            PdfLib.moveto(x1, y1);
            PdfLib.lineto(x2, y2);
            PdfLib.stroke();
        }

        public void DrawLine(System.Windows.Point p1, System.Windows.Point p2, double thickness, PdfColor pdfColor, LineStyle lineStyle = LineStyle.Solid)
        {
            DrawLine(p1.X, p1.Y, p2.X, p2.Y, thickness, lineStyle, pdfColor);
        }

        public void DrawTextBox(Rect rect, string text, PdfTextStyle currentPdfStyle, double padding = 0)
        {
            DrawTextBox(rect.X, rect.Y, rect.Width, rect.Height, text, currentPdfStyle, currentPdfStyle.Alignment, false, padding, PdfColor.Empty, null);
        }

        public void DrawTextBox(Rect rect, string text, PdfTextStyle currentPdfStyle, 
            System.Windows.TextAlignment textAlignment, bool rtl, double padding, PdfColor bkcolor, Border border)
        {
            DrawTextBox(rect.X, rect.Y, rect.Width, rect.Height, text, currentPdfStyle, textAlignment, false, padding, bkcolor, border);
        }

        /// <summary>
        /// The border is stroked first with no fill. The text is then laid into a TextArea of the
        /// same size and centred vertically within it.
        /// </summary>
        public void DrawTextBox(double x, double y, double width, double height, string text, PdfTextStyle currentPdfStyle, 
            System.Windows.TextAlignment textAlignment, bool rtl, double padding, PdfColor bkcolor, Border border, bool oneline = false)
        {
            if (border != null)
                DrawRectangle(x, y, width, height, border.LineWidth, border.Style, border.Color, PdfColor.Empty, GraphicsMode.stroke);

            var textArea = CreateTextArea(width, height);
            textArea.OneLine = oneline;
            textArea.Alignment = textAlignment;
            textArea.Padding = new Padding(padding);
            textArea.AddContent(text, currentPdfStyle);
            textArea.Draw(x, y, VerticalAlignment.Center);
        }

        public TextArea CreateTextArea(double width, double height = 0)
        {
            return new TextArea(width, height, this);
        }

        public Table CreateTable(TableStyle style = null)
        {
            return new Table(style, this);
        }

        /// <summary>
        /// Reads the width and height that PDFlib's info_image reports for an already loaded image
        /// handle.
        /// </summary>
        public Size GetImageSize(int image)
        {
            double height = PdfLib.info_image(image, "height", "");
            double width = PdfLib.info_image(image, "width", "");
            return new Size(width, height);
        }

        /// <summary>
        /// Wraps the error number, API name and message that PDFlib recorded last into an
        /// exception.
        /// </summary>
        public void ThrowError()
        {
            throw new PDFlibException(PdfLib.errnum, PdfLib.apiname, PdfLib.errmsg);
        }

        /// <summary>
        /// Saves the graphics state and clips to the rectangle; disposing the returned object
        /// restores the state, so nested clips must be disposed in the reverse order of their
        /// creation.
        /// </summary>
        public IDisposable ClipRectangle(Rect rect)
        {
            PdfLib.save();
            PdfLib.rect(rect.X, rect.Bottom, rect.Width, rect.Height);
            PdfLib.clip();
            return Disposable.Create(() => PdfLib.restore());
        }

        public string GetFontOptions(PdfFont pdfFont, double fontSize)
        {
            return _fontManager.GetFontOptions(pdfFont, fontSize);
        }

        public int GetFontId(PdfFont pdfFont)
        {
            return _fontManager.GetFontId(pdfFont);
        }
    }
}
