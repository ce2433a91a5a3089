// Stand-in for Telerik.Windows.Documents.FormatProviders.Html.HtmlFormatProvider: writes a
// rich-text document as HTML (paragraphs, spans with their font settings, line breaks, links, tables).
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Telerik.Windows.Documents.Model;

namespace Telerik.Windows.Documents.FormatProviders.Html
{
    public class HtmlFormatProvider
    {
        public HtmlFormatProvider()
        {
            ExportSettings = new HtmlExportSettings();
        }

        public HtmlExportSettings ExportSettings { get; set; }

        public string Export(RadDocument document)
        {
            var html = new StringBuilder();
            // Unlike Telerik's Document level, no head, meta or style element is written here.
            // StyleRepositoryExportMode is never read, so ExportStyles writes no style sheet
            // either.
            if (ExportSettings.DocumentExportLevel == DocumentExportLevel.Document)
            {
                html.Append("<html><body>");
            }
            if (document != null && document.Root != null)
            {
                WriteChildren(document.Root, html);
            }
            if (ExportSettings.DocumentExportLevel == DocumentExportLevel.Document)
            {
                html.Append("</body></html>");
            }
            return html.ToString();
        }

        private void WriteChildren(XElement element, StringBuilder html)
        {
            foreach (var node in element.Nodes())
            {
                if (node is XElement child)
                {
                    WriteElement(child, html);
                }
                else if (node is XText text && IsInline(element))
                {
                    html.Append(WebUtility.HtmlEncode(text.Value));
                }
            }
        }

        private static bool IsInline(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "Span":
                case "Run":
                case "Bold":
                case "Italic":
                case "Underline":
                case "Hyperlink":
                case "Paragraph":
                    return true;
                default:
                    return false;
            }
        }

        private void WriteElement(XElement element, StringBuilder html)
        {
            switch (element.Name.LocalName)
            {
                case "Paragraph":
                    WriteTag("p", ParagraphStyle(element), element, html);
                    break;
                case "Table":
                    WriteTag("table", null, element, html);
                    break;
                case "TableRow":
                    WriteTag("tr", null, element, html);
                    break;
                case "TableCell":
                    WriteTag("td", null, element, html);
                    break;
                case "Span":
                case "Run":
                    var text = (string)element.Attribute("Text");
                    html.Append(Open("span", SpanStyle(element)));
                    if (text != null)
                    {
                        html.Append(WebUtility.HtmlEncode(text));
                    }
                    WriteChildren(element, html);
                    html.Append("</span>");
                    break;
                case "Bold":
                    WriteTag("b", SpanStyle(element), element, html);
                    break;
                case "Italic":
                    WriteTag("i", SpanStyle(element), element, html);
                    break;
                case "Underline":
                    WriteTag("u", SpanStyle(element), element, html);
                    break;
                case "LineBreak":
                    html.Append("<br />");
                    break;
                case "Hyperlink":
                    var uri = (string)element.Attribute("NavigateUri");
                    html.Append(uri == null ? "<a>" : "<a href=\"" + WebUtility.HtmlEncode(uri) + "\">");
                    WriteChildren(element, html);
                    html.Append("</a>");
                    break;
                default:
                    // Sections, row groups, property elements and the document itself only hold blocks.
                    if (!element.Name.LocalName.Contains("."))
                    {
                        WriteChildren(element, html);
                    }
                    break;
            }
        }

        private void WriteTag(string tag, string style, XElement element, StringBuilder html)
        {
            html.Append(Open(tag, style));
            WriteChildren(element, html);
            html.Append("</").Append(tag).Append('>');
        }

        private string Open(string tag, string style)
        {
            // Telerik's Classes mode writes class attributes backed by a style sheet. This stub
            // writes Classes mode as a bare tag, so every paragraph and span style is lost.
            if (ExportSettings.StylesExportMode != StylesExportMode.Inline || string.IsNullOrEmpty(style))
            {
                return "<" + tag + ">";
            }
            return "<" + tag + " style=\"" + WebUtility.HtmlEncode(style) + "\">";
        }

        private static string ParagraphStyle(XElement element)
        {
            var styles = new List<string>();
            var alignment = (string)element.Attribute("TextAlignment");
            if (!string.IsNullOrEmpty(alignment))
            {
                styles.Add("text-align:" + alignment.ToLowerInvariant());
            }
            styles.AddRange(FontStyles(element));
            return string.Join(";", styles);
        }

        private static string SpanStyle(XElement element)
        {
            return string.Join(";", FontStyles(element));
        }

        private static IEnumerable<string> FontStyles(XElement element)
        {
            var weight = (string)element.Attribute("FontWeight");
            if (!string.IsNullOrEmpty(weight))
            {
                yield return "font-weight:" + weight.ToLowerInvariant();
            }
            var fontStyle = (string)element.Attribute("FontStyle");
            if (!string.IsNullOrEmpty(fontStyle))
            {
                yield return "font-style:" + fontStyle.ToLowerInvariant();
            }
            var size = (string)element.Attribute("FontSize");
            if (!string.IsNullOrEmpty(size))
            {
                yield return "font-size:" + size + "px";
            }
            var family = (string)element.Attribute("FontFamily");
            if (!string.IsNullOrEmpty(family))
            {
                yield return "font-family:'" + family + "'";
            }
            var color = Color((string)element.Attribute("ForeColor") ?? (string)element.Attribute("Foreground"));
            if (color != null)
            {
                yield return "color:" + color;
            }
            var background = Color((string)element.Attribute("HighlightColor") ?? (string)element.Attribute("Background"));
            if (background != null)
            {
                yield return "background-color:" + background;
            }
            var decorations = new[] { (string)element.Attribute("UnderlineDecoration"), (string)element.Attribute("TextDecorations"), (string)element.Attribute("Strikethrough") };
            if (!string.IsNullOrEmpty(decorations[0]) && decorations[0] != "None" || (decorations[1] ?? string.Empty).Contains("Underline"))
            {
                yield return "text-decoration:underline";
            }
            else if (decorations[2] == "True" || (decorations[1] ?? string.Empty).Contains("Strikethrough"))
            {
                yield return "text-decoration:line-through";
            }
        }

        /// <summary>
        /// XAML colours are #AARRGGBB or #RRGGBB (or a name); HTML takes #RRGGBB or the name.
        /// </summary>
        private static string Color(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            if (value.StartsWith("#") && value.Length == 9)
            {
                return value.Substring(0, 3) == "#00" ? null : "#" + value.Substring(3);
            }
            return value.All(c => char.IsLetterOrDigit(c) || c == '#') ? value : null;
        }
    }
}
