/*
 * Expands the placeholders in a label's HTML text and supplies small text and font helpers.
 * ReplaceTextTemplates first substitutes session and project properties, record field values, text
 * filter values and time filter bounds. It then replaces data templates by querying each template
 * component with the label's filters applied. A data value can be wrapped in a styled span, with
 * an optional icon, by parsing the HTML with HtmlAgilityPack. The other members split link text
 * into address and label, extract plain title text, wrap text in paragraph markup and map font
 * families for PdfFont.
 */
using System;
using System.Drawing;
using System.Linq;
using Ixbedor.Insight.Pdf;
using Ixbedor.Insight.Pdf.Settings;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataService.Code;
using HtmlAgilityPack;
using WcfDataService.Code.InsightService;
using FontStyle = System.Drawing.FontStyle;

namespace WcfDataService.Code.PdfHelpers
{
   internal static partial class TextDataProvider
   {
      /// <summary>
      /// Runs the non-data substitutions before the data templates. Each step takes and returns the
      /// whole text, so a later step sees what earlier ones produced.
      /// </summary>
      public static string ReplaceTextTemplates(this LabelComponent labelComponent, SessionDocuments sessionDocuments, ProjectStorageHolder project, string source, System.Collections.Generic.List<FilterGroup> affectedGroups,
         System.Collections.Generic.IEnumerable<GroupFilter> filters, System.Guid[] parentIds, System.Collections.Generic.IEnumerable<IDriverGroup> driverGroups, LoginDataMap userProperties)
      {
         source = labelComponent.ReplaceTemplates(sessionDocuments, source, affectedGroups, filters, project);
         source = labelComponent.ReplaceDataTemplates(sessionDocuments, project, source, affectedGroups, filters, parentIds, driverGroups, userProperties);
         return source;
      }
      private static string ReplaceDataTemplates(this LabelComponent labelComponent, SessionDocuments sessionDocuments, ProjectStorageHolder project, string source,
         System.Collections.Generic.List<FilterGroup> affectedGroups, System.Collections.Generic.IEnumerable<GroupFilter> filters, System.Guid[] parentIds, System.Collections.Generic.IEnumerable<IDriverGroup> driverGroups, LoginDataMap userProperties)
      {
         // Read once here; its ApplyComponentStyle flag decides whether each data value gets the
         // template component's style class.
         LabelAppearance appearance = ((BaseComponent)labelComponent).GenericComponentAppearance<LabelAppearance>();

         foreach (var templateComponent in labelComponent.TemplateComponents)
         {
            // Components without series have nothing to query, and their placeholder is left
            // untouched.
            if (templateComponent.DataDefinition.Series.Count <= 0)
            {
               continue;
            }
            // Record components not loading from the server were already filled from filter state
            // by ReplaceRecordFilterTemplates, so they are not queried again.
            if (ComponentDescriptor.IsRecordComponent(templateComponent) && !((BaseComponent)templateComponent).LoadingFromServer)
            {
               continue;
            }

            // The placeholder string is built from the component's label template items, and the
            // same string is used both to search and to replace.
            string template = TextTemplateHelper.GetTemplate(templateComponent.GetLabelTemplateItems());
            // Skips the query when the text holds no placeholder for this component.
            if (!source.Contains(template))
            {
               continue;
            }

            DataRequestConfiguration configuration = RequestConfigurationHelper.GetTemplateComponentConfiguration(templateComponent);
            try
            {
               // Filters are applied to the request configuration before data is fetched. They
               // come from the label's affected driver groups merged with affectedGroups, and
               // parentIds is copied into a new list for the call.
               FiltrationHelper.ApplyFilters(filters, templateComponent, configuration, FilterGroup.MergeGroups(((BaseComponent)labelComponent).GetAffectedDriverGroups(driverGroups), affectedGroups), new System.Collections.Generic.List<System.Guid>(parentIds), driverGroups);
               ComponentData componentData = CommonDataProvider.GetData(sessionDocuments, project, configuration, templateComponent, userProperties);
               string className = appearance.ApplyComponentStyle ? ((BaseComponent)templateComponent).ComponentAppearance.ComponentStyleName : "";
               source = ReplaceDataTemplate(source, templateComponent, componentData, template, className);
            }
            catch
            {
               // Any failure while filtering, fetching or replacing swaps the placeholder for an
               // empty string, so one failing component leaves a blank rather than stopping the
               // whole label.
               source = TextTemplateHelper.ReplaceTemplate(source, template, string.Empty);
            }
         }
         return source;
      }

