/*
 * Converts inline CSS from HTML nodes into PDF text styles, and picks links out of text.
 * GetDefaultTextStyle seeds a style dictionary from a theme text style. GetStyle and MergeStyle
 * then layer each node's style attribute over its parent's dictionary. GetCurrentPdfStyle finally
 * turns the accumulated dictionary into a PDFWriter TextStyle, with GetBackgroundColor supplying
 * the optional fill. When a node adds declarations, the parent dictionary is copied first, so a
 * child's settings never leak back into its parent or siblings. CheckURL works on its own: it
 * tells whether text is an absolute URL or a simple anchor tag, and splits out the target and
 * label.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using HtmlAgilityPack;
using dbAutoTrack.PDFWriter.Graphics;
using WcfDataService.Code.InsightService;
using Font = System.Drawing.Font;

namespace WcfDataService.Code.PdfHelpers
{
    internal static partial class TextDataProvider
    {


        public static Dictionary<string, string> GetStyle(HtmlAttribute textStyle, Dictionary<string, string> parentStyle = null)
        {
            // With no declarations, the parent dictionary itself is returned, not a copy, so
            // callers must not modify the result in place.
            if (textStyle == null || string.IsNullOrEmpty(textStyle.Value))
                return parentStyle ?? new Dictionary<string, string>();
            var style = parentStyle != null ? new Dictionary<string, string>(parentStyle) : new Dictionary<string, string>();
            string[] keyValue;
            foreach (var chunk in textStyle.Value.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
            {
                keyValue = chunk.Split(':');
                if (keyValue.Length < 2) continue;
                // Keys are trimmed but values are not, and "px" and single quotes are stripped so
                // sizes parse as integers; "font-size: 12px" stores " 12". Only the text between
                // the first and second colon is kept, and a later declaration of the same key
                // overwrites an earlier or inherited one.
                style[keyValue[0].Trim()] = keyValue[1].Replace("px", "").Replace("'", "");
            }

            return style;
        }

        /// <summary>
        /// Returns true only when a target was found; label defaults to the whole input, so plain
        /// text comes back unchanged with an empty url.
        /// </summary>
        public static bool CheckURL(string source, out string url, out string label)
        {
            url = string.Empty;
            label = source;

            // Matching runs on a lowercased copy, but the anchor's url and label are cut from the
            // original-case text in label at the same indices; an absolute URL, however, is
            // returned lowercased.
            source = source.ToLower();
            if (Uri.IsWellFormedUriString(source, UriKind.Absolute))
            {
                url = source;
            }
            else
            {
                if (source.StartsWith("<a") && source.EndsWith("a>"))
                {
                    var startindex = source.IndexOf("href=");
                    if (startindex > 0 && source.Length > (startindex + 6))
                    {
                        startindex = startindex + 5; //href= - 5 chars
                        var chr = source[startindex];
                        // The href value must be quoted; an unquoted href leaves url empty.
                        // Example: for <a href="x">Go</a>, href= is at 3, the quote at 8, so url
                        // is index 9 up to the closing quote at 10, giving "x".
                        if (chr == '\'' || chr == '"')
                        {
                            startindex++;
                            var endindex = source.IndexOf(chr, startindex);
                            if (endindex > startindex)
                            {
                                url = label.Substring(startindex, endindex - startindex);

                                startindex = source.IndexOf('>', endindex);

                                // The label is the text between the first '>' after the closing
                                // quote and the next '<'; in the example '>' is at 11 and '<' at
                                // 14, giving "Go".
                                if (startindex > endindex)
                                {
                                    endindex = source.IndexOf('<', startindex);
                                    if (endindex > startindex)
                                    {
                                        label = label.Substring(startindex + 1, endindex - startindex - 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return !string.IsNullOrEmpty(url);
        }


        public static Dictionary<string, string> MergeStyle(bool useDefaultStyle, HtmlNode node, Dictionary<string, string> parentStyle)
        {
            if (node.Attributes == null) return parentStyle;
            // In default-style mode, only nodes carrying a template attribute apply their own
            // style; every other node simply inherits the parent dictionary.
            if (!useDefaultStyle) return GetStyle(node.Attributes["style"], parentStyle);
            return !node.Attributes.Contains("template") ? parentStyle : GetStyle(node.Attributes["style"], parentStyle);
        }

        public static string GetNodeText(HtmlNode node)
        {
            // InnerText keeps entities such as &amp;, so they are decoded before drawing.
            return System.Web.HttpUtility.HtmlDecode(node.InnerText);
        }

        public static Dictionary<string, string> GetDefaultTextStyle(IxbeDor.Insight.DataDefs.StylesAndThemes.TextStyle defaultTextStyle)
        {
            var style = new Dictionary<string, string>();
            style["font-family"] = defaultTextStyle.Font.FontFamily;
            style["font-size"] = defaultTextStyle.Font.FontSize.ToString();
            // Off flags are stored as empty strings, which GetCurrentPdfStyle's exact word matches
            // treat as regular, non-underlined text.
            style["font-weight"] = defaultTextStyle.Font.Bold ? "bold" : "";
            style["font-style"] = defaultTextStyle.Font.Italic ? "italic" : "";
            style["text-decoration"] = defaultTextStyle.Font.Underline ? "underline" : "";
            style["color"] = defaultTextStyle.Font.Color;

            return style;
        }

        public static dbAutoTrack.PDFWriter.Graphics.TextStyle GetCurrentPdfStyle(Dictionary<string, string> currentStyle)
        {
            // These defaults (16, Verdana, regular, black) hold for any key the dictionary lacks.
            var size = 16;
            var familyName = "Verdana";
            var style = FontStyle.Regular;
            var textColor = PDFColor.Black;

            string value;
            if (currentStyle.TryGetValue("font-size", out value))
            {
                size = Convert.ToInt32(value);
            }

            if (currentStyle.TryGetValue("font-family", out value))
            {
                familyName = value.PathToFontFamily();
            }

            if (currentStyle.TryGetValue("font-weight", out value))
            {
                if (string.Equals(value, "bold", StringComparison.InvariantCultureIgnoreCase))
                {
                    style |= FontStyle.Bold;
                }
            }

            if (currentStyle.TryGetValue("font-style", out value))
            {
                if (string.Equals(value, "italic", StringComparison.InvariantCultureIgnoreCase))
                {
                    style |= FontStyle.Italic;
                }
            }

            if (currentStyle.TryGetValue("text-decoration", out value))
            {
                if (string.Equals(value, "underline", StringComparison.InvariantCultureIgnoreCase))
                {
                    style |= FontStyle.Underline;
                }
            }

            if (currentStyle.TryGetValue("color", out value))
            {
                var color = value.GetColor();
                textColor = new RGBColor(color.R, color.G, color.B);
            }

            var backgroundColor = GetBackgroundColor(currentStyle);

            // The font is measured in GraphicsUnit.Pixel, so CSS pixel sizes map directly.
            // Underline is carried both in the font style and as the separate flag PDFWriter
            // takes.
            return new dbAutoTrack.PDFWriter.Graphics.TextStyle(new dbAutoTrack.PDFWriter.PDFFont(new Font(familyName, size, style, GraphicsUnit.Pixel), true), size, textColor,
                backgroundColor, (style & FontStyle.Underline) == FontStyle.Underline);
        }

        private static PDFColor GetBackgroundColor(Dictionary<string, string> currentStyle)
        {
            string value;
            // A missing background-color yields null, meaning no fill is passed to the text style.
            if (!currentStyle.TryGetValue("background-color", out value)) return null;
            var color = value.GetColor();
            return new RGBColor(color.R, color.G, color.B);
        }
    }
}
