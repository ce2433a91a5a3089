/*
 * Migrates stored XML documents through a chain of version steps. Each step is a public method
 * whose SQLUpdateScript attribute gives a from and a to version, and the to of each method equals
 * the from of the next, running from 5.0.106050 to 5.1.110237. Every step except
 * AddDocumentVisibilityToRegression parses each container's XML, edits the tree in place, writes
 * it back with SetXML and returns the same list. A container whose processing throws goes to
 * LogErrorForContainer, and the others still run. Several steps replace a raw id element with a
 * typed reference: an Id attribute plus an _xsi type of DocumentReferenceOf followed by a document
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DatabaseUpdater.Core;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    public partial class XmlUpdateScript
    {
        #region 5.0.106050

        /// <summary>
        /// Turns every BaseSeries of type MetricSeries or MetricGroupSeries, at any depth under the
        /// root, into a MetricSeries that carries a Metric reference element. The old MetricId
        /// element is read but left in place.
        /// </summary>
        [SQLUpdateScript("5.0.106050", "5.0.106139")]
        [XmlUpdate("View")]
        [SkipIfNoData]
        public List<XMLContainer> UpdateMetricSeries(List<XMLContainer> containers)
        {
            foreach (var c in containers)
            {
                // SetXML is not reached for a container whose parsing or editing throws. The error
                // goes to LogErrorForContainer, and the loop continues with the next container.
                try
                {
                    var document = XDocument.Parse(c.XML);

                    if (document.Root != null)
                    {
                        foreach (var series in document.Root.Descendants("BaseSeries"))
                        {
                            // The type is read in the _xsi namespace, so an unqualified attribute
                            // named type is not matched.
                            var attr = series.Attribute(_xsi + "type");
                            if (attr != null)
                            {
                                if (attr.Value == "MetricSeries" || attr.Value == "MetricGroupSeries")
                                {
                                    // The reference is stored in a Metric child of the series. Its
                                    // Id attribute is added only when a MetricId element exists,
                                    // while the type attribute below is always added.
                                    var metricElement = GetOrCreateElement(series, "Metric");
                                    var metricIdElement = series.Element("MetricId");

                                    if (metricIdElement != null)
                                    {
                                        metricElement.Add(new XAttribute("Id", metricIdElement.Value));
                                    }

                                    // Chooses the reference type from the old series type before
                                    // it is overwritten: MetricSeries gives
                                    // DocumentReferenceOfMetric and MetricGroupSeries gives
                                    // DocumentReferenceOfMetricGroupDocument.
                                    var docType = $"DocumentReferenceOf{(attr.Value == "MetricSeries" ? "Metric" : "MetricGroupDocument")}";
                                    metricElement.Add(new XAttribute(_xsi + "type", docType));

                                    // Both old series types now share the MetricSeries type. From
                                    // here on, only the _xsi type on the Metric child tells a
                                    // single metric from a metric group, which is why this
                                    // assignment must come after docType is computed.
                                    attr.Value = "MetricSeries";
                                }
                            }
                        }
                    }

                    // Writes the edited tree back as text on the container object itself, which is
                    // why the method can return the list it was given.
                    c.SetXML(document.ToString());
                }
                catch (Exception e)
                {
                    LogErrorForContainer(c, e);
                }
            }

            return containers;
        }

        /// <summary>
        /// For MetricGroup documents, rebuilds each child of the root's Metrics element as a
        /// MetricSeries wrapper. It then applies the same BaseSeries conversion as
        /// UpdateMetricSeries to the whole document.
        /// </summary>
        [SQLUpdateScript("5.0.106139", "5.0.106204")]
        [XmlUpdate("MetricGroup")]
        [SkipIfNoData]
        public List<XMLContainer> ChangeMetricGroupDescriptorsToMetricSeries(List<XMLContainer> containers)
        {
            foreach (var c in containers)
            {
                try
                {
                    var document = XDocument.Parse(c.XML);

                    if (document.Root != null)
                    {
                        var metricGroup = document.Root.Element("Metrics");
                        if (metricGroup != null)
                        {
                            // The children are copied into a list before RemoveAll detaches them
                            // from Metrics. The list keeps them reachable, so each can be reshaped
                            // and added back inside its new wrapper.
                            var metrics = metricGroup.Elements().ToList();

                            metricGroup.RemoveAll();

                            foreach (var metric in metrics)
                            {
                                // Example: a child
                                // <M><DisplayName>Sales</DisplayName><Id>7</Id><X/></M> ends up as
                                // a MetricSeries holding Appearance/Caption "Sales" and a Metric
                                // element with Id 7 and type DocumentReferenceOfMetric. It also
                                // holds the child renamed DataDefinition, which still contains X
                                // but no DisplayName or Id.
                                var metricSeries = new XElement("MetricSeries");

                                var displayName = metric.Element("DisplayName");
                                if (displayName != null)
                                {
                                    // DisplayName is detached before renaming and re-adding. LINQ
                                    // to XML copies an element that still has a parent when it is
                                    // added elsewhere, so without Remove the name would also stay
                                    // inside DataDefinition.
                                    displayName.Remove();
                                    displayName.Name = "Caption";

                                    GetOrCreateElement(metricSeries, "Appearance").Add(displayName);
                                }

                                var metricDescriptor = metric.Element("DimensionFilter");
                                if (metricDescriptor != null)
                                {
                                    // Same move as DisplayName: DimensionFilter leaves the old
                                    // element and becomes a direct child of MetricSeries.
                                    metricDescriptor.Remove();

                                    metricSeries.Add(metricDescriptor);
                                }

                                var id = metric.Element("Id");
                                if (id != null)
                                {
                                    // Only the text of Id is kept, as the Metric reference's Id
                                    // attribute, and removing the element keeps it out of
                                    // DataDefinition. The reference here is always typed
                                    // DocumentReferenceOfMetric, and no reference is built when Id
                                    // is missing.
                                    id.Remove();

                                    var referenceElement = GetOrCreateElement(metricSeries, "Metric");
                                    referenceElement.Add(new XAttribute("Id", id.Value));
                                    referenceElement.Add(new XAttribute(_xsi + "type", "DocumentReferenceOfMetric"));
                                }

                                // Whatever the child was named, it is renamed DataDefinition. It
                                // is added to MetricSeries last, with only the elements left after
                                // the removals above.
                                metric.Name = "DataDefinition";

                                metricSeries.Add(metric);

                                // The wrapper takes the old child's place under Metrics. Order
                                // follows the snapshot list, so the original order of metrics is
                                // kept.
                                metricGroup.Add(metricSeries);
                            }
                        }

                        // Repeats the UpdateMetricSeries conversion for any BaseSeries in the
                        // MetricGroup document, including ones that are not under Metrics.
                        foreach (var series in document.Root.Descendants("BaseSeries"))
                        {
                            var attr = series.Attribute(_xsi + "type");
                            if (attr != null)
                            {
                                if (attr.Value == "MetricSeries" || attr.Value == "MetricGroupSeries")
                                {
                                    var metricElement = GetOrCreateElement(series, "Metric");
                                    var metricIdElement = series.Element("MetricId");

                                    if (metricIdElement != null)
                                    {
                                        metricElement.Add(new XAttribute("Id", metricIdElement.Value));
                                    }

                                    var docType = $"DocumentReferenceOf{(attr.Value == "MetricSeries" ? "Metric" : "MetricGroupDocument")}";
                                    metricElement.Add(new XAttribute(_xsi + "type", docType));

                                    attr.Value = "MetricSeries";
                                }
                            }
                        }
                    }

                    c.SetXML(document.ToString());
                }
                catch (Exception e)
                {
                    LogErrorForContainer(c, e);
                }
            }

            return containers;
        }

        #endregion

        #region 5.0.106204

        /// <summary>
        /// Deletes every top-level child component of a View whose Appearances contain, at any
        /// depth, a BaseComponentAppearance typed as one of the three map appearances listed below.
        /// </summary>
        [SQLUpdateScript("5.0.106204", "5.0.108185")]
        [XmlUpdate("View")]
        [SkipIfNoData]
        public List<XMLContainer> RemoveOldMapConponents(List<XMLContainer> containers)
        {
            var removeConponentList = new[]
            {
                "MapPinAppearance",
                "MapBubbleAppearance",
                "MapGradientBubbleAppearance"
            };

            foreach (var c in containers)
            {
                try
                {
                    var document = XDocument.Parse(c.XML);

                    if (document.Root != null)
                    {
                        var childrenElement = document.Root.Element("Children");
                        if (childrenElement != null)
                        {
                            // The children are snapshotted because components are removed from
                            // Children during the loop. Walking the live Elements() sequence while
                            // removing from it would cut the walk short.
                            var childElements = childrenElement.Elements().ToList();

                            foreach (var childElement in childElements)
                            {
                                var appearances = childElement.Element("Appearances");
                                if (appearances != null)
                                {
                                    // Descendants looks through nested elements too, not only
                                    // direct children of Appearances.
                                    foreach (var baseAppearance in appearances.Descendants("BaseComponentAppearance"))
                                    {
                                        var attr = baseAppearance.Attribute(_xsi + "type");

                                        if (attr != null)
                                        {
                                            if (removeConponentList.Contains(attr.Value))
                                            {
                                                // One matching appearance is enough to drop the
                                                // whole component. The break stops scanning the rest
                                                // of its appearances, which now belong to a detached
                                                // element.
                                                childElement.Remove();
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    c.SetXML(document.ToString());
                }
                catch (Exception e)
                {
                    LogErrorForContainer(c, e);
                }
            }

            return containers;
        }

        #endregion

        #region 5.0.108185

        /// <summary>
        /// For Report documents, overwrites the ProjectId of each element directly under the node
        /// FindElement returns for the path Report/Views. Views without a ProjectId get none added.
        /// </summary>
        [SQLUpdateScript("5.0.108185", "5.0.108186")]
        [XmlUpdate("Report")]
        [SkipIfNoData]
        public List<XMLContainer> RemoveProjectIdFromOldReport(List<XMLContainer> containers)
        {
            foreach (var c in containers)
            {
                try
                {
                    var document = XDocument.Parse(c.XML);

                    if (document.Root != null)
                    {
                        // When FindElement returns null, the document is written back without
                        // change.
                        var viewsElement = FindElement(document.Root, "Report/Views");
                        if (viewsElement != null)
                        {
                            foreach (var viewElement in viewsElement.Elements())
                            {
                                var projectIdElement = viewElement.Element("ProjectId");
                                if (projectIdElement != null)
                                {
                                    // The new value is the string form of Guid.Empty, whatever the
                                    // previous id was.
                                    projectIdElement.Value = Guid.Empty.ToString();
                                }
                            }
                        }
                    }

                    c.SetXML(document.ToString());
                }
                catch (Exception e)
                {
                    LogErrorForContainer(c, e);
                }
            }

            return containers;
        }

        #endregion

        #region 5.0.108186

        /// <summary>
        /// Fills an empty TitleHtml in every BaseComponentAppearance under a view's top-level
        /// components with HTML built from that appearance's TitleText.
        /// </summary>
        [SQLUpdateScript("5.0.108186", "5.0.108229")]
        [XmlUpdate("View")]
        [SkipIfNoData]
        public List<XMLContainer> FixEmptyTitles(List<XMLContainer> containers)
        {
            foreach (var c in containers)
            {
                try
                {
                    var document = XDocument.Parse(c.XML);

                    if (document.Root != null)
                    {
                        var childrenElement = document.Root.Element("Children");
                        if (childrenElement != null)
                        {
                            foreach (var childElement in childrenElement.Elements())
                            {
                                var appearances = childElement.Element("Appearances");
                                if (appearances != null)
                                {
                                    foreach (var baseAppearance in appearances
                                               .Descendants("BaseComponentAppearance"))
                                    {
                                        // TitleHtml is fetched through GetOrCreateElement before
                                        // the check, and its Value is read right after, so a title
                                        // that is already set is left alone.
                                        var titleHtml = GetOrCreateElement(baseAppearance, "TitleHtml");

                                        // XElement.Value is never null, so this tests for an empty
                                        // string, and a whitespace-only title counts as set. An
                                        // appearance with no TitleText keeps an empty TitleHtml.
                                        if (string.IsNullOrEmpty(titleHtml.Value))
                                        {
                                            var titleText = baseAppearance.Element("TitleText");

                                            // Example: TitleText "A & B" encodes to "A &amp; B",
                                            // giving the value <div><span>A &amp; B</span></div>.
                                            if (titleText != null)
                                            {
                                                // The title text is HTML-encoded before it is
                                                // inserted; the value is stored as element text, so
                                                // LINQ to XML escapes the markup when the document
                                                // is saved.
                                                titleHtml.Value =
                                                    $"<div><span>{System.Net.WebUtility.HtmlEncode(titleText.Value)}</span></div>";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    c.SetXML(document.ToString());
                }
                catch (Exception e)
                {
                    LogErrorForContainer(c, e);
                }
            }

            return containers;
        }

        #endregion

        #region 5.0.108229

        /// <summary>
        /// For ExecutionPlan documents, moves the StartFrom and EndTo attributes of the root's
        /// Scheduling element onto its SchedulingInterval child as FromTicks and ToTicks.
        /// </summary>
        [SQLUpdateScript("5.0.108229", "5.0.108230")]
        [XmlUpdate("ExecutionPlan")]
        [SkipIfNoData]
        public List<XMLContainer> ChangeSchedulingIntervalToDateTimeInterval(List<XMLContainer> containers)
        {
            foreach (var c in containers)
            {
                try
                {
                    var document = XDocument.Parse(c.XML);

                    if (document.Root != null)
                    {
                        var scheduling = document.Root.Element("Scheduling");
                        if (scheduling != null)
                        {
                            // Both attributes are looked up before any change, so either may be
                            // missing on its own. A missing one simply produces no attribute on
                            // SchedulingInterval.
                            var from = scheduling.Attribute("StartFrom");
                            var to = scheduling.Attribute("EndTo");

                            // SchedulingInterval is obtained even when neither attribute is
                            // present.
                            var schedulingInterval = GetOrCreateElement(scheduling, "SchedulingInterval");

                            if (from != null)
                            {
                                // An XAttribute keeps its Value after Remove, so the text is
                                // copied verbatim, with no unit conversion. SetAttributeValue
                                // replaces an existing FromTicks or ToTicks rather than adding a
                                // second one.
                                from.Remove();
                                schedulingInterval.SetAttributeValue("FromTicks", from.Value);
                            }

                            if (to != null)
                            {
                                to.Remove();
                                schedulingInterval.SetAttributeValue("ToTicks", to.Value);
                            }
                        }
                    }

                    c.SetXML(document.ToString());
                }
                catch (Exception e)
                {
                    LogErrorForContainer(c, e);
                }
            }

            return containers;
        }

        #endregion

        #region 5.0.108230

        /// <summary>
        /// In every LabelComponent directly under a view's Children, turns the underscore forms of
        /// five placeholder names in the Html text back into their spaced forms.
        /// </summary>
        [SQLUpdateScript("5.0.108230", "5.0.108424")]
        [XmlUpdate("View")]
        [SkipIfNoData]
        public List<XMLContainer> ReplaceUnderlineInTheTextComponent(List<XMLContainer> containers)
        {
            var tokensToReplace = new[] { "User name", "Current date", "Filter values", "Start date", "End date" };

            foreach (var c in containers)
            {
                try
                {
                    var document = XDocument.Parse(c.XML);

                    if (document.Root != null)
                    {
                        var childrenElement = document.Root.Element("Children");
                        if (childrenElement != null)
                        {
                            foreach (var childElement in childrenElement.Elements())
                            {
                                // Only components whose _xsi type is exactly LabelComponent are
                                // touched; other components with an Html element keep it as is.
                                if (childElement.Attribute(_xsi + "type") != null &&
                                    childElement.Attribute(_xsi + "type").Value == "LabelComponent")
                                {
                                    var html = childElement.Element("Html");
                                    if (html != null)
                                    {
                                        foreach (var token in tokensToReplace)
                                        {
                                            // Each token's underscore form is built by swapping
                                            // spaces for underscores, then replaced
                                            // case-sensitively wherever it occurs. For example,
                                            // "Hello User_name, Start_date" becomes "Hello User
                                            // name, Start date", with Value rewritten once per
                                            // token.
                                            html.Value = html.Value.Replace(token.Replace(" ", "_"), token);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    c.SetXML(document.ToString());
                }
                catch (Exception e)
                {
                    LogErrorForContainer(c, e);
                }
            }

            return containers;
        }

        #endregion

        #region 5.0.108424

        /// <summary>
        /// Resets the MarkerSettings action to None on the action item of menu, button, image and
        /// label components, including every nested entry under it.
        /// </summary>
        [SQLUpdateScript("5.0.108424", "5.0.108821")]
        [XmlUpdate("View")]
        [SkipIfNoData]
        public List<XMLContainer> RemoveMakerSettingsAction(List<XMLContainer> containers)
        {
            // A top-level component's _xsi type must match one of these four names exactly for its
            // ActionItem to be visited.
            var componentsToHaveAction = new HashSet<string>
            {
                "MenuComponent",
                "ButtonComponent",
                "ImageComponent",
                "LabelComponent"
            };

            foreach (var container in containers)
            {
                try
                {
                    var document = XDocument.Parse(container.XML);

                    if (document.Root != null)
                    {
                        var childrenElement = document.Root.Element("Children");
                        if (childrenElement != null)
                        {
                            foreach (var childElement in childrenElement.Elements())
                            {
                                if (childElement.Attribute(_xsi + "type") != null &&
                                    componentsToHaveAction.Contains(childElement.Attribute(_xsi + "type").Value))
                                {
                                    var menuItem = childElement.Element("ActionItem");

                                    if (menuItem != null)
                                    {
                                        // Calls the private overload below, which takes one
                                        // XElement and recurses through the item tree.
                                        RemoveMakerSettingsAction(menuItem);
                                    }
                                }
                            }
                        }
                    }

                    container.SetXML(document.ToString());
                }
                catch (Exception e)
                {
                    LogErrorForContainer(container, e);
                }
            }

            return containers;
        }

        /// <summary>
        /// Sets ExecuteAction to None when its text is exactly MarkerSettings, then repeats this
        /// for every element under the item's Children, so nesting at any depth is covered.
        /// Recursion stops at items without a Children element, and other action values are
        /// untouched.
        /// </summary>
        private void RemoveMakerSettingsAction(XElement menuItem)
        {
            var executeAction = menuItem.Element("ExecuteAction");

            if (executeAction != null && executeAction.Value == "MarkerSettings")
            {
                executeAction.Value = "None";
            }

            var children = menuItem.Element("Children");
            // The null-conditional skips items with no Children. Each child is treated as an item
            // in its own right, whatever its element name.
            children?.Elements().ForEach(RemoveMakerSettingsAction);
        }

        #endregion

        #region 5.0.108821

        /// <summary>
        /// Multiplies seconds by 1000 for each top-level component's RefreshInterval and for the
        /// LoadingPanelTimeout of every BaseComponentAppearance below its Appearances. Unlike the
        /// earlier 5.0 steps, this one also carries an XMLUpdateScript attribute, starting from
        /// 5.0.0.
        /// </summary>
        [SQLUpdateScript("5.0.108821", "5.1.109854")]
        [XmlUpdate("View")]
        [XMLUpdateScript("5.0.0", "5.1.109854")]
        [SkipIfNoData]
        public List<XMLContainer> ChangeSecondsIntervalToMilliseconds(List<XMLContainer> containers)
        {
            foreach (var c in containers)
            {
                try
                {
                    var document = XDocument.Parse(c.XML);

                    if (document.Root != null)
                    {
                        var childrenElement = document.Root.Element("Children");
                        if (childrenElement != null)
                        {
                            foreach (var childElement in childrenElement.Elements())
                            {
                                // ChangeInterval accepts a missing element, so components without
                                // RefreshInterval need no check here.
                                ChangeInterval(childElement.Element("RefreshInterval"));

                                var appearances = childElement.Element("Appearances");
                                if (appearances != null)
                                {
                                    foreach (var baseAppearance in appearances
                                               .Descendants("BaseComponentAppearance"))
                                    {
                                        ChangeInterval(baseAppearance.Element("LoadingPanelTimeout"));
                                    }
                                }
                            }
                        }
                    }

                    c.SetXML(document.ToString());
                }
                catch (Exception e)
                {
                    LogErrorForContainer(c, e);
                }
            }

            return containers;
        }

        /// <summary>
        /// Rewrites an integer count of seconds as milliseconds, so "30" becomes "30000". A null
        /// element, or text that int.TryParse rejects such as "1.5" or an empty value, is left
        /// unchanged.
        /// </summary>
        private void ChangeInterval(XElement intervalElement)
        {
            if (intervalElement != null && int.TryParse(intervalElement.Value, out int seconds))
            {
                intervalElement.Value = (seconds * 1000).ToString();
            }
        }

        #endregion

        #region 5.1.109854

        /// <summary>
        /// Removes every CountPercent entry from the TooltipTimeDataItems lists of appearances
        /// under a view's top-level components.
        /// </summary>
        [SQLUpdateScript("5.1.109854", "5.1.109860")]
        [XmlUpdate("View")]
        [XMLUpdateScript("5.1.109854", "5.1.109860")]
        [SkipIfNoData]
        public List<XMLContainer> RemoveCountPercentFromProcessCharts(List<XMLContainer> containers)
        {
            foreach (var c in containers)
            {
                try
                {
                    var document = XDocument.Parse(c.XML);

                    if (document.Root != null)
                    {
                        var childrenElement = document.Root.Element("Children");

                        if (childrenElement != null)
                        {
                            foreach (var childElement in childrenElement.Elements())
                            {
                                var appearances = childElement.Element("Appearances");
                                if (appearances != null)
                                {
                                    foreach (var baseAppearance in appearances
                                               .Descendants("BaseComponentAppearance"))
                                    {
                                        var tooltipTimeDataItems = baseAppearance.Element("TooltipTimeDataItems");
                                        if (tooltipTimeDataItems != null)
                                        {
                                            // The items are copied into a list first, so removing
                                            // one does not end the walk over its siblings. Only
                                            // entries whose full text is exactly CountPercent are
                                            // removed.
                                            var itemsToRemove = tooltipTimeDataItems.Elements().ToList();
                                            foreach (var element in itemsToRemove)
                                            {
                                                if (element.Value == "CountPercent")
                                                {
                                                    element.Remove();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    c.SetXML(document.ToString());
                }
                catch (Exception e)
                {
                    LogErrorForContainer(c, e);
                }
            }

            return containers;
        }

        #endregion

        #region 5.1.109860

        /// <summary>
        /// Gives RecordSeries and TTSeries series, at any depth, a typed reference built from their
        /// old id element. The series type attribute itself stays as it is.
        /// </summary>
        [SQLUpdateScript("5.1.109860", "5.1.110073")]
        [XmlUpdate("View")]
        [XMLUpdateScript("5.1.109860", "5.1.110073")]
        [SkipIfNoData]
        public List<XMLContainer> UpdateRecordAndTTSeries(List<XMLContainer> containers)
        {
            foreach (var c in containers)
            {
                try
                {
                    var document = XDocument.Parse(c.XML);

                    if (document.Root != null)
                    {
                        foreach (var series in document.Root.Descendants("BaseSeries"))
                        {
                            var attr = series.Attribute(_xsi + "type");
                            if (attr != null)
                            {
                                if (attr.Value == "RecordSeries")
                                {
                                    // For example, a RecordSeries whose RecordId holds 12 gets a
                                    // Record child with Id 12 and type
                                    // DocumentReferenceOfRecordDocument.
                                    ChangeIdToReference(series, "Record", "RecordId", "RecordDocument");
                                }
                                else if (attr.Value == "TTSeries")
                                {
                                    // A TTSeries gets a TranslationTable reference typed
                                    // DocumentReferenceOfTranslationTable, with its Id taken from
                                    // TranslationTableId.
                                    ChangeIdToReference(series, "TranslationTable", "TranslationTableId", "TranslationTable");
                                }
                            }
                        }
                    }

                    c.SetXML(document.ToString());
                }
                catch (Exception e)
                {
                    LogErrorForContainer(c, e);
                }
            }

            return containers;
        }

        /// <summary>
        /// Converts the ids of ParameterDriver and EntityDriver components directly under a view's
        /// Children into typed references, and renames the parameter value element.
        /// </summary>
        [SQLUpdateScript("5.1.110073", "5.1.110112")]
        [XmlUpdate("View")]
        [XMLUpdateScript("5.1.110073", "5.1.110112")]
        [SkipIfNoData]
        public List<XMLContainer> UpdateParameterAndEntityDriver(List<XMLContainer> containers)
        {
            foreach (var c in containers)
            {
                try
                {
                    var document = XDocument.Parse(c.XML);

                    if (document.Root != null)
                    {
                        var childrenElement = document.Root.Element("Children");
                        if (childrenElement != null)
                        {
                            foreach (var childElement in childrenElement.Elements().ToList())
                            {
                                var attr = childElement.Attribute(_xsi + "type");
                                if (attr != null)
                                {
                                    if (attr.Value == "ParameterDriver")
                                    {
                                        // The old id element is read under the name ParametrId as
                                        // spelled. The reference becomes a Parameter element of
                                        // type DocumentReferenceOfParameter.
                                        ChangeIdToReference(childElement, "Parameter", "ParametrId", "Parameter");
                                        // ParametrValue changed to ParameterValue
                                        var param = childElement.Element("ParametrValue");
                                        if (param != null)
                                        {
                                            param.Name = "ParameterValue";
                                        }
                                    }
                                    else if (attr.Value == "EntityDriver")
                                    {
                                        // Entities changes into Record or Metric depending on Entities Type
                                        var entities = childElement.Element("Entities");
                                        var entityDriverType = childElement.Element("EntityDriverType");
                                        // Only an EntityDriverType whose text is exactly Record
                                        // selects RecordDocument; any other value, or a missing
                                        // element, selects Metric. The same choice applies to
                                        // every entity and to the default entity.
                                        var docName = entityDriverType != null && entityDriverType.Value == "Record" ?
                                            "RecordDocument" : "Metric";

                                        if (entities != null)
                                        {
                                            // Each child of Entities, whatever its name, gets its
                                            // own Entity reference built from its EntityId.
                                            foreach (var metricElement in entities.Elements())
                                            {
                                                ChangeIdToReference(metricElement, "Entity", "EntityId", docName);
                                            }
                                        }

                                        // DefaultEntity may be absent; ChangeIdToReference returns
                                        // at once for a null element.
                                        ChangeIdToReference(childElement.Element("DefaultEntity"),
                                            "Entity", "EntityId", docName);
                                    }
                                }
                            }
                        }
                    }

                    c.SetXML(document.ToString());
                }
                catch (Exception e)
                {
                    LogErrorForContainer(c, e);
                }
            }

            return containers;
        }

        /// <summary>
        /// Adds a Report reference of type DocumentReferenceOfReportSchedule, taken from ReportId,
        /// to the ActionItem of any top-level view component and to every MenuItem nested anywhere
        /// inside it. No component type is checked.
        /// </summary>
        [SQLUpdateScript("5.1.110112", "5.1.110184")]
        [XmlUpdate("View")]
        [XMLUpdateScript("5.1.110112", "5.1.110184")]
        [SkipIfNoData]
        public List<XMLContainer> UpdateMenuItemReportToReference(List<XMLContainer> containers)
        {
            foreach (var c in containers)
            {
                try
                {
                    var document = XDocument.Parse(c.XML);

                    if (document.Root != null)
                    {
                        var childrenElement = document.Root.Element("Children");
                        if (childrenElement != null)
                        {
                            foreach (var childElement in childrenElement.Elements().ToList())
                            {
                                var item = childElement.Element("ActionItem");

                                if (item != null)
                                {
                                    ChangeIdToReference(item, "Report", "ReportId", "ReportSchedule");

                                    // Descendants reaches MenuItem elements at any depth. Items
                                    // without a ReportId still get a Report element carrying only
                                    // the type attribute.
                                    foreach (var menuItem in item.Descendants("MenuItem"))
                                    {
                                        ChangeIdToReference(menuItem, "Report", "ReportId", "ReportSchedule");
                                    }
                                }
                            }
                        }
                    }

                    c.SetXML(document.ToString());
                }
                catch (Exception e)
                {
                    LogErrorForContainer(c, e);
                }
            }

            return containers;
        }

        /// <summary>
        /// Adds a Record reference of type DocumentReferenceOfRecordDocument, taken from RecordId,
        /// to each top-level component whose _xsi type is ViewHolder.
        /// </summary>
        [SQLUpdateScript("5.1.110184", "5.1.110203")]
        [XmlUpdate("View")]
        [XMLUpdateScript("5.1.110184", "5.1.110203")]
        [SkipIfNoData]
        public List<XMLContainer> UpdateViewHolderRecordToReference(List<XMLContainer> containers)
        {
            foreach (var c in containers)
            {
                try
                {
                    var document = XDocument.Parse(c.XML);

                    if (document.Root != null)
                    {
                        var childrenElement = document.Root.Element("Children");
                        if (childrenElement != null)
                        {
                            foreach (var childElement in childrenElement.Elements().ToList())
                            {
                                var attr = childElement.Attribute(_xsi + "type");
                                if (attr != null && attr.Value == "ViewHolder")
                                    ChangeIdToReference(childElement, "Record", "RecordId", "RecordDocument");
                            }
                        }
                    }

                    c.SetXML(document.ToString());
                }
                catch (Exception e)
                {
                    LogErrorForContainer(c, e);
                }
            }

            return containers;
        }

        /// <summary>
        /// For Regression documents, this step returns the list it was given without parsing or
        /// changing any XML. Its attributes still mark the 5.1.110203 to 5.1.110237 step.
        /// </summary>
        [SQLUpdateScript("5.1.110203", "5.1.110237")]
        [XmlUpdate("Regression")]
        [XMLUpdateScript("5.1.110203", "5.1.110237")]
        [SkipIfNoData]
        public List<XMLContainer> AddDocumentVisibilityToRegression(List<XMLContainer> containers)
        {
            return containers;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Fetches the refName child via GetOrCreateElement and copies the text of the idName child
        /// into its Id attribute when that child exists. It always adds an _xsi type of
        /// DocumentReferenceOf plus docName, and leaves the old id element where it was. Example:
        /// refName Report, idName ReportId with text 5 and docName ReportSchedule yield a Report
        /// element with Id 5 and type DocumentReferenceOfReportSchedule.
        /// </summary>
        private void ChangeIdToReference(XElement element, string refName, string idName, string docName)
        {
            // This lets callers pass the result of Element(...) directly, as done for
            // DefaultEntity.
            if (element == null)
                return;

            var referenceElement = GetOrCreateElement(element, refName);
            var id = element.Element(idName);
            if (id != null)
            {
                referenceElement.Add(new XAttribute("Id", id.Value));
            }
            referenceElement.Add(new XAttribute(_xsi + "type", $"DocumentReferenceOf{docName}"));
        }

        #endregion
    }
}
