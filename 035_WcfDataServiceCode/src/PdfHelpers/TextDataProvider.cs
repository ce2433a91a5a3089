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
using IxbeDor.Insight.DataDefs.Components.Helpers;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Project.Components;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using HtmlAgilityPack;
using dbAutoTrack.PDFWriter.Graphics;
using WcfDataService.Code.InsightService;

namespace WcfDataService.Code.PdfHelpers
{
    internal static class TextDataProvider
    {
        public static string ReplaceTextTemplates(this LabelComponent labelComponent, SessionDocuments sessionDocuments, ProjectStorageHolder project, string source, List<FilterGroup> affectedGroups, IEnumerable<GroupFilter> filters, Guid[] parentIds, IEnumerable<IDriverGroup> driverGroups, LoginDataMap userProperties)
        {
            // Property and filter templates are filled before data templates, so a data template's
            // text is searched in a source where those placeholders are already resolved.
            source = ReplaceTemplates(labelComponent, sessionDocuments, source, affectedGroups, filters);
            source = ReplaceDataTemplates(labelComponent, sessionDocuments, project, source, affectedGroups, filters, parentIds, driverGroups, userProperties);
            return source;
        }

        private static string ReplaceDataTemplates(this LabelComponent labelComponent, SessionDocuments sessionDocuments, ProjectStorageHolder project, string source, List<FilterGroup> affectedGroups, IEnumerable<GroupFilter> filters, Guid[] parentIds, IEnumerable<IDriverGroup> driverGroups, LoginDataMap userProperties)
        {
            foreach (var component in labelComponent.TemplateComponents)
            {
                // Record components are resolved from the filter values in
                // ReplaceRecordFilterTemplates and are handled here only when they load from the
                // server. Components without a series have nothing to fetch.
                if(component.DataDefinition.Series.Count <= 0 || (ComponentDescriptor.IsRecordComponent(component) && !component.LoadingFromServer)) continue;

                var template = TextTemplateHelper.GetTemplate(component.GetLabelTemplateItems());

                // Components whose template does not appear in the text are skipped, so no data is
                // requested for them.
                if (!source.Contains(template)) continue;

                var configuration = RequestConfigurationHelper.GetTemplateComponentConfiguration(component);
                try
                {
                    FiltrationHelper.ApplyFilters(filters, component, configuration, FilterGroup.MergeGroups(labelComponent.GetAffectedDriverGroups(driverGroups), affectedGroups), new List<Guid>(parentIds), driverGroups);
                    var componentData = CommonDataProvider.GetData(sessionDocuments, project, configuration, component, userProperties);
                    source = ReplaceDataTemplate(source, component, componentData, template);
                }
                catch
                {
                    source = TextTemplateHelper.ReplaceTemplate(source, template, string.Empty);
                }
            }

            return source;
        }

        private static string ReplaceDataTemplate(string source, Component component, ComponentData componentData, string template)
        {
            var cell = new CellData();

            // Metric components and components with no data rows read the first total cell.
            // Otherwise the first cell of the first data row is used. If neither exists, an empty
            // CellData is used.
            if ((ComponentDescriptor.IsMetricComponent(component.ComponentAppearance.ComponentType) && componentData.TotalRow.Cells.Count > 0) || componentData.DataRows.Count <= 0)
            {
                 if (componentData.TotalRow.Cells.Count > 0)
                {
                    cell = componentData.TotalRow.Cells[0];
                }
            } else {
                if (componentData.DataRows.Count > 0)
                {
                    cell = componentData.DataRows[0].Cells[0];
                }
            }

            // Styling must run before the value is inserted, because ApplyTextStyle finds the
            // place by the template text, which the replacement removes.
            source = ApplyTextStyle(source, template, cell.CellPaintingItem);
            source = TextTemplateHelper.ReplaceTemplate(source, template, cell.Value);
            return source;
        }

        private static string ReplaceTemplates(this LabelComponent component, SessionDocuments sessionDocuments, string source, List<FilterGroup> affectedDriverGroups, IEnumerable<GroupFilter> groupFilters)
        {
            source = ReplaceProperties(component, source, sessionDocuments);
            source = ReplaceRecordFilterTemplates(component, source, affectedDriverGroups, groupFilters);
            source = ReplaceTextFilters(component, source, affectedDriverGroups, groupFilters);
            source = ReplaceTimeFilters(component, source, affectedDriverGroups, groupFilters, sessionDocuments);
            return source;
        }

