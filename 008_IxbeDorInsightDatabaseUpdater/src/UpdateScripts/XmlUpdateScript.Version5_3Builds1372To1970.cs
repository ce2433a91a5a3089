/*
 * Migrates stored XML documents, each wrapped in an XMLContainer, through a chain of version steps
 * from 5.3.0.1372 to 5.3.0.1970, where each step's target version is the next step's starting
 * version. Every step takes the whole container list and reads each container's XML with LINQ to
 * XML. It then either writes a rewritten document back through SetXML or flags the container with
 * SetNeedRemove, and returns the same list object. Most steps keep a per-container changed flag
 * and call SetXML only when it is set, so untouched documents keep their original text.
 * RemoveMetrics is the one shared helper, used by the forecast step to prune execution plans, and
 * RemoveConfigurationSettings is run a second time by a later step.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IxbeDor.Insight.DatabaseUpdater.Core;
namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    public partial class XmlUpdateScript
    {
        /// <summary>
        /// Works in three passes and then a cleanup. Forecast containers are all flagged for
        /// removal, and any non-empty ErrorMetric Id in their XML is collected. Error containers
        /// are flagged unconditionally. Derived containers are flagged only when their own
        /// container Id is in the collected set. The Ids of every flagged container are then passed
        /// to RemoveMetrics for each execution plan. The derived pass therefore depends on the
        /// forecast pass having already filled removedMetricIds.
        /// </summary>
        [XmlUpdate("MetricForecast", "MetricForecastError", "MetricDerived", "ExecutionPlan")]
        [XMLUpdateScript("5.3.0.1372", "5.3.0.1375")]
        [SQLUpdateScript("5.3.0.1374", "5.3.0.1375")]
        [SkipIfNoData]
        // Удаляет инсайты Forecast, ForecastError и Derived с ссылкой на Forecast.
        // Удаляет ссылки на удаленные метрики из исполнения
        public static List<XMLContainer> RemoveForecastAndForecastError(List<XMLContainer> containers)
        {
            // Holds Ids read from ErrorMetric elements; only the derived pass below reads it.
            var removedMetricIds = new HashSet<Guid>();
            // Holds the container Ids of everything flagged in any pass; this set, not
            // removedMetricIds, is what gets stripped from execution plans.
            var changedContainers = new HashSet<Guid>();

            var forecasts = containers.Where(c => c.Container.Descriptor.Category == "MetricForecast").ToArray();
            foreach (var container in forecasts)
            {
                // A forecast whose XML fails to parse is only logged. It is still flagged and
                // recorded, because those two calls sit after the try/catch.
                try
                {
                    var root = XDocument.Parse(container.XML).Root;
                    var errorMetricElement = root.Element("ErrorMetric");
                    if (errorMetricElement != null)
                    {
                        var errorMetricIdAttr = errorMetricElement.Attribute("Id");
                        // An attribute that is missing, not a Guid, or equal to Guid.Empty adds
                        // nothing to the set.
                        if (errorMetricIdAttr != null && Guid.TryParse(errorMetricIdAttr.Value, out var errorMetricId)
                            && errorMetricId != Guid.Empty
                        )
                        {
                            removedMetricIds.Add(errorMetricId);
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.Warn(e);
                }
                container.SetNeedRemove();
                changedContainers.Add(container.Container.Id);
            }

            foreach (var container in containers.Where(c => c.Container.Descriptor.Category == "MetricForecastError"))
            {
                container.SetNeedRemove();
                changedContainers.Add(container.Container.Id);
            }

            foreach (var container in containers.Where(c => c.Container.Descriptor.Category == "MetricDerived"))
            {
                // Compares the derived container's own Id, not any Id inside its XML, with the
                // collected error-metric Ids.
                if (removedMetricIds.Contains(container.Container.Id))
                {
                    container.SetNeedRemove();
                    changedContainers.Add(container.Container.Id);
                }
            }

            // When nothing was flagged, execution plans are not parsed or touched at all.
            if (changedContainers.Count > 0)
            {
                foreach (var executionPlanContainer in containers.Where(c => c.Container.Descriptor.Category == "ExecutionPlan"))
                {
                    RemoveMetrics(executionPlanContainer, changedContainers);
                }
            }
            return containers;
        }

        /// <summary>
        /// Removes from one execution plan every Metric under ExecutionSteps/ExecutionStep/Metrics
        /// whose Id parses as a Guid contained in metrics. Steps without Metrics, metrics without
        /// an Id, and Ids that are not Guids are left in place. Parsing is not wrapped in a try, so
        /// a malformed plan throws to the caller.
        /// </summary>
        public static void RemoveMetrics(XMLContainer container, HashSet<Guid> metrics)
        {
            var executionPlan = XDocument.Parse(container.XML);
            var executionSteps = executionPlan.Root?.Element("ExecutionSteps");
            bool changed = false;

            if (executionSteps != null)
            {
                foreach (var executionStep in executionSteps.Elements("ExecutionStep"))
                {
                    var metricsElement = executionStep.Element("Metrics");
                    if (metricsElement != null)
                        foreach (var metricElement in metricsElement.Elements("Metric").ToArray())
                        {
                            var metricIdAttr = metricElement.Attribute("Id");
                            if (metricIdAttr != null && Guid.TryParse(metricIdAttr.Value, out var metricId)
                                && metrics.Contains(metricId)
                            )
                            {
                                metricElement.Remove();
                                changed = true;
                            }
                        }
                }
            }

            // Reserializes only when a Metric was removed, so an unaffected plan keeps its exact
            // original text.
            if (changed) container.SetXML(executionPlan.ToString());
        }

        /// <summary>
        /// Replaces the embedded resource font path with the bare family name by plain text
        /// substitution, without parsing the XML. SetXML is called for every container, even one
        /// with no match. A failure goes to LogErrorForContainer, and the remaining containers are
        /// still processed.
        /// </summary>
        [XmlUpdate("View")]
        [XMLUpdateScript("5.3.0.1375", "5.3.0.1380")]
        [SQLUpdateScript("5.3.0.1375", "5.3.0.1380")]
        [SkipIfNoData]
        //Заменяет ссылку на шрифт Century Gothic из ресурсов на Century Gothic
        public List<XMLContainer> RemoveCenturyGothic(List<XMLContainer> containers)
        {
            foreach (var container in containers)
            {
                try
                {
                    // String.Replace here is ordinal and case-sensitive and replaces every
                    // occurrence in the text.
                    var xml = container.XML
                        .Replace("/IxbeDor.Insight.SLResources;component/fonts/GOTHIC.TTF#Century Gothic", "Century Gothic");
                    container.SetXML(xml);
                }
                catch (Exception e)
                {
                    LogErrorForContainer(container, e);
                }
            }
            return containers;
        }

        /// <summary>
        /// Moves the company configuration settings into the solution configuration document.
        /// List.Find uses only the first container of each category. Nothing happens unless both
        /// containers exist and both parsed roots are non-null. Parsing is not guarded, so
        /// malformed XML in either container throws.
        /// </summary>
        [XmlUpdate("SolutionConfigDocument", "Company.ConfigurationSettings")]
        [XMLUpdateScript("5.3.0.1380", "5.3.0.1428")]
        [SQLUpdateScript("5.3.0.1380", "5.3.0.1428")]
        public static List<XMLContainer> RemoveConfigurationSettings(List<XMLContainer> containers)
        {
            var solutionConfigurationSettings = containers.Find(c => c.Container.Descriptor.Category == "SolutionConfigDocument");
            var companyConfigurationSettings = containers.Find(c => c.Container.Descriptor.Category == "Company.ConfigurationSettings");
            if (solutionConfigurationSettings != null && companyConfigurationSettings != null)
            {
                var solutionXmlFile = XDocument.Parse(solutionConfigurationSettings.XML);
                var companyXmlFile = XDocument.Parse(companyConfigurationSettings.XML);
                if (companyXmlFile.Root != null && solutionXmlFile.Root != null)
                {
                    // Removes every ConfigurationSettings element at any depth in the solution
                    // document before the company root is appended.
                    solutionXmlFile.Descendants("ConfigurationSettings").Remove();
                    // RemoveAttributes strips every attribute from the company root, namespace
                    // declarations included, so the appended element carries none of them.
                    companyXmlFile.Root.RemoveAttributes();
                    // The company root still belongs to its own XDocument, so Add attaches a copy
                    // of it rather than moving it.
                    solutionXmlFile.Root.Add(companyXmlFile.Root);
                    var xml = solutionXmlFile.ToString();
                    solutionConfigurationSettings.SetXML(xml);
                    // The company container is flagged only after the solution XML has been
                    // written, so its content survives inside the solution document.
                    companyConfigurationSettings.SetNeedRemove();
                }
            }
            return containers;
        }

        /// <summary>
        /// Copies each menu style's default style and border style names into its opened
        /// counterparts. Walks Root/Children/BaseComponent/Appearances/BaseComponentAppearance and
        /// uses the xsi type attribute to pick which child styles to update. Xml.Root must not be
        /// null, and parsing is not guarded.
        /// </summary>
        [XmlUpdate("View")]
        [XMLUpdateScript("5.3.0.1428", "5.3.0.1438")]
        [SQLUpdateScript("5.3.0.1428", "5.3.0.1438")]
        [SkipIfNoData]
        public static List<XMLContainer> UpdateOpenedStyleMenuStyle(List<XMLContainer> containers)
        {
            // The HashSet drops the repeated "EntityDriverAppearance". An EntityDriverAppearance
            // is also checked separately further down for a MenuItemsStyle placed directly under
            // the appearance.
            var appearanceTypesForUpdate = new HashSet<string>(
                new[] { "AggregationDriverAppearance", "DriverAppearance", "EntityDriverAppearance", "PeriodDriverAppearance", "TimeDriverAppearance", "LanguageSelectionAppearance", "EntityDriverAppearance" }
            );

            // Always overwrites the opened names, even non-empty ones, creating OpenedStyleName
            // and OpenedBorderStyleName when they are missing. A missing DefaultStyleName falls
            // back to "Menu item style", and a missing border name falls back to "Menu item border
            // style". A present but empty element copies as empty, because ?? only covers a
            // missing element.
            var setValue = new Action<XElement>((menuStyle) =>
            {
                var styleNameElement = menuStyle.Element("DefaultStyleName");
                var styleName = styleNameElement?.Value ?? "Menu item style";
                var openedStyleName = menuStyle.Element("OpenedStyleName");
                if (openedStyleName == null)
                {
                    openedStyleName = new XElement("OpenedStyleName");
                    menuStyle.Add(openedStyleName);
                }
                openedStyleName.Value = styleName;

                var borderStyleNameElement = menuStyle.Element("DefaultBorderStyleName");
                var borderStyleName = borderStyleNameElement?.Value ?? "Menu item border style";
                var openedBorderStyleName = menuStyle.Element("OpenedBorderStyleName");
                if (openedBorderStyleName == null)
                {
                    openedBorderStyleName = new XElement("OpenedBorderStyleName");
                    menuStyle.Add(openedBorderStyleName);
                }
                openedBorderStyleName.Value = borderStyleName;
            });

            foreach (var container in containers)
            {
                var xmlFile = XDocument.Parse(container.XML);
                var children = xmlFile.Root.Element("Children");
                var changed = false;
                if (children != null)
                {
                    foreach (var baseComponent in children.Elements("BaseComponent"))
                    {
                        var appearances = baseComponent.Element("Appearances");
                        if (appearances != null)
                        {
                            foreach (var baseComponentAppearance in appearances.Elements("BaseComponentAppearance"))
                            {
                                var typeAttribute = baseComponentAppearance.Attribute(_xsi + "type");
                                if (typeAttribute != null)
                                {
                                    // For a listed type, ItemStyle and
                                    // SimpleModeSettings/MenuItemsStyle are updated when present.
                                    // Changed is set on the type match alone, so the document is
                                    // reserialized even if neither element exists.
                                    if (appearanceTypesForUpdate.Contains(typeAttribute.Value))
                                    {
                                        var itemStyle = baseComponentAppearance.Element("ItemStyle");
                                        if (itemStyle != null)
                                        {
                                            setValue(itemStyle);
                                        }
                                        var simpleModeSettings = baseComponentAppearance.Element("SimpleModeSettings");
                                        if (simpleModeSettings != null)
                                        {
                                            var menuItemsStyle = simpleModeSettings.Element("MenuItemsStyle");
                                            if (menuItemsStyle != null)
                                            {
                                                setValue(menuItemsStyle);
                                            }
                                        }
                                        changed = true;
                                    }
                                    // This is not an else of the check above. An
                                    // EntityDriverAppearance therefore gets its ItemStyle, its
                                    // SimpleModeSettings/MenuItemsStyle and its direct
                                    // MenuItemsStyle all updated in one visit.
                                    if (typeAttribute.Value == "EntityDriverAppearance")
                                    {
                                        var menuItemsStyle = baseComponentAppearance.Element("MenuItemsStyle");
                                        if (menuItemsStyle != null)
                                        {
                                            setValue(menuItemsStyle);
                                        }
                                        changed = true;
                                    }
                                    else if (typeAttribute.Value == "MenuAppearance")
                                    {
                                        var menuLevelStyles = baseComponentAppearance.Element("MenuLevelStyles");
                                        if (menuLevelStyles != null)
                                        {
                                            // Every direct child of MenuLevelStyles is treated as
                                            // a menu style, whatever its element name.
                                            foreach (var menuLevelStyle in menuLevelStyles.Elements())
                                            {
                                                setValue(menuLevelStyle);
                                            }
                                        }
                                        changed = true;
                                    }
                                }
                            }
                        }
                    }
                }
                if (changed)
                {
                    container.SetXML(xmlFile.ToString());
                }
            }
            return containers;
        }

        /// <summary>
        /// Gives each available OLAP metric reference a matching OlapMeasure entry. Existing
        /// measure Ids are collected first. Then each OlapReference under Metrics whose IsAvailable
        /// is exactly "true" and whose MeasureId is not yet collected gets a new OlapMeasure. The
        /// new element carries that MeasureId and a Format child with a fixed Id and the Name
        /// "Number". Example: with Measures holding A and references A (true) and B (true), only B
        /// is added.
        /// </summary>
        [XmlUpdate("OlapMetricDocument")]
        [XMLUpdateScript("5.3.0.1438", "5.3.0.1573")]
        [SQLUpdateScript("5.3.0.1438", "5.3.0.1573")]
        [SkipIfNoData]
        public static List<XMLContainer> UpdateOlapMeasureInOlapDocument(List<XMLContainer> containers)
        {
            foreach (var container in containers)
            {
                var changed = false;
                var xmlDocument = XDocument.Parse(container.XML);
                var measuresElement = xmlDocument.Root.Element("Measures");
                // Holds MeasureId values already present, compared ordinally, so Ids differing
                // only in letter case count as different.
                var idSet = new HashSet<string>();

                if (measuresElement != null)
                {
                    foreach (var measureElement in measuresElement.Elements("OlapMeasure"))
                    {
                        var idAttr = measureElement.Attribute("MeasureId");
                        if (idAttr != null)
                            idSet.Add(idAttr.Value);
                    }
                }
                else
                {
                    // Creates Measures up front when it is missing so new measures have a parent.
                    // If nothing is added afterwards, changed stays false and this empty element
                    // is never saved.
                    measuresElement = new XElement("Measures");
                    xmlDocument.Root.Add(measuresElement);
                }
                var element = xmlDocument.Root.Element("Metrics");
                if (element != null)
                {
                    foreach (var olapReference in element.Elements("OlapReference"))
                    {
                        var isAvailableAttr = olapReference.Attribute("IsAvailable");
                        // The comparison is case-sensitive, so "True" or "1" do not count as
                        // available.
                        if (isAvailableAttr != null && isAvailableAttr.Value == "true")
                        {
                            var measureIdAttr = olapReference.Attribute("MeasureId");
                            if (measureIdAttr != null && !idSet.Contains(measureIdAttr.Value))
                            {
                                var newMeasureElement = new XElement("OlapMeasure");
                                newMeasureElement.SetAttributeValue("MeasureId", measureIdAttr.Value);
                                measuresElement.Add(newMeasureElement);
                                var newFormatElement = new XElement("Format");
                                newMeasureElement.Add(newFormatElement);
                                newFormatElement.SetAttributeValue("Id", "901d7582-5356-46ef-8ddb-d830704e68f1");
                                newFormatElement.SetAttributeValue("Name", "Number");
                                changed = true;
                            }
                        }
                    }
                }
                if (changed)
                {
                    container.SetXML(xmlDocument.ToString());
                }
            }
            return containers;
        }

        /// <summary>
        /// Walks the same Children/BaseComponent/Appearances path as the menu style step, but acts
        /// only on the three grid appearance types listed below.
        /// </summary>
        [XmlUpdate("View")]
        [XMLUpdateScript("5.3.0.1573", "5.3.0.1663")]
        [SQLUpdateScript("5.3.0.1573", "5.3.0.1663")]
        [SkipIfNoData]
        // Сначала решили делать update для всех компонентов которые имеют TotalAmountText, потом решили делать только для RecordGrid, потом решили делать для всех Grid-овых компонентов которые используют Page.GridControl.
        // Убирает ':' из TotalAmountText, когда text оканчивается на ':', в компонентах которые используют Page.GridControl.
        public static List<XMLContainer> RemoveRedundantDoubleDotFromRecordGridTotalAmountText(List<XMLContainer> containers)
        {
            var gridTypesUsingPageGridControl = new HashSet<string>(new[] { "MetricGridAppearance", "ProcessGridAppearance", "RecordGridAppearance" });
            foreach (var container in containers)
            {
                var xmlFile = XDocument.Parse(container.XML);
                var children = xmlFile.Root.Element("Children");
                var changed = false;
                if (children != null)
                {
                    foreach (var baseComponent in children.Elements("BaseComponent"))
                    {
                        var appearances = baseComponent.Element("Appearances");
                        if (appearances != null)
                        {
                            foreach (var baseComponentAppearance in appearances.Elements("BaseComponentAppearance"))
                            {
                                var typeAttribute = baseComponentAppearance.Attribute(_xsi + "type");
                                if (typeAttribute != null && gridTypesUsingPageGridControl.Contains(typeAttribute.Value))
                                {
                                    var totalAmountTextElement = baseComponentAppearance.Element("TotalAmountText");
                                    // LastIndexOf(':') equal to Length - 1 means the last
                                    // character is a colon. The Length > 0 check excludes empty
                                    // text, where LastIndexOf returns -1 and Length - 1 is also
                                    // -1, and Substring would then throw.
                                    if (totalAmountTextElement != null && totalAmountTextElement.Value.Length > 0 && totalAmountTextElement.Value.LastIndexOf(':') == totalAmountTextElement.Value.Length - 1)
                                    {
                                        // Only one trailing colon is dropped: "Total:" becomes
                                        // "Total", "Total::" becomes "Total:", and "Total: " with
                                        // a trailing space is left as it is.
                                        totalAmountTextElement.Value = totalAmountTextElement.Value.Substring(0, totalAmountTextElement.Value.Length - 1);
                                        changed = true;
                                    }
                                }
                            }
                        }
                    }
                }
                if (changed)
                {
                    container.SetXML(xmlFile.ToString());
                }
            }
            return containers;
        }


        /// <summary>
        /// Runs RemoveConfigurationSettings again over a later version range, with the same
        /// categories and conditions. Nothing happens unless both a solution configuration document
        /// and a company settings container are in the list.
        /// </summary>
        [XmlUpdate("SolutionConfigDocument", "Company.ConfigurationSettings")]
        [XMLUpdateScript("5.3.0.1663", "5.3.0.1677")]
        [SQLUpdateScript("5.3.0.1663", "5.3.0.1677")]
        // это вторая попытка отправиться по пути RemoveConfigurationSettings
        public static List<XMLContainer> RemoveConfigurationSettings2Attempt(List<XMLContainer> containers)
        {
            return RemoveConfigurationSettings(containers);
        }

        /// <summary>
        /// Fills eight state style names on the ItemStyle of driver, entity driver and aggregation
        /// driver appearances, each with its own fixed default. Existing non-empty values are kept.
        /// </summary>
        [XmlUpdate("View")]
        [XMLUpdateScript("5.3.0.1677", "5.3.0.1716")]
        [SQLUpdateScript("5.3.0.1677", "5.3.0.1716")]
        [SkipIfNoData]
        public static List<XMLContainer> SetMenuIteDefaultmDriversStyles(List<XMLContainer> containers)
        {
            // The repeated names collapse in the HashSet, leaving three types.
            var appearanceTypesForUpdate = new HashSet<string>(
                new[] { "DriverAppearance", "EntityDriverAppearance", "EntityDriverAppearance", "AggregationDriverAppearance", "AggregationDriverAppearance" }
            );

            // Adds the named child when it is missing and writes the default only when the value
            // is null or empty, so a second run changes no values.
            var setValue = new Action<XElement, string, string>((itemStyle, propertyName, defaultValue) =>
            {
                var styleNameElement = itemStyle.Element(propertyName);
                if (styleNameElement == null)
                {
                    styleNameElement = new XElement(propertyName);
                    itemStyle.Add(styleNameElement);
                }
                if (string.IsNullOrEmpty(styleNameElement.Value))
                {
                    styleNameElement.Value = defaultValue;
                }
            });

            foreach (var container in containers)
            {
                var xmlFile = XDocument.Parse(container.XML);
                var children = xmlFile.Root.Element("Children");
                var changed = false;
                if (children != null)
                {
                    foreach (var baseComponent in children.Elements("BaseComponent"))
                    {
                        var appearances = baseComponent.Element("Appearances");
                        if (appearances != null)
                        {
                            foreach (var baseComponentAppearance in appearances.Elements("BaseComponentAppearance"))
                            {
                                var typeAttribute = baseComponentAppearance.Attribute(_xsi + "type");
                                if (typeAttribute != null && appearanceTypesForUpdate.Contains(typeAttribute.Value))
                                {
                                    var itemStyle = baseComponentAppearance.Element("ItemStyle");
                                    if (itemStyle != null)
                                    {
                                        setValue(itemStyle, "DefaultStyleName", "Driver item style");
                                        setValue(itemStyle, "DefaultBorderStyleName", "Driver item border style");
                                        setValue(itemStyle, "HoverStyleName", "Driver item hover style");
                                        setValue(itemStyle, "HoverBorderStyleName", "Driver item hover border style");
                                        setValue(itemStyle, "SelectedStyleName", "Driver item selected style");
                                        setValue(itemStyle, "SelectedBorderStyleName", "Driver item selected border style");
                                        setValue(itemStyle, "OpenedStyleName", "Driver item opened style");
                                        setValue(itemStyle, "OpenedBorderStyleName", "Driver item opened border style");

                                    }
                                    // Changed follows the type match alone, so a matching
                                    // appearance without ItemStyle still causes the document to be
                                    // reserialized.
                                    changed = true;
                                }
                            }
                        }
                    }
                }
                if (changed)
                {
                    container.SetXML(xmlFile.ToString());
                }
            }
            return containers;
        }

        /// <summary>
        /// Rewrites the letter case of column names referenced by geo layers to the spellings
        /// listed in allColumnNames. For every GeoLayer under GeoLayers and under SpecialLayers,
        /// each attribute whose local name ends in "Field" is looked up case-insensitively. The
        /// listed spelling replaces the value when it differs. A document with a null root, or with
        /// neither layer list, is left untouched.
        /// </summary>
        [XmlUpdate("GeoDatabase")]
        [XMLUpdateScript("5.3.0.1716", "5.3.0.1886")]
        [SQLUpdateScript("5.3.0.1716", "5.3.0.1886")]
        [SkipIfNoData]
        public static List<XMLContainer> GeoDatabaseFieldNamesToUperrCase(List<XMLContainer> containers)
        {
            // Distinct removes exact repeats, and ToDictionary then keys each name by its
            // upper-case form. Two entries differing only in case would produce the same key and
            // make ToDictionary throw, so a new name must not be a case variant of one already
            // listed.
            var allColumnNames = new[]
            {
                "Id",
                "Code",
                "City",
                "CityEnglishName",
                "Country",
                "State",
                "Population",
                "F8",
                "F9",
                "F10",
                "F12",
                "F13",
                "F14",
                "F15",
                "F16",
                "StateCode",
                "Scale",
                "Latitude",
                "Longitude",
                "CENTER",
                "Id",
                "CO99_D00_",
                "CO99_D00_I",
                "State",
                "County",
                "Name",
                "Lsad",
                "LsadTrans",
                "StateId",
                "CountryCode",
                "Scale",
                "Perimeter",
                "Area",
                "CenterX",
                "CenterY",
                "X1",
                "Y1",
                "X2",
                "Y2",
                "CENTER",
                "GEOM_SMALL",
                "GEOM",
                "GEOM1",
                "GEOM2",
                "GEOM3",
                "Id",
                "Code",
                "Name",
                "CenterX",
                "CenterY",
                "Scale",
                "X1",
                "Y1",
                "X2",
                "Y2",
                "CENTER",
                "GEOM",
                "GEOM1",
                "GEOM2",
                "GEOM3",
                "Id",
                "Name",
                "Fips",
                "Code",
                "CountryCode",
                "Scale",
                "Perimeter",
                "Area",
                "CenterX",
                "CenterY",
                "X1",
                "Y1",
                "X2",
                "Y2",
                "CENTER",
                "GEOM",
                "GEOM1",
                "GEOM2",
                "GEOM3",
                "Id",
                "ZT01_D00_",
                "ZT01_D00_I",
                "Zcta",
                "Name",
                "Lsad",
                "LsadTrans",
                "StateId",
                "CountyId",
                "CountryCode",
                "Scale",
                "Area",
                "Perimeter",
                "X1",
                "Y1",
                "X2",
                "Y2",
                "Latitude",
                "Longitude",
                "CENTER",
                "GEOM_SMALL",
                "GEOM",
                "GEOM1",
                "GEOM2",
                "GEOM3",
            }.Distinct().ToDictionary(v => v.ToUpper());

            var processGeoLayerAttribute = new Func<XElement, string, bool>((geoLayer, attrName) =>
            {
                var attr = geoLayer.Attribute(attrName);
                // Example: "cityenglishname" upper-cases to "CITYENGLISHNAME", which maps to
                // "CityEnglishName". That differs ordinally, so it is written back and true is
                // returned. A value already spelled "City", or a name not in the list, returns
                // false.
                if (attr != null && allColumnNames.TryGetValue(attr.Value.ToUpper(), out var newColumnName) && newColumnName != attr.Value)
                {
                    attr.Value = newColumnName;
                    return true;
                }
                return false;
            });


            var processGeoLayer = new Func<XElement, bool>(geoLayer =>
            {
                var result = false;
                var suffix = "Field";
                // The suffix match is case-sensitive: "NameField" qualifies and "Namefield" does
                // not. The lazy sequence is enumerated while values change, which works because
                // only attribute values are modified, not the set of attributes.
                var fieldAttrNames = geoLayer.Attributes().Select(at => at.Name.LocalName).Where(n => n.EndsWith(suffix, StringComparison.InvariantCulture));
                foreach (var fieldAttrName in fieldAttrNames)
                {
                    // Uses |= rather than || so every field attribute is processed even after an
                    // earlier one has changed.
                    result |= processGeoLayerAttribute(geoLayer, fieldAttrName);
                }
                return result;
            });

            foreach (var container in containers)
            {
                var xmlFile = XDocument.Parse(container.XML);
                var documentElement = xmlFile.Root;

                var changed = false;
                if (documentElement != null)
                {
                    var geoLayersElement = documentElement.Element("GeoLayers");
                    if (geoLayersElement != null)
                    {
                        foreach (var geoLayerElement in geoLayersElement.Elements("GeoLayer"))
                        {
                            // Layers under SpecialLayers are checked the same way below, and
                            // changed accumulates across both lists.
                            changed |= processGeoLayer(geoLayerElement);
                        }
                    }
                    var specialLayersElement = documentElement.Element("SpecialLayers");
                    if (specialLayersElement != null)
                    {
                        foreach (var geoLayerElement in specialLayersElement.Elements("GeoLayer"))
                        {
                            changed |= processGeoLayer(geoLayerElement);
                        }
                    }
                }
                if (changed)
                {
                    container.SetXML(xmlFile.ToString());
                }
            }
            return containers;
        }

        /// <summary>
        /// Adds Tahoma as a fallback after Century Gothic in two places. For components whose xsi
        /// type is LabelComponent it updates the Html element. For every appearance of every
        /// component, whatever the component type, it updates TitleHtml. Empty or missing elements
        /// are skipped.
        /// </summary>
        [XmlUpdate("View")]
        [XMLUpdateScript("5.3.0.1886", "5.3.0.1970")]
        [SQLUpdateScript("5.3.0.1886", "5.3.0.1970")]
        [SkipIfNoData]
        // Заменяет 'font-family:'Century Gothic';' на 'font-family:'Century Gothic',Tahoma;' в LabelComponent.Html и TitleHtml
        public static List<XMLContainer> ReplaceGotilFontForLabelAndControlTitle(List<XMLContainer> containers)
        {
            // Matches font-family, optional whitespace around the colon, 'Century Gothic' in
            // single quotes, optional whitespace, then a semicolon, ignoring case. Text this step
            // has already produced does not match again, because its closing quote is followed by
            // a comma rather than a semicolon.
            var reg = new System.Text.RegularExpressions.Regex("font-family\\s*:\\s*'Century Gothic'\\s*;", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
            var replaceGoticWithTahoma = new Func<XElement, bool>((htmlElement) =>
            {
                // Every match is rewritten in the compact spelling, whatever its original case or
                // spacing.
                var newValue = reg.Replace(htmlElement.Value, "font-family:'Century Gothic',Tahoma;");
                // A change is detected by comparing lengths, and the value is reassigned either
                // way. Example: "font-family:'Century Gothic';" is 29 characters and becomes 36
                // characters, seven longer because of ",Tahoma".
                var result = newValue.Length != htmlElement.Value.Length;
                htmlElement.Value = newValue;
                return result;
            });
            foreach (var container in containers)
            {
                var xmlFile = XDocument.Parse(container.XML);
                var children = xmlFile.Root.Element("Children");
                var changed = false;
                if (children != null)
                {
                    foreach (var baseComponent in children.Elements("BaseComponent"))
                    {
                        var typeAttriburte = baseComponent.Attribute(_xsi + "type");
                        if (typeAttriburte != null)
                        {
                            if (typeAttriburte.Value == "LabelComponent")
                            {
                                var html = baseComponent.Element("Html");
                                if (html != null && !string.IsNullOrEmpty(html.Value))
                                {
                                    // Uses |= so a label without a match does not clear a change
                                    // recorded earlier in the same document.
                                    changed |= replaceGoticWithTahoma(html);
                                }
                            }
                        }
                        var appearances = baseComponent.Element("Appearances");
                        if (appearances != null)
                        {
                            foreach (var baseComponentAppearance in appearances.Elements("BaseComponentAppearance"))
                            {
                                var titleHtml = baseComponentAppearance.Element("TitleHtml");
                                if (titleHtml != null && !string.IsNullOrEmpty(titleHtml.Value))
                                {
                                    changed |= replaceGoticWithTahoma(titleHtml);
                                }
                            }
                        }
                    }
                }
                if (changed)
                {
                    container.SetXML(xmlFile.ToString());
                }
            }
            return containers;
        }
    }
}