      private static string ReplaceDataTemplate(string source, Component component, ComponentData componentData, string template, string className)
      {
         CellData cellData = new CellData();
         // Metric components show the total row unless it is empty; other components show the
         // first cell of the first data row. Example: a metric with total cells uses
         // TotalRow.Cells[0]. A non-metric with no data rows falls back to the total row. With
         // neither, an empty CellData is used.
         bool useDataRow = !ComponentDescriptor.IsMetricComponent(((BaseComponent)component).ComponentAppearance.ComponentType) || componentData.TotalRow.Cells.Count == 0;
         if (useDataRow && componentData.DataRows.Count > 0)
         {
            cellData = componentData.DataRows[0].Cells[0];
         }
         else if (componentData.TotalRow.Cells.Count > 0)
         {
            cellData = componentData.TotalRow.Cells[0];
         }
         // Styling runs first and wraps the placeholder itself in a span, so the replacement on
         // the next line puts the value inside that span.
         source = ApplyTextStyle(source, template, cellData.CellPaintingItem, className);
         source = TextTemplateHelper.ReplaceTemplate(source, template, cellData.Value);
         return source;
      }

      private static string ReplaceTemplates(this LabelComponent component, SessionDocuments sessionDocuments, string source,
                                             System.Collections.Generic.List<FilterGroup> affectedDriverGroups, System.Collections.Generic.IEnumerable<GroupFilter> groupFilters, ProjectStorageHolder project)
      {
         // Order of substitution: custom properties, record fields, text filter values, then time
         // filter bounds.
         source = component.ReplaceProperties(source, sessionDocuments, project);
         source = component.ReplaceRecordFilterTemplates(source, affectedDriverGroups, groupFilters);
         source = component.ReplaceTextFilters(source, affectedDriverGroups, groupFilters);
         source = component.ReplaceTimeFilters(source, affectedDriverGroups, groupFilters, sessionDocuments);
         return source;
      }

      private static string ReplaceTimeFilters(this LabelComponent component, string source, System.Collections.Generic.List<FilterGroup> affectedDriverGroups,
         System.Collections.Generic.IEnumerable<GroupFilter> groupFilters, SessionDocuments sessionDocuments)
      {
         foreach (var labelFilter in component.LabelTimeFilters)
         {
            // Starts unbounded and intersects every time filter aggregation found in the group
            // filters of all affected groups, so the result is the range common to all of them.
            DateTimeInterval interval = DateTimeInterval.Infinity();
            foreach (FilterGroup affectedDriverGroup in affectedDriverGroups)
            {
               // Affected groups are matched to group filters by comparing GroupValue with
               // GroupName; a group with no filter does not narrow the range.
               GroupFilter groupFilter = groupFilters.FirstOrDefault(item => item.GroupName == affectedDriverGroup.GroupValue);
               if (groupFilter != null)
               {
                  interval = groupFilter.DimensionValues.Where(filterValues => filterValues.IsTimeFilter).Select(filterValues => filterValues.GetTimeAggregation()).Aggregate(interval, (current, aggregation) => current.Intersect(aggregation));
               }
            }
            string template = TextTemplateHelper.GetTemplate(labelFilter.GetTemplate());
            // Prints either the start or the end of that range; the last argument is true when the
            // end date is shown.
            string value = sessionDocuments.DateTimeFormat.FormatDateTime(labelFilter.UseStartDate ? interval.From : interval.To, labelFilter.TimeFormat, !labelFilter.UseStartDate);
            source = TextTemplateHelper.ReplaceTemplate(source, template, value);
         }
         return source;
      }

      private static string ReplaceTextFilters(this LabelComponent component, string source, System.Collections.Generic.List<FilterGroup> affectedDriverGroups,
                                               System.Collections.Generic.IEnumerable<GroupFilter> groupFilters)
      {
         foreach (var labelFilter in component.LabelFilters)
         {
            System.Collections.Generic.List<string> values = new System.Collections.Generic.List<string>();
            foreach (FilterGroup affectedDriverGroup in affectedDriverGroups)
            {
               GroupFilter groupFilter = groupFilters.FirstOrDefault(item => item.GroupName == affectedDriverGroup.GroupValue);
               if (groupFilter != null)
               {
                  // Only the dimension named by the label filter counts, and only its first
                  // matching entry in each group filter.
                  DimensionFilterValues filterValues = groupFilter.DimensionValues.FirstOrDefault(filterValues => filterValues.DimensionId == labelFilter.DimensionName);
                  if (filterValues != null)
                  {
                     values.AddRange(filterValues.Values.Select(value => value.GetRepresentation()));
                  }
               }
            }
            // When no filter applies to the dimension, the label's NoFilterText is shown instead.
            if (values.Count == 0)
            {
               values.Add(labelFilter.NoFilterText);
            }
            // The placeholder is built from the fixed "Filter values" key and the dimension name,
            // so each label filter targets one dimension.
            string template = TextTemplateHelper.GetTemplate("Filter values", labelFilter.DimensionName);
            // Duplicates are dropped and the values sorted with the default string comparer before
            // joining. Example: B, A, B gathered from two groups becomes "A, B".
            source = TextTemplateHelper.ReplaceTemplate(source, template, string.Join(", ", values.Distinct().OrderBy(s => s)));
         }
         return source;
      }