        private static string ReplaceTimeFilters(this LabelComponent component, string source, List<FilterGroup> affectedDriverGroups, IEnumerable<GroupFilter> groupFilters, SessionDocuments sessionDocuments)
        {
            foreach (var labelTimeFilter in component.LabelTimeFilters)
            {
                var interval = DateTimeInterval.Infinity();
                foreach (var affectedDriverGroup in affectedDriverGroups)
                {
                    var groupFilter = groupFilters.FirstOrDefault(item => item.GroupName == affectedDriverGroup.GroupValue);
                    if (groupFilter == null) continue;
                    // Starts from an infinite interval and intersects every time filter of every
                    // matching group, so the label shows the narrowest range. With no time filters
                    // the infinite bounds are formatted.
                    interval = groupFilter.DimensionValues.Where(filterValues => filterValues.IsTimeFilter).Select(filterValues => filterValues.GetTimeAggregation()).Aggregate(interval, (current, time) => current.Intersect(time));
                }

                var template = TextTemplateHelper.GetTemplate(new[] { "Filter values", labelTimeFilter.GetTemplate() });
                // The last argument is true only for the end date, so the formatter can treat an
                // end bound differently from a start bound.
                var value = DateTimeFormatAssistant.FormatDateTime(sessionDocuments.DateTimeFormat, labelTimeFilter.UseStartDate ? interval.From : interval.To, labelTimeFilter.TimeFormat, !labelTimeFilter.UseStartDate);
                source = TextTemplateHelper.ReplaceTemplate(source, template, value);
            }

            return source;
        }

        private static string ReplaceTextFilters(this LabelComponent component, string source, List<FilterGroup> affectedDriverGroups, IEnumerable<GroupFilter> groupFilters)
        {
            foreach (var labelFilter in component.LabelFilters)
            {
                var values = new List<string>();
                foreach (var affectedDriverGroup in affectedDriverGroups)
                {
                    var groupFilter = groupFilters.FirstOrDefault(item => item.GroupName == affectedDriverGroup.GroupValue);
                    if (groupFilter == null) continue;
                    var filterValues = groupFilter.DimensionValues.FirstOrDefault(dimensionValues => dimensionValues.DimensionId == labelFilter.DimensionName);
                    if (filterValues != null)
                    {
                        values.AddRange(filterValues.Values.Select(value => value.GetRepresentation()));
                    }
                }

                // With no filter values at all, the filter's configured text is shown instead of
                // an empty string.
                if(values.Count == 0) values.Add(labelFilter.NoFilterText);

                var template = TextTemplateHelper.GetTemplate(new[] { "Filter values", labelFilter.DimensionName });
                // Values from several groups are joined with duplicates removed and sorted, so "B,
                // A, B" becomes "A, B".
                source = TextTemplateHelper.ReplaceTemplate(source, template, string.Join(", ", values.Distinct().OrderBy(s => s)));
            }

            return source;
        }

        private static string ReplaceRecordFilterTemplates(this LabelComponent component, string source, List<FilterGroup> affectedDriverGroups, IEnumerable<GroupFilter> groupFilters)
        {
            foreach (var templateComponent in component.TemplateComponents)
            {
                if (!ComponentDescriptor.IsRecordComponent(templateComponent) || templateComponent.LoadingFromServer || templateComponent.DataDefinition.Series.Count <= 0) continue;
                
                var template = TextTemplateHelper.GetTemplate(templateComponent.GetLabelTemplateItems());
                
                if(!source.Contains(template)) continue;

                // Only the first series defines the record field. It is assumed to be a
                // RecordSeries, and the cast throws otherwise.
                var series = (RecordSeries)templateComponent.DataDefinition.Series[0];
                var fieldData = FiltrationHelper.GetRecord(series.Record.Id(), series.FieldPath, affectedDriverGroups, groupFilters);
                source = ReplaceRecordFieldTemplate(source, fieldData, template);
            }

            return source;
        }

