/*
 * Builds a PDFlib textflow piece by piece and renders it inside a padded box. AddContent adds
 * styled text runs, optionally as hyperlinks; AddImageContent reserves an inline matchbox for a
 * small image; AddImage inserts a marker that makes fitting stop so a block image can be placed
 * between lines. Draw measures the height when none is set, fits the flow into a PDFlib template,
 * places the template, adds link annotations and then deletes the flow. Content must be added
 * before Draw or MeasureHeight, and after Draw the area is empty again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using Ixbedor.Insight.Pdf.Settings;
using PDFlib_dotnet;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Ixbedor.Insight.Pdf
{
    /// <summary>
    /// Four independent paddings: Height sums top and bottom and Widht sums left and right, so new
    /// Padding(5) has a Height of 10 and a Widht of 10.
    /// </summary>
    public struct Padding
    {
        public static Padding Empty = new Padding(0);

        public Padding(double padding)
        {
            BottomPad = TopPad = LeftPad = RightPad = padding;
        }

        public double LeftPad { get; set; }

        public double RightPad { get; set; }

        public double TopPad { get; set; }

        public double BottomPad { get; set; }

        public double Height => BottomPad + TopPad;
        public double Widht => LeftPad + RightPad;
    }



    public class TextArea
    {
        private const string ImagePrefix = "image_";
        /// <summary>
        /// Shared across all instances and incremented in each constructor; the matchbox names for
        /// links and inline images embed its current value.
        /// </summary>
        private static long _uniqId = 0;
        private readonly PdfGraphics _graphics;
        private bool _contentAdded;
        private readonly List<ImageBoxe> _images = new List<ImageBoxe>();
        private readonly List<LinkBox> _links = new List<LinkBox>();
        /// <summary>
        /// Keyed by the image_ marker name that the textflow returns when it reaches a block image.
        /// </summary>
        private readonly Dictionary<string, ImageInFlow> _imageInFlows = new Dictionary<string, ImageInFlow>();
        /// <summary>
        /// PDFlib textflow handle; -1 means there is no flow yet, and the first add_textflow call
        /// with -1 creates one.
        /// </summary>
        private int _handler = -1;
        /// <summary>
        /// Pending option that applies to the next run only, such as nextparagraph from NewPara;
        /// each add clears it.
        /// </summary>
        private string _additionOpt = "";
        private struct LinkBox { public int ActionId; public string BoxName; public MatchBox[] Boxes { get; set; } }
        private struct ImageBoxe { public int ImageId; public string BoxName; }
        private struct ImageInFlow { public int ImageHnd; public Size Size; public TextAlignment Alignment; }

        public TextArea(double width, double height, PdfGraphics graphics)
        {
            _graphics = graphics;
            Width = width;
            Height = height;
            Interlocked.Increment(ref _uniqId);
        }

        public double Width { get; set; }

        public double Height { get; set; }

        public TextAlignment Alignment { get; set; }

        public Padding Padding { get; set; }

        public bool OneLine { get; set; }

        public void AddContent(string text, PdfTextStyle textStyle)
        {
            AddContentInner(text, textStyle, null);
        }

        private void AddContentInner(string text, PdfTextStyle textStyle, string boxName)
        {
            // The option list starts with the font options, followed by the text colour for fill
            // and stroke, the alignment, and a matchbox that paints the run's background and
            // border. The box is pushed outward by the border width on every side.
            var buffer = new StringBuilder(textStyle.Font.GetFontOpt(_graphics, textStyle.Fontsize));

            if (textStyle.TextColor != PdfColor.Empty)
            {
                buffer.Append(" fillcolor={").Append(textStyle.TextColor.GetSettings()).Append("}");
                buffer.Append(" strokecolor={").Append(textStyle.TextColor.GetSettings()).Append("}");
            }

            buffer.Append(" alignment=").Append(PdfGraphics.TextAlignmentOpt(Alignment));
            buffer.Append(" adjustmethod=nofit");

            var border = textStyle.Border ?? new Border();
            MatchBoxSetting boxSettings = new MatchBoxSetting()
            {
                Name = boxName,
                FillColor = textStyle.BackColor,
                StrokeColor = border.Color,
                Round = border.Radius,
                BorderWidth = border.LineWidth,
                BoxHeight = "fontsize descender",
                BoxWidth = text == null ? "100%" : null,
                OffsetLeft = -border.LineWidth,
                OffsetTop = -border.LineWidth,
                OffsetBottom = border.LineWidth,
                OffsetRight = border.LineWidth,
                Linecap = "projecting"
            };

            buffer.AppendFormat(" matchbox={{{0}}}", boxSettings.GetSettings());

            var options = buffer.ToString();
            Logger.Debug("{0}: {1}", text, options);

            // The run is followed by an empty run with matchbox=end, so the box closes around this
            // run only.
            _handler = _graphics.PdfLib.add_textflow(_handler, text, $"{options} {_additionOpt}");
            _handler = _graphics.PdfLib.add_textflow(_handler, "", "matchbox=end");

            _contentAdded = true;
            _additionOpt = "";
        }

        public void NewPara(TextAlignment textAlignment)
        {
            Alignment = textAlignment;
            // nextparagraph is queued only once something has been added, so the first paragraph
            // does not start with a break.
            if (_contentAdded) _additionOpt = "nextparagraph";
        }

        public void AddContent(string text, PdfTextStyle textStyle, string hyperlink)
        {
            // A URI action is created first. Its id goes into the box name (e.g. _uniqId 7 and
            // action 3 give link73) and is used later to attach annotations to that box.
            int actionId = _graphics.PdfLib.create_action("URI", "url={" + hyperlink + "}");
            var link = $"link{_uniqId}{actionId}";
            AddContentInner(text, textStyle, link);
            _links.Add(new LinkBox { BoxName = link, ActionId = actionId });
        }

        public void Draw(double x, double y, VerticalAlignment alignment = VerticalAlignment.Top)
        {
            if (_handler == -1) return;
            // An unset height is measured: with padding 5 on all sides and 40 measured, Height
            // becomes 50, and the fit box below is Width minus 10 wide and 40 high.
            if (Height == 0) Height = MeasureHeight() + Padding.Height;

            var fitRect = new Rect( 0 , 0 , Width, Height);

            // A single-line area gets an unbounded width so the text never wraps.
            if (OneLine) fitRect.Width = int.MaxValue;

            fitRect.X += Padding.LeftPad;
            fitRect.Y += Padding.TopPad;

            fitRect.Width -= Padding.Widht;
            fitRect.Height -= Padding.Height;

            // The flow is fitted into a template at its own origin, and the finished template is
            // then placed once on the page.
            var templateId = _graphics.PdfLib.begin_template_ext(fitRect.Width, fitRect.Height, "");

            var textFlowRect = Rect.Offset(fitRect, -fitRect.X, -fitRect.Y);
            FitTextFlow(alignment, textFlowRect);

            _graphics.PdfLib.end_template_ext(fitRect.Width, fitRect.Height);

            // The template is placed at the padded left edge and at the bottom edge minus the
            // bottom padding, which matches the y + height convention of PdfGraphics.
            var position = new Point(x + Padding.LeftPad, y + Height - Padding.BottomPad);
            _graphics.PdfLib.FitImage(templateId, position,
                new FitImageSetting()
                {
                    BoxSize = fitRect.Size,
                    FitMethod = FitMethod.Meet
                });

            var outerRect = Rect.Offset(fitRect, x, y);
            CreateAnnotation(outerRect);

            // Deleting the flow and resetting the handle make a second Draw return at once; new
            // content starts a fresh flow.
            _graphics.PdfLib.delete_textflow(_handler);
            _handler = -1;
        }

        public double MeasureHeight()
        {
            if (_handler == -1) return 0;

            // Blind fitting lays the text out without drawing it. Rewind is 1 only on the first
            // call, so layout starts from the flow's beginning, and 0 afterwards so later calls
            // continue.
            var attr = new TextFlowFitSetting()
            {
                Rewind = 1,
                FitMethod = FitMethod.NoFit,
                Blind = true
            };

            uint onepage = 1000;
            var fitRect = new Rect() {Width = (OneLine ? int.MaxValue : Width) - Padding.Widht, Height = onepage};

            string result;

            do
            {
                result = _graphics.PdfLib.FitTextFlow(_handler, fitRect, attr);
                attr.Wrap = "";
                attr.Rewind = 0;

                // The flow stopped at a block image marker. The image's height is added to the
                // running offset, and the text resumes wrapping around the image rectangle; e.g.
                // position (0, 120) and size 50 by 40 give boxes = { {0 120 50 80} }.
                if (result.StartsWith(ImagePrefix))
                {
                    var image = _imageInFlows[result];
                    Size size = (image.Size.IsEmpty == false ? image.Size : _graphics.GetImageSize(image.ImageHnd));
                    TextAlignment alignment = image.Alignment;
                    Point position = GetImagePosition(fitRect, size, alignment);

                    fitRect.Y += size.Height;

                    string wrapString = null;

                    var prms = new[]
                    {
                        position.X,
                        position.Y,
                        position.X + size.Width,
                        position.Y - size.Height,
                    };
                    var sprms = prms.Select(s => s.ToString(System.Globalization.CultureInfo.InvariantCulture)); ;

                    wrapString = " boxes = { {" + string.Join(" ", sprms) + "} }";
                    attr.Wrap = wrapString;
                }
            } while (result.StartsWith(ImagePrefix));

            Logger.Trace(result);
            // The total is the height of the skipped images plus the text height of the last fit.
            return (fitRect.Y + _graphics.PdfLib.info_textflow(_handler, "textHeight"));
        }

        /// <summary>
        /// Runs the same stop-and-resume loop as MeasureHeight but draws: each block image is
        /// fitted with a matchbox named after its marker, and the next call wraps text around that
        /// matchbox.
        /// </summary>
        private void FitTextFlow(VerticalAlignment alignment, Rect fitRect)
        {
            var p = _graphics.PdfLib;

            var attr = new TextFlowFitSetting()
            {
                Rewind = 1,
                VerticalAlign = alignment,
                FitMethod = FitMethod.NoFit,
            };

            string result;

            do
            {
                result = _graphics.PdfLib.FitTextFlow(_handler, fitRect, attr);
                attr.Wrap = "";
                attr.Rewind = 0;

                if (result.StartsWith(ImagePrefix, StringComparison.Ordinal))
                {
                    var fit = FitImage(result, fitRect);
                    fitRect.Y += fit.Height;

                    // The doubled braces produce usematchboxes ={{image_N}} in the option text.
                    attr.Wrap = $"usematchboxes ={{{{{result}}}}}";
                }

            } while (result.StartsWith(ImagePrefix, StringComparison.Ordinal));
            
            // Link boxes are read only after fitting, once their positions are known. Each struct
            // is copied, updated and stored back because list elements are values.
            for (var i = 0; i < _links.Count; i++)
            {
                var link = _links[i];
                link.Boxes = p.GetMatchBoxes(link.BoxName).ToArray();
                _links[i] = link;
            }

            FitImages(p);
        }

        /// <summary>
        /// Box bounds are relative to the template, so each one is shifted by the area's outer
        /// position before its annotation is created.
        /// </summary>
        private void CreateAnnotation(Rect outerRect)
        {
            foreach (var link in _links)
            {
                foreach (var box in link.Boxes)
                {
                    var bound = box.Bound;
                    bound.Offset(outerRect.X, outerRect.Y);
                    _graphics.PdfLib.create_annotation(bound.Left, bound.Top, bound.Right, bound.Bottom, "Link",
                        "action={activate " + link.ActionId + "} linewidth=0 usercoordinates=true");
                }
            }
        }

        /// <summary>
        /// Draws inline images into the matchboxes that AddImageContent reserved, scaling each to
        /// its box with auto fit, and closes the image handle.
        /// </summary>
        private void FitImages(PDFlib p)
        {
            foreach (var img in _images)
            {
                var boxes = p.GetMatchBoxes(img.BoxName);

                foreach (var box in boxes)
                {
                    var pos = box.Bound.BottomLeft;

                    p.FitImage(img.ImageId, pos,
                        new FitImageSetting()
                        {
                            BoxSize = box.Bound.Size,
                            FitMethod = FitMethod.Auto
                        });

                    p.close_image(img.ImageId);
                }
            }
        }

        private Size FitImage(string image, Rect fitRect)
        {
            var p = _graphics.PdfLib;
            var imgIn = _imageInFlows[image];
            _imageInFlows.Remove(image);

            Size size = (imgIn.Size.IsEmpty == false ? imgIn.Size : _graphics.GetImageSize(imgIn.ImageHnd));

            TextAlignment alignment = imgIn.Alignment;
            Point position = GetImagePosition(fitRect, size, alignment);

            // The matchbox offsets of -10000 and 10000 widen the image's box across the whole
            // line, so wrapped text goes above and below the image rather than beside it.
            var fitOptions = new FitImageSetting()
            {
                BoxSize = size,
                MatchBox = new MatchBoxSetting()
                {
                    Name = image,
                    OffsetLeft = -10000,
                    OffsetRight = 10000,
                },
                FitMethod = FitMethod.Meet,
            };

            p.fit_image(imgIn.ImageHnd, position.X, position.Y,
                fitOptions.GetSettings());

            return size;
        }

        /// <summary>
        /// Получить координаты изображения исходя из выхранивания.
        /// Выравнивание происходит внутрь текстового блока
        /// </summary>
        private Point GetImagePosition(Rect fitRect, Size imageSize, TextAlignment alignment)
        {
            // x follows the alignment within the fit box: with width 200 and image width 50 it is
            // 0 for Left, 150 for Right and 75 for Center or Justify. y is where the text ended
            // plus the image height.
            var p = _graphics.PdfLib;
            double bottom = p.info_textflow(_handler, "textendy");
            double x;
            switch (alignment)
            {
                case TextAlignment.Left:
                    x = 0;
                    break;
                case TextAlignment.Right:
                    x = fitRect.Width - imageSize.Width;
                    break;
                case TextAlignment.Center:
                case TextAlignment.Justify:
                    x = (fitRect.Width - imageSize.Width) / 2;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return new Point(x, bottom + imageSize.Height);
        }

        /// <summary>
        /// The inline box width keeps the image's aspect ratio at the font size: a 100 by 50 image
        /// at size 12 gives scale 0.5 and width 24.
        /// </summary>
        public void AddImageContent(Image imageObj, PdfTextStyle textStyle)
        {
            int image = _graphics.PdfLib.LoadImage(imageObj);
            // A negative handle means loading failed, and the image is skipped without an error.
            if (image < 0) return;
            
            var imageSize = _graphics.GetImageSize(image);
            double scale = imageSize.Height / imageSize.Width;
            var ptFontsize = textStyle.Fontsize;

            if (ptFontsize == 0)
            {
                ptFontsize = textStyle.Fontsize;
            }
            var width = ptFontsize / scale;

            var uniqName = $"image{_uniqId}{image}";
            var matchbox = $"matchbox={{{new MatchBoxSetting()
            {
                Name = uniqName, 
                BoxHeight = "ascender descender",
                BoxWidth = width.ToString(System.Globalization.CultureInfo.InvariantCulture)
            }.GetSettings()}}}";

            string fontOptions = $"{matchbox}{textStyle.Font.GetFontOpt(_graphics, textStyle.Fontsize)}" 
                ;
            // An empty run carries the matchbox and font options, and matchbox=end then closes it,
            // leaving a reserved box that FitImages fills after fitting.
            _handler = _graphics.PdfLib.add_textflow(_handler, "", fontOptions + " " + _additionOpt);
            _handler = _graphics.PdfLib.add_textflow(_handler, "", "matchbox=end");

            _images.Add(new ImageBoxe { BoxName = uniqName, ImageId = image });
            _additionOpt = "";
            _contentAdded = true;
        }

        /// <summary>
        /// The return option makes fit_textflow stop and return the image_ marker name, which the
        /// loops in MeasureHeight and FitTextFlow look up in _imageInFlows. Size.Empty means the
        /// image's own size is used.
        /// </summary>
        public void AddImage(Image image, TextAlignment alignment, Size size)
        {
            var imgHnd = _graphics.PdfLib.LoadImage(image);
            if (imgHnd < 0) return;
            var fakeImgName = $"{ImagePrefix}{imgHnd}";

            var font = new PdfFont("Arial");
            var fontOptions = font.GetFontOpt(_graphics, 1);            // hack - font needed to get heigh of the string corresponding to image

            // Fix for trailing space. The t.info_textflow() poorly returns the size of the image with the space.
            string charForReplacer = _contentAdded ? null : "\u202F"; // Mask with invisible character. Skip this char in the textflow.get_text().
            _handler = _graphics.PdfLib.add_textflow(_handler, charForReplacer, $"return {fakeImgName} {fontOptions}");
            _imageInFlows[fakeImgName] = new ImageInFlow { ImageHnd = imgHnd, Alignment = alignment, Size = size };

            _contentAdded = true;
        }

        public void AddImage(Image image, TextAlignment alignment)
        {
            AddImage(image, alignment, Size.Empty);
        }
    }
}