      /// <summary>
      /// Fills record-component placeholders from the record selected by the current filters, with
      /// no data query. It handles only record components not loading from the server that have at
      /// least one series and whose placeholder is present in the text.
      /// </summary>
      private static string ReplaceRecordFilterTemplates(this LabelComponent component, string source,
                                                         System.Collections.Generic.List<FilterGroup> affectedDriverGroups, System.Collections.Generic.IEnumerable<GroupFilter> groupFilters)
      {
         foreach (var templateComponent in component.TemplateComponents)
         {
            if (!ComponentDescriptor.IsRecordComponent(templateComponent))
            {
               continue;
            }
            if (((BaseComponent)templateComponent).LoadingFromServer)
            {
               continue;
            }
            if (templateComponent.DataDefinition.Series.Count <= 0)
            {
               continue;
            }

            string template = TextTemplateHelper.GetTemplate(templateComponent.GetLabelTemplateItems());
            if (!source.Contains(template))
            {
               continue;
            }

            // Only the first series is read, and it must be a RecordSeries or the cast throws.
            RecordSeries recordSeries = (RecordSeries)templateComponent.DataDefinition.Series[0];
            CellData cellData = FiltrationHelper.GetRecord(recordSeries.Record.Id(), recordSeries.FieldPath, affectedDriverGroups, groupFilters);
            source = ReplaceRecordFieldTemplate(source, cellData, template);
         }
         return source;
      }

      private static string ReplaceRecordFieldTemplate(string source, CellData fieldData, string template)
      {
         // The field value is HTML-encoded because it is placed into HTML text; a missing record
         // gives an empty string.
         string data = fieldData != null ? System.Web.HttpUtility.HtmlEncode(fieldData.Value) : string.Empty;
         return TextTemplateHelper.ReplaceTemplate(source, template, data);
      }

      private static string ReplaceProperties(this LabelComponent component, string source, SessionDocuments sessionDocuments, ProjectStorageHolder project)
      {
         // Settings are read once and shared by all properties.
         var projectSettings = ProjectSettingsProvider.GetProjectSettings(project.Work);

         foreach (string customProperty in Constants.TextTemplateCustomProperties.AllProperties)
         {
            string template = TextTemplateHelper.GetTemplate(customProperty);
            string propertyValue = GetPropertyValue(customProperty, component, sessionDocuments, project, projectSettings);
            // A null or empty value replaces the placeholder with an empty string.
            source = TextTemplateHelper.ReplaceTemplate(source, template, string.IsNullOrEmpty(propertyValue) ? "" : propertyValue);
         }
         return source;
      }

      /// <summary>
      /// Maps each known property name to its value. Unknown names give an empty string, while an
      /// empty user name falls through to the dash returned after the switch.
      /// </summary>
      private static string GetPropertyValue(string property, LabelComponent component, SessionDocuments sessionDocuments, ProjectStorageHolder project, ProjectSettings projectSettings)
      {
         switch (property)
         {
            case "User name":
               {
                  if (!string.IsNullOrEmpty(sessionDocuments.Session.User.Name))
                  {
                     return sessionDocuments.Session.User.Name;
                  }
                  break;
               }
            case "Current date":
               {
                  // Uses the label's own DateTimeFormat with the current local time.
                  return sessionDocuments.DateTimeFormat.FormatDateTime(System.DateTime.Now, component.DateTimeFormat, false);
               }
            case "Insight project version":
            {
               return  projectSettings.AnalyticProjectVersion;
            }
            case "Insight project display name":
            {
               return projectSettings.AnalyticProjectName;
            }
            case "Insight version":
            {
               return BAMConfiguration.GetCurrentVersion();
            }
            default:
            {
               return "";
            }
         }
         // Reached only from the user name case when the name is empty.
         return "-";
      }