        private static string ReplaceRecordFieldTemplate(string source, CellData fieldData, string template)
        {
            if (fieldData != null)
            {
                string url; string label;
                if (CheckURL(fieldData.Value, out url, out label))
                {
                    // Both branches insert the HTML-encoded field value, so markup in a record
                    // field shows as text.
                    return TextTemplateHelper.ReplaceTemplate(source, template, System.Web.HttpUtility.HtmlEncode(fieldData.Value));
                }
                return TextTemplateHelper.ReplaceTemplate(source, template, System.Web.HttpUtility.HtmlEncode(fieldData.Value));
            }

            // A missing record clears the template rather than leaving the placeholder visible.
            return TextTemplateHelper.ReplaceTemplate(source, template, string.Empty);
        }

        private static string ReplaceProperties(this LabelComponent component, string source, SessionDocuments sessionDocuments)
        {
            foreach (var property in Constants.Properties)
            {
                var template = TextTemplateHelper.GetTemplate(new [] {property});
                switch (property)
                {
                    case "User name":
                        // An empty user name is shown as "-".
                        source = TextTemplateHelper.ReplaceTemplate(source, template, string.IsNullOrEmpty(sessionDocuments.Session.User.Name) ? "-" : sessionDocuments.Session.User.Name);
                        break;
                    case "Current date":
                        // The time comes from the server clock, which is not the viewer's time
                        // zone.
                        source = TextTemplateHelper.ReplaceTemplate(source, template, DateTimeFormatAssistant.FormatDateTime(sessionDocuments.DateTimeFormat, DateTime.Now, component.DateTimeFormat, false));
                        break;
                }
            }

            return source;
        }

        private static string ApplyTextStyle(string source, string template, CellPaintingItem cellPaintingItem)
        {
            var color = cellPaintingItem?.Color;
            var backgroundColor = cellPaintingItem?.BackgroundColor;
            if (string.IsNullOrEmpty(color) && string.IsNullOrEmpty(backgroundColor))
                return source;

            var htmlDocument = new HtmlDocument();

            htmlDocument.LoadHtml(source);

            // The matches are copied into a list first because the loop replaces nodes while it
            // walks them. Only the first occurrence in each text node is wrapped.
            foreach (var htmlNode in htmlDocument.DocumentNode.SelectNodes("//text()").ToList())
            {
                if (htmlNode.InnerText.Contains(template))
                {
                    var index = htmlNode.InnerText.IndexOf(template);
                    // The text is copied before the node is replaced, because the split below is
                    // built from this copy and the original node leaves the tree.
                    var str = htmlNode.InnerText;
                    var parentNode = htmlNode.ParentNode;
                    var htmlTextNode = htmlDocument.CreateTextNode(str.Substring(0, index));
                    // Order matters: the prefix node must be in the tree first, since the span and
                    // the suffix are inserted after it. For "Total: {T} units", this gives "Total:
                    // ", a span holding the template and " units".
                    parentNode.ReplaceChild(htmlTextNode, htmlNode);
                    var htmlElement = htmlDocument.CreateElement("span");
                    htmlElement.AppendChild(htmlDocument.CreateTextNode(template));
                    parentNode.InsertAfter(htmlElement, htmlTextNode);
                    parentNode.InsertAfter(htmlDocument.CreateTextNode(str.Substring(index + template.Length)), htmlElement);

                    var dict = new Dictionary<string, string>();
                    if (!string.IsNullOrEmpty(color))
                        dict["color"] = color;
                    if (!string.IsNullOrEmpty(backgroundColor))
                        dict["background-color"] = backgroundColor;

                    htmlElement.Attributes.Add(htmlDocument.CreateAttribute("style", string.Join(";", dict.Select(s => s.Key + ":" + s.Value))));
                    // This marker lets MergeStyle pick up the inline style of inserted values even
                    // when the default style is in use.
                    htmlElement.Attributes.Add(htmlDocument.CreateAttribute("template", "true"));
                }
            }

            return htmlDocument.DocumentNode.InnerHtml;
        }

