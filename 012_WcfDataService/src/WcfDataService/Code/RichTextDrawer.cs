namespace WcfDataService.Code
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Windows;
    using System.Windows.Media;

    using ColorConverter = IxbeDor.Insight.Common.TypeUtils.ColorConverter;
    using Ixbedor.Insight.Pdf;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.TypeUtils;
    using IxbeDor.Insight.DataDefs.Components.Appearances;
    using IxbeDor.Insight.DataDefs.StylesAndThemes;
    using WcfDataService.Code.PdfHelpers;

    using HtmlAgilityPack;
    using log4net;
    using log4net.Util;

    using FontStyle = System.Drawing.FontStyle;
    using Size = System.Windows.Size;

    /// <summary> The rich text drawer. </summary>
    internal class RichTextDrawer
    {
        #region Static Fields

        /// <summary> The log. </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(PdfGenerator).FullName + ".RichTextDrawer");

        #endregion

        #region Fields

        /// <summary> The _component rect. </summary>
        private Rect _componentRect;

        /// <summary> The _default text style. </summary>
        private readonly TextStyle _defaultTextStyle;

        /// <summary> The _html text. </summary>
        private readonly string _htmlText;

        /// <summary> The _image loader. </summary>
        private readonly ImageLoader _imageLoader = new ImageLoader(Log);

        /// <summary> The _text area. </summary>
        private readonly TextArea _textArea;

        /// <summary> The _use default style. </summary>
        private readonly bool _useDefaultStyle;

        /// <summary> The _vertical align. </summary>
        private readonly EVerticalAlign _verticalAlign;

        private readonly Dictionary<string, BaseStyle> _stylesByClientClassName;

        private readonly Dictionary<string, BaseStyle> _stylesByClassName;

        private readonly IColorizer _colorizer;

        /// <summary>
        /// Content is added to the text area only once. A measuring call to DrawRichText(false)
        /// followed by a drawing call reuses it instead of adding the text twice.
        /// </summary>
        private bool _alreadyWrited;

        #endregion

        #region Constructors and Destructors

        /// <summary> Initializes a new instance of the <see cref="RichTextDrawer"/> class. </summary>
        /// <param name="page"> Pdf page. </param>
        /// <param name="htmlText"> The html text. </param>
        /// <param name="componentRect"> The component rect. </param>
        /// <param name="defaultTextStyle"> The default text style. </param>
        /// <param name="useDefaultStyle"> The use default style. </param>
        /// <param name="theme"> The style. </param>
        /// <param name="verticalAlign"> The vertical align. </param>
        /// <param name="paddind"> The paddind. </param>
        /// <param name="oneline"> The oneline. </param>
        public RichTextDrawer(
            Page page,
            string htmlText,
            Rect componentRect,
            TextStyle defaultTextStyle,
            bool useDefaultStyle,
            DashboardTheme theme,
            EVerticalAlign verticalAlign = EVerticalAlign.Top,
            int paddind = 3,
            bool oneline = false)
        {
            this._htmlText = htmlText;
            this._componentRect = componentRect;
            this._defaultTextStyle = defaultTextStyle;
            this._useDefaultStyle = useDefaultStyle;
            this._verticalAlign = verticalAlign;
            this._textArea = page.Graphics.CreateTextArea(componentRect.Width, componentRect.Height);
            this._textArea.OneLine = oneline;
            this._textArea.Padding = new Ixbedor.Insight.Pdf.Padding(paddind);

            // Client class names replace each non-word character with '-', so "Header 1" is also
            // found as "Header-1". ToDictionary throws if two theme styles map to the same key,
            // e.g. "a b" and "a.b".
            _stylesByClientClassName = theme.Styles.ToDictionary(style => new Regex("\\W").Replace(style.Name, "-"));
            _stylesByClassName = theme.Styles.ToDictionary(style => style.Name);
            _colorizer = theme.GetColorizer();
        }

        #endregion

        #region Public Properties

        /// <summary> Gets or sets a value indicating whether auto height. </summary>
        public bool AutoHeight
        {
            get
            {
                // AutoHeight means a text-area height of 0; setting it to false restores the
                // component height.
                return this._textArea.Height == 0;
            }

            set
            {
                this._textArea.Height = value ? 0 : this._componentRect.Height;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary> get height of text after write html text in pdf. </summary>
        /// <param name="draw"> draw component when calculate its height </param>
        /// <returns> The <see cref="double"/>. Height of text </returns>
        public double DrawRichText(bool draw = true)
        {
            this.WriteRichText();
            if (!draw)
            {
                // Nothing is drawn here; the padding height is added to the measured content
                // height.
                return this._textArea.MeasureHeight() + this._textArea.Padding.Height;
            }

            // The cast relies on EVerticalAlign and the PDF VerticalAlignment sharing numeric
            // values.
            this._textArea.Draw(this._componentRect.X, this._componentRect.Y, (Ixbedor.Insight.Pdf.VerticalAlignment)this._verticalAlign);

            // When drawing, the fixed component height is returned, not the measured one.
            return this._componentRect.Height;
        }

        /// <summary> The get text align. </summary>
        /// <param name="style"> The style. </param>
        /// <returns> The <see cref="TextAlignment" />. </returns>
        private TextAlignment GetTextAlign(Dictionary<string, string> style)
        {
            TextAlignment result;
            // A missing text-align falls back to Left, as does any value that names no
            // TextAlignment member, e.g. "start".
            if (
                !Enum.TryParse(
                    style.GetValueOrDefault("text-align", "left"), true, out result))
            {
                result = TextAlignment.Left;
            }

            return result;
        }

        #endregion

        #region Methods

        /// <summary> The write rich text. </summary>
        private void WriteRichText()
        {
            if (_alreadyWrited)
            {
                return;
            }
            var htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(this._htmlText);
            var first = true;
            foreach (var root in htmlDocument.DocumentNode.ChildNodes.Where(p => p.Attributes != null))
            {
                // This style is used only to pick the paragraph alignment; the node's own style is
                // merged again in DrawNodes.
                var parentStyle = this._useDefaultStyle ? GetStyle(this._defaultTextStyle) : this.GetStyle(root);
                var align = this.GetTextAlign(parentStyle);

                // The first top-level node only sets the alignment, and each later one calls
                // NewPara, so three roots give two NewPara calls.
                if (!first)
                {
                    this._textArea.NewPara(align);
                }
                else
                {
                    this._textArea.Alignment = align;
                }

                first = false;

                // Without the default style, nested nodes start from an empty style and inherit
                // only what MergeStyle collects on the way down.
                var currentStyle = this._useDefaultStyle ? GetStyle(this._defaultTextStyle) : new Dictionary<string, string>();
                
                this.DrawNodes(root, currentStyle);
            }
            _alreadyWrited = true;
        }

        private void DrawNodes(HtmlNode node, Dictionary<string, string> parentStyle)
        {
            var currentStyle = this.MergeStyle(node, parentStyle);
            foreach (var childNode in node.ChildNodes)
            {
                if (childNode.NodeType == HtmlNodeType.Text)
                {
                    this.DrawText(currentStyle, GetNodeText(childNode));
                }
                else if (childNode.NodeType == HtmlNodeType.Element)
                {
                    // Elements other than img, a, span and div are skipped, together with all text
                    // inside them.
                    switch (childNode.Name.ToLower())
                    {
                        case "img":
                            // The comparison is case-sensitive, so only the exact value "true"
                            // selects a template image.
                            if (childNode.GetAttributeValue("template", "false") == "true")
                            {
                                this.DrawTemplateImage(childNode, currentStyle);
                            }
                            else
                            {
                                this.DrawImage(childNode, currentStyle);
                            }

                            break;
                        case "a":
                            // Only the first child of a link is drawn. Its InnerText flattens
                            // nested markup, and its style is merged only when it is an element.
                            var subNode = childNode.ChildNodes.FirstOrDefault();
                            if (subNode != null)
                            {
                                var value = childNode.GetAttributeValue("href", string.Empty);
                                var subNodeStyle = subNode.NodeType == HtmlNodeType.Element
                                    ? this.MergeStyle(subNode, currentStyle)
                                    : currentStyle;
                                this.DrawHyperlinkText(subNodeStyle, GetNodeText(subNode), value);
                            }
                            break;
                        case "span":
                        case "div":
                            this.DrawNodes(childNode, currentStyle);
                            break;
                    }
                }
            }
        }

        private void DrawTemplateImage(HtmlNode childNode, Dictionary<string, string> currentStyle)
        {
            var filename = childNode.GetAttributeValue("href", "") + ".png";
            var assembly = Assembly.GetExecutingAssembly();
            // The first embedded resource whose name ends with href plus ".png" wins, ignoring
            // case, so href "logo" also matches "mylogo.png". If none matches, nothing is drawn.
            var resFilename = assembly.GetManifestResourceNames().FirstOrDefault(res => res.EndsWith(filename, StringComparison.OrdinalIgnoreCase));
            if (resFilename != null)
            {
                Stream resource = assembly.GetManifestResourceStream(resFilename);
                if (resource != null)
                {
                    this._textArea.AddImageContent(Image.FromStream(resource), this.GetCurrentPdfStyle(currentStyle));
                }
            }
        }

        /// <summary> get image in html node </summary>
        /// <param name="childNode"> The child node. </param>
        /// <param name="currentStyle"> The current style. </param>
        private void DrawImage(HtmlNode childNode, Dictionary<string, string> currentStyle)
        {
            var imageSource = childNode.GetAttributeValue("src", "");
            // GetImage returns null when the source cannot be loaded.
            var image = this._imageLoader.GetImage(imageSource);
            var align = GetTextAlign(currentStyle);
            var imageWidth = childNode.GetAttributeValue("width", 0);
            var imageHeight = childNode.GetAttributeValue("height", 0);
            // A scale is used only when both width and height are non-zero; width="100" alone
            // gives Size.Empty.
            var scale = imageWidth == 0 || imageHeight == 0 ? Size.Empty : new Size(imageWidth, imageHeight);
            this._textArea.AddImage(image, align, scale);
        }

        /// <summary> The draw hyperlink text. </summary>
        /// <param name="currentStyle"> The current style. </param>
        /// <param name="caption"> The caption. </param>
        /// <param name="hyperlink"> The hyperlink. </param>
        private void DrawHyperlinkText(
            Dictionary<string, string> currentStyle,
            string caption,
            string hyperlink)
        {
            // A link with an empty or missing href is drawn as plain text.
            if (string.IsNullOrEmpty(hyperlink))
            {
                this.DrawText(currentStyle, caption);
                return;
            }

            if (!string.IsNullOrEmpty(caption))
            {
                this._textArea.AddContent(caption, this.GetCurrentPdfStyle(currentStyle), hyperlink);
            }
        }

        private void DrawText(Dictionary<string, string> currentStyle, string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                this._textArea.AddContent(text, this.GetCurrentPdfStyle(currentStyle));
            }
        }

        private static PdfColor GetBackgroundColor(Dictionary<string, string> currentStyle)
        {
            if (currentStyle.TryGetValue("background-color", out var value) && !string.IsNullOrWhiteSpace(value))
            {
                var color = ColorConverter.GetColor(value);
                return new PdfColor(color.R, color.G, color.B);
            }
            return PdfColor.Empty;
        }

        /// <summary> The merge style. </summary>
        /// <param name="node"> The node. </param>
        /// <param name="parentStyle"> The parent style. </param>
        /// <returns> The <see cref="Dictionary" />. </returns>
        private Dictionary<string, string> MergeStyle(
            HtmlNode node,
            Dictionary<string, string> parentStyle)
        {
            if (node.Attributes == null)
            {
                return parentStyle;
            }

            // While the default style is in use, only nodes carrying a template attribute
            // contribute their own style; all others inherit it unchanged.
            if (_useDefaultStyle && !node.Attributes.Contains("template"))
            {
                return parentStyle;
            }

            // Theme classes are applied first, and the node's inline style and text-color last, so
            // inline values override class values.
            parentStyle = ApplyClassByName<TextStyle>(parentStyle, node.GetAttributeValue("class-text", null));
            parentStyle = ApplyClassByName<BorderStyle>(parentStyle, node.GetAttributeValue("class-border", null));

            return GetStyle(node, parentStyle);
        }

        private Dictionary<string, string> ApplyClassByName<T>(Dictionary<string, string> parentStyle, string className) where T : BaseStyle
        {
            // A copy is returned even when nothing changes, so this method never modifies the
            // parent's dictionary.
            var result = new Dictionary<string, string>(parentStyle);
            if (string.IsNullOrWhiteSpace(className))
            {
                return result;
            }

            // The exact style name is tried before the dashed client name. A style of the wrong
            // kind, e.g. a BorderStyle named in class-text, is ignored.
            var commonClass = (_stylesByClassName.GetValueOrDefault(className) ?? _stylesByClientClassName.GetValueOrDefault(className)) as T;
            if (commonClass != null)
            {
                // dynamic selects GetStyle(TextStyle) or GetStyle(BorderStyle) from the runtime
                // type of the style.
                foreach (var keyValuePair in (Dictionary<string, string>)GetStyle((dynamic)commonClass))
                {
                    result[keyValuePair.Key] = keyValuePair.Value;
                }
            }
            return result;
        }

        /// <summary> The get node text. </summary>
        /// <param name="node"> The node. </param>
        /// <returns> The <see cref="string" />. get html node text </returns>
        public static string GetNodeText(HtmlNode node)
        {
            // InnerText includes the text of all descendants, with entities decoded, e.g. "&amp;"
            // becomes "&".
            return HttpUtility.HtmlDecode(node.InnerText);
        }

        /// <summary> The get style. </summary>
        /// <param name="style"> The style. </param>
        /// <returns> The <see cref="Dictionary" />. </returns>
        public static Dictionary<string, string> GetStyle(BorderStyle style)
        {
            var result = new Dictionary<string, string>();
            if (style != null)
            {
                result["border-color"] = style.Color;
                result["border-type"] = style.BorderType.ToString().ToLower();
                result["border-width"] = style.Thickness.ToString();
                result["border-radius"] = style.Radius.ToString();
            }

            return result;
        }

        /// <summary> The get style. </summary>
        /// <param name="textStyle"> The style. </param>
        /// <returns> The <see cref="Dictionary" />. </returns>
        public static Dictionary<string, string> GetStyle(TextStyle textStyle)
        {
            var result = new Dictionary<string, string>();
            
            if (textStyle == null)
            {
                return result;
            }

            if (textStyle.Font != null)
            {
                result["font-family"] = textStyle.Font.FontFamily;
                result["font-size"] = textStyle.Font.FontSize.ToString();
                // Empty strings are written rather than omitted, so a merged class that is not
                // bold, italic or underlined clears the value inherited from its parent.
                result["font-weight"] = textStyle.Font.Bold ? "bold" : "";
                result["font-style"] = textStyle.Font.Italic ? "italic" : "";
                result["text-decoration"] = textStyle.Font.Underline ? "underline" : "";
                result["color"] = textStyle.Font.Color;
                // A non-solid background yields null, which GetBackgroundColor treats as no
                // background.
                result["background-color"] = (textStyle.Background as SolidBackground)?.Color;
            }

            // Alignment is written even when Font is null.
            result["text-align"] = textStyle.AlignType.ToString().ToLower();

            return result;
        }

        /// <summary> The get style. </summary>
        /// <param name="textStyle"> The html node. </param>
        /// <param name="parentStyle"> The parent style. </param>
        /// <returns> The <see cref="Dictionary" />. </returns>
        public Dictionary<string, string> GetStyle(HtmlNode textStyle, Dictionary<string, string> parentStyle = null)
        {
            var styleAttribute = textStyle.Attributes["style"];
            var textColor = HttpUtility.HtmlDecode(textStyle.Attributes["text-color"]?.Value);
            var styleText = HttpUtility.HtmlDecode(styleAttribute?.Value) ?? string.Empty;

            var result = parentStyle != null
                ? new Dictionary<string, string>(parentStyle)
                : new Dictionary<string, string>();

            // Values are not trimmed, and "px" and single quotes are removed anywhere in them, so
            // "font-size: 12px" gives key "font-size" and value " 12". A value containing ':'
            // keeps only the part before it.
            foreach (var declaration in styleText.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = declaration.Split(':');
                if (parts.Length < 2)
                {
                    continue;
                }

                result[parts[0].Trim()] = parts[1].Replace("px", "").Replace("'", "");
            }

            // The text-color attribute is resolved through the theme colorizer. Because it is
            // applied last, it overrides a color from the style attribute.
            if (Ixbedor.Insight.Pdf.Settings.StringExtention.IsNotEmpty(textColor))
            {
                result["color"] = _colorizer.GetColor(textColor);
            }

            return result;
        }

        /// <summary> The get current pdf style. </summary>
        /// <param name="currentStyle"> The current style. </param>
        /// <returns> The <see cref="PdfTextStyle" />. </returns>
        private PdfTextStyle GetCurrentPdfStyle(Dictionary<string, string> currentStyle)
        {
            // These defaults are used for any key missing from the style: size 16, Noto Sans,
            // regular, black.
            var size = 16;
            var fontName = "Noto Sans";
            var type = FontStyle.Regular;
            PdfColor color = Colors.Black;

            if (currentStyle.TryGetValue("font-size", out var value))
            {
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsedSize))
                {
                    // Convert.ToInt32 rounds half to even, so 12.5 becomes 12 and 13.5 becomes 14.
                    size = Convert.ToInt32(parsedSize);
                }
            }

            if (currentStyle.TryGetValue("font-family", out var fontFamily))
            {
                fontName = FontFamilyHelper.PathToFontFamily(fontFamily);
            }

            // Only the keyword "bold" sets bold; numeric weights such as "700" are ignored.
            if (currentStyle.TryGetValue("font-weight", out var weight)
                && string.Equals(weight, "bold", StringComparison.InvariantCultureIgnoreCase))
            {
                type |= FontStyle.Bold;
            }

            if (currentStyle.TryGetValue("font-style", out var style)
                && string.Equals(style, "italic", StringComparison.InvariantCultureIgnoreCase))
            {
                type |= FontStyle.Italic;
            }

            if (currentStyle.TryGetValue("text-decoration", out var decoration)
                && string.Equals(decoration, "underline", StringComparison.InvariantCultureIgnoreCase))
            {
                type |= FontStyle.Underline;
            }

            if (currentStyle.TryGetValue("color", out var colorString))
            {
                var c = ColorConverter.GetColor(colorString);
                color = new PdfColor(c.R, c.G, c.B);
            }

            var backgroundColor = GetBackgroundColor(currentStyle);

            return new PdfTextStyle(TextDataProvider.GetPDFFont(fontName, type), size, color, backgroundColor)
            {
                Border = GetBorderFromStyle(currentStyle),
            };
        }

        private Border GetBorderFromStyle(Dictionary<string, string> currentStyle)
        {
            var border = new Border();
            foreach (var val in currentStyle)
            {
                switch (val.Key)
                {
                    case "border-color":
                        border.Color = ColorConverter.GetColor(val.Value);
                        break;
                    case "border-type":
                        // Any border-type value, including an empty one, gives a solid line.
                        border.Style = LineStyle.Solid;
                        break;
                    case "border-width":
                        // Width and radius must be integer strings; "1.5" throws FormatException
                        // here.
                        border.LineWidth = Convert.ToInt32(val.Value);
                        break;
                    case "border-radius":
                        border.Radius = Convert.ToInt32(val.Value);
                        break;
                }
            }

            return border;
        }

        #endregion

        /// <summary> The image loader. </summary>
        private class ImageLoader
        {
            #region Static Fields

            /// <summary> The base 64 image format. </summary>
            private static readonly Regex Base64ImageFormat =
                new Regex(
                    "data:image/(?<format>\\w+);base64,(?<data>.*)",
                    RegexOptions.Compiled | RegexOptions.IgnoreCase);

            #endregion

            #region Fields

            /// <summary> The _log. </summary>
            private readonly ILog _log;

            #endregion

            #region Constructors and Destructors

            /// <summary> Initializes a new instance of the <see cref="ImageLoader"/> class. </summary>
            /// <param name="log"> The log. </param>
            public ImageLoader(ILog log)
            {
                this._log = log;
            }

            #endregion

            #region Public Methods and Operators

            /// <summary> get image from image source or base64 source </summary>
            /// <param name="src"> src property of image </param>
            /// <returns> The <see cref="Image" />. Image getted from  </returns>
            public Image GetImage(string src)
            {
                // Everything after "base64," is taken as the data; any other src is treated as a
                // URL.
                var match = Base64ImageFormat.Match(src);
                try
                {
                    return match.Success ? GetImageFromBase64(match.Groups["data"].Value) : GetImageFromUrl(src);
                }
                catch (Exception r)
                {
                    // The source is cut to 100 characters for the log, and "..." is appended even
                    // to shorter ones.
                    this._log.ErrorExt(string.Format("Can't load image {0}", this.Trancate(src, 100)), r);
                    return null;
                }
            }

            #endregion

            #region Methods

            /// <summary> The trancate. </summary>
            /// <param name="s"> The s. </param>
            /// <param name="maxChar"> The max char. </param>
            /// <returns> The <see cref="string" />. </returns>
            private string Trancate(string s, int maxChar)
            {
                return s.Substring(0, Math.Min(s.Length, maxChar)) + "...";
            }

            /// <summary> The stream to image. </summary>
            /// <param name="stream"> The stream. </param>
            /// <returns> The <see cref="Image" />. </returns>
            private static Image StreamToImage(Stream stream)
            {
                // Copying into a new Bitmap keeps the image usable after the source stream is
                // disposed.
                return new Bitmap(Image.FromStream(stream));
            }

            /// <summary> The get image from base 64. </summary>
            /// <param name="base64"> The base 64. </param>
            /// <returns> The <see cref="Image" />. </returns>
            private static Image GetImageFromBase64(string base64)
            {
                var bytes = Convert.FromBase64String(base64);
                using (var stream = new MemoryStream(bytes))
                {
                    return StreamToImage(stream);
                }
            }

            /// <summary> The get image from url. </summary>
            /// <param name="url"> The url. </param>
            /// <returns> The <see cref="Image" />. </returns>
            private static Image GetImageFromUrl(string url)
            {
                Uri uri;
                // Only absolute http and https URLs are accepted. Relative paths and file URIs
                // throw here, and GetImage turns that into null.
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri)
                    || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    throw new ArgumentException("Unsupported image source", "url");
                }

                using (var client = new WebClient())
                using (var stream = client.OpenRead(uri))
                {
                    return StreamToImage(stream);
                }
            }

            #endregion
        }
    }
}