      private static string ApplyTextStyle(string source, string template, CellPaintingItem cellPaintingItem, string className)
      {
         // With neither a painting item nor a class name, the text is returned without being
         // parsed or re-serialized.
         if (cellPaintingItem == null && String.IsNullOrWhiteSpace(className))
         {
            return source;
         }

         var htmlDoc = new HtmlDocument();
         htmlDoc.LoadHtml(source);
         // Text nodes are collected into a list before the tree is changed below, so the splitting
         // does not disturb the iteration.
         var textNodes = htmlDoc.DocumentNode.SelectNodes("//text()").ToList();
         foreach (var textNode in textNodes.Where(textNode => textNode.InnerText.Contains(template)))
         {
            // Only the first occurrence in each text node is wrapped. The node is split into
            // prefix text, a span holding the placeholder, and suffix text, in that order.
            // Example: "Sum T now" with placeholder T becomes "Sum ", a span with T, and " now".
            var templateStartIndex = textNode.InnerText.IndexOf(template, StringComparison.Ordinal);
            var text = textNode.InnerText;
            var parentNode = textNode.ParentNode;
            var prefixNode = htmlDoc.CreateTextNode(text.Substring(0, templateStartIndex));
            parentNode.ReplaceChild(prefixNode, textNode);
            var htmlNode = htmlDoc.CreateElement("span");
            htmlNode.AppendChild(htmlDoc.CreateTextNode(template));
            parentNode.InsertAfter(htmlNode, prefixNode);
            parentNode.InsertAfter(htmlDoc.CreateTextNode(text.Substring(templateStartIndex + template.Length)), htmlNode);
            var styles = new System.Collections.Generic.Dictionary<string, string>();
            // Color and background come from the painting item; a null value leaves that style
            // entry out.
            if (cellPaintingItem != null)
            {
               if (cellPaintingItem.Color != null)
               {
                  styles["color"] = cellPaintingItem.Color;
               }
               if (cellPaintingItem.BackgroundColor != null)
               {
                  styles["background-color"] = cellPaintingItem.BackgroundColor;
               }
               if (!string.IsNullOrEmpty(cellPaintingItem.Icon))
               {
                  // The icon is an img element carrying the icon in an href attribute plus a
                  // template marker. IconAlign places it before or after the span; with IconOnly
                  // the span, and so the value, is removed and only the icon remains.
                  var iconNode = htmlDoc.CreateElement("img");
                  iconNode.Attributes.Add("template", "true");
                  iconNode.Attributes.Add("href", cellPaintingItem.Icon);
                  if (cellPaintingItem.IconAlign == ELeftRight.Left)
                  {
                     parentNode.InsertBefore(iconNode, htmlNode);
                  }
                  else
                  {
                     parentNode.InsertAfter(iconNode, htmlNode);
                  }
                  if (cellPaintingItem.IconOnly)
                  {
                     parentNode.RemoveChild(htmlNode);
                  }
               }
            }
            if (!string.IsNullOrEmpty(className))
            {
               htmlNode.Attributes.Add(htmlDoc.CreateAttribute("class", className));
            }
            // The style attribute is added even when no styles were collected, giving an empty
            // value; the template attribute marks the span as generated.
            htmlNode.Attributes.Add(htmlDoc.CreateAttribute("style", string.Join(";", styles.Select(s => s.Key + ":" + s.Value))));
            htmlNode.Attributes.Add(htmlDoc.CreateAttribute("template", "true"));
         }

         // Returns the re-serialized HTML of the whole document, not just the changed nodes.
         return htmlDoc.DocumentNode.InnerHtml;
      }

      /// <summary>
      /// An absolute URI becomes both address and label. A single anchor element gives its href, or
      /// null if it has none, together with its inner text. Anything else becomes a label with no
      /// address.
      /// </summary>
      public static TextDefinition GetTextDefinition(string source)
      {
         if (System.Uri.IsWellFormedUriString(source, System.UriKind.Absolute))
         {
            return new TextDefinition(source, source);
         }

         var documentNode = HtmlNode.CreateNode(source);
         if (documentNode != null && documentNode.Name == "a")
            return new TextDefinition(documentNode.Attributes["href"]?.Value, documentNode.InnerText);

         return new TextDefinition(null, source);
      }

      public static string GetTitleText(this BaseComponentAppearance appearance)
      {
         if (appearance == null) return String.Empty;
         var doc = new HtmlDocument();
         // Tags are dropped by taking the inner text, and HTML entities are then decoded to plain
         // characters.
         doc.LoadHtml(appearance.TitleHtml);
         return  System.Web.HttpUtility.HtmlDecode(doc.DocumentNode.InnerText);
      }

      public static string GetHtmlText(this string text)
      {
         // The text is inserted as is, without HTML encoding.
         return $"<p><span>{text}</span></p>";
      }

      /// <summary>
      /// Address is null when the source was plain text, and IsUrl reads Address through
      /// IsNotEmpty.
      /// </summary>
      public struct TextDefinition
      {
         public readonly string Address;
         public readonly string Label;

         public TextDefinition(string address, string label)
         {
            Address = address;
            Label = label;
         }

         public bool IsUrl => Address.IsNotEmpty();
      }

      /// <summary>
      /// Century Gothic is replaced by Tahoma; every other family is passed through unchanged.
      /// </summary>
      public static PdfFont GetPDFFont(string fontFamily, FontStyle fontStyle)
      {
         if (fontFamily == "Century Gothic")
         {
            fontFamily = "Tahoma";
         }

         return new PdfFont(fontFamily, fontStyle);
      }
   }

}