        public static Dictionary<string, string> GetStyle(HtmlAttribute textStyle, Dictionary<string, string> parentStyle = null)
        {
            // With no style attribute the parent dictionary itself is returned, not a copy, so
            // callers must not change it in place.
            if (textStyle == null || string.IsNullOrEmpty(textStyle.Value))
                return parentStyle ?? new Dictionary<string, string>();
            // The parent is copied, so inherited styles are not changed by the child's entries.
            // The child's keys override the parent's.
            var style = parentStyle != null ? new Dictionary<string, string>(parentStyle) : new Dictionary<string, string>();
            string[] keyValue;
            foreach (var chunk in textStyle.Value.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A value that contains ':' is cut at the second colon, because only the first two
                // parts are kept.
                keyValue = chunk.Split(':');
                if (keyValue.Length < 2) continue;
                // "px" and quotes are removed so that "font-size: 14px" becomes " 14" for
                // Convert.ToInt32 and quoted font names lose their quotes.
                style[keyValue[0].Trim()] = keyValue[1].Replace("px", "").Replace("'", "");
            }

            return style;
        }

        public static bool CheckURL(string source, out string url, out string label)
        {
            url = string.Empty;
            label = source;

            // Matching is done on a lower-cased copy, but the url and label are cut from the
            // original text in label, so their case is kept. The indexes agree because both
            // strings have the same length for ordinary text.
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
                        // This skips past "href=" to the quote character.
                        startindex = startindex + 5; //href= - 5 chars
                        var chr = source[startindex];
                        if (chr == '\'' || chr == '"')
                        {
                            startindex++;
                            var endindex = source.IndexOf(chr, startindex);
                            if (endindex > startindex)
                            {
                                url = label.Substring(startindex, endindex - startindex);

                                startindex = source.IndexOf('>', endindex);

                                if (startindex > endindex)
                                {
                                    endindex = source.IndexOf('<', startindex);
                                    if (endindex > startindex)
                                    {
                                        // The label is the text between the first '>' after the
                                        // href value and the next '<'.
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

        public static string GetTitleText(this BaseComponentAppearance appearance)
        {
            if (appearance == null) return "";
            var document = new HtmlDocument();
            document.LoadHtml(appearance.TitleHtml);
            // A null appearance gives an empty title instead of throwing.
            return document.DocumentNode.InnerText;
        }

        public static string GetHtmlText(this string text)
        {
            // The text is inserted as-is, without HTML encoding.
            return $"<p><span>{text}</span></p>";
        }

        public static Dictionary<string, string> MergeStyle(bool useDefaultStyle, HtmlNode node, Dictionary<string, string> parentStyle)
        {
            // Text nodes have no attributes, so they inherit the parent style unchanged.
            if (node.Attributes == null) return parentStyle;
            if (!useDefaultStyle) return GetStyle(node.Attributes["style"], parentStyle);
            // When the default style is in use, only spans marked as inserted template values add
            // their own inline style.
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
            // Empty strings mean "not set" and never match the checks in GetCurrentPdfStyle.
            style["font-weight"] = defaultTextStyle.Font.Bold ? "bold" : "";
            style["font-style"] = defaultTextStyle.Font.Italic ? "italic" : "";
            style["text-decoration"] = defaultTextStyle.Font.Underline ? "underline" : "";
            style["color"] = defaultTextStyle.Font.Color;

            return style;
        }

        public static dbAutoTrack.PDFWriter.Graphics.TextStyle GetCurrentPdfStyle(Dictionary<string, string> currentStyle)
        {
            // These defaults apply when the style dictionary has no matching key.
            var size = 16;
            var familyName = "Verdana";
            var style = FontStyle.Regular;
            var textColor = PDFColor.Black;

            string value;
            if (currentStyle.TryGetValue("font-size", out value))
            {
                // Throws for a value that is not a whole number, such as "12.5".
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

            // The font size is given in pixels, and underline is passed separately, taken from the
            // same flag set.
            return new dbAutoTrack.PDFWriter.Graphics.TextStyle(new dbAutoTrack.PDFWriter.PDFFont(new Font(familyName, size, style, GraphicsUnit.Pixel), true), size, textColor,
                backgroundColor, (style & FontStyle.Underline) == FontStyle.Underline);
        }

        private static PDFColor GetBackgroundColor(Dictionary<string, string> currentStyle)
        {
            string value;
            // A null result means no background is drawn.
            if (!currentStyle.TryGetValue("background-color", out value)) return null;
            var color = value.GetColor();
            return new RGBColor(color.R, color.G, color.B);
        }
    }
}
