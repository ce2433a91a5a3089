using IxbeDor.Insight.Common;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.ExtendedChart;
using IxbeDor.Insight.DatabaseManager;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Xml.Linq;
using ExtendedChartConverter = IxbeDor.Insight.DataDefs.Components.ExtendedChartConverter;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    public partial class XmlUpdateScript
    {
        /// <summary>
        /// Removes time-period entries from translation-table documents: DimensionItem children of
        /// Items whose DBName is "__StartDate" or "__EndDate", and item rows under each
        /// TranslationTableElement whose key string is "Start date" or "End date". A document is
        /// written back only if at least one node was removed.
        /// </summary>
        [XmlUpdate(
           "TranslationTable")]
        [XMLUpdateScript(
           v1: "5.3.0.191",
           v2: "5.3.0.266")]
        [SQLUpdateScript(
            v1: "5.3.0.265",
            v2: "5.3.0.266")]
        [SkipIfNoData]
        public List<XMLContainer> RemoveStartEndDateColumnsFromTranslationTable(List<XMLContainer> containers)
        {
            // The match is exact and case-sensitive, and an item without a DBName attribute is
            // never removed.
            Func<XElement, bool> isTimePeriodItem = (item) =>
            {
                var dbNameAttribute = item.Attribute("DBName");
                return dbNameAttribute != null && (dbNameAttribute.Value == "__StartDate" || dbNameAttribute.Value == "__EndDate");
            };

            // A row qualifies only when it has a key element that wraps a string element; rows of
            // any other shape are kept.
            Func<XElement, bool> isTimePeriodRow = (item) =>
            {
                var keyElement = item.Element("key");
                if (keyElement != null)
                {
                    var stringElement = keyElement.Element("string");
                    return (stringElement != null) && (stringElement.Value == "Start date" || stringElement.Value == "End date");
                }

                return false;
            };

            foreach (var container in containers)
            {
                var xml = XDocument.Parse(container.XML);
                // Tracks whether any removal happened, so unchanged documents keep their stored
                // text instead of being re-serialized.
                bool isChanged = false;

                if (xml.Root != null)
                {
                    var items = xml.Root.Element("Items");
                    if (items != null)
                    {
                        // ToArray collects the matches before removing them, so the removals do
                        // not alter the sibling sequence that Elements is still enumerating.
                        items.Elements("DimensionItem")
                            .Where(item => isTimePeriodItem(item))
                            .ToArray()
                            .ForEach(item =>
                            {
                                item.Remove();
                                isChanged = true;
                            });
                    }
                }

                var staticElements = xml.Root.Element("StaticElements");
                if (staticElements != null)
                {
                    var staticItems = staticElements.Elements("TranslationTableElement");
                    foreach (var staticItem in staticItems)
                    {
                        var tabElements = staticItem.Elements("item")
                            .Where(item => isTimePeriodRow(item))
                            .ToArray();

                        // The length check sets isChanged only when this table element actually
                        // lost rows.
                        if (tabElements.Length > 0)
                        {
                            isChanged = true;
                            tabElements.ForEach(ti => ti.Remove());
                        }
                    }
                }

                if (isChanged)
                {
                    container.SetXML(xml.ToString());
                }
            }

            return containers;
        }

        /// <summary>
        /// Deletes the StorageSettings element under the root of each metric process document; a
        /// document without one is left as stored.
        /// </summary>
        [XmlUpdate(
            "MetricProcess")]
        [XMLUpdateScript(
            v1: "5.3.0.266",
            v2: "5.3.0.267")]
        [SQLUpdateScript(
            v1: "5.3.0.266",
            v2: "5.3.0.267")]
        [SkipIfNoData]
        public List<XMLContainer> AllProcessMetricOnDemand(List<XMLContainer> containers)
        {
            foreach (var container in containers)
            {
                var xml = XDocument.Parse(container.XML);

                var storageSettings = xml.Root.Element("StorageSettings");
                if (storageSettings != null)
                {
                    storageSettings.Remove();
                    container.SetXML(xml.ToString());
                }

            }
            return containers;
        }

        [XmlUpdate(
            "DataSource")]
        [XMLUpdateScript(
            v1: "5.3.0.267",
            v2: "5.3.0.725")]
        [SkipIfNoData]
        public List<XMLContainer> VoidScript(List<XMLContainer> containers)
        {
            return containers;
        }

        /// <summary>
        /// Sets CodeField="Code" on the county and zip-code geo layers and points the dependency
        /// whose parent is that layer at the "Code" field.
        /// </summary>
        [XmlUpdate(
            "GeoDatabase")]
        [XMLUpdateScript(
            v1: "5.3.0.725",
            v2: "5.3.0.830")]
        [SQLUpdateScript(
            v1: "5.3.0.725",
            v2: "5.3.0.830")]
        [SkipIfNoData]
        public static List<XMLContainer> UpdateGeoDatabaseDocumentAddCodeField(List<XMLContainer> containers)
        {
            // Takes the first GeoLayer whose Table attribute equals tableName ignoring case, sets
            // its CodeField, then takes the first LayerDependency whose ParentLayerId equals that
            // layer's Id and sets its ParentFieldName. Example: a GeoLayer with
            // Table="geodata_counties" and Id="7" matches "GEODATA_COUNTIES", and a
            // LayerDependency with ParentLayerId="7" receives ParentFieldName="Code".
            Action<XDocument, string> funcUpdateXDoc = (xdoc, tableName) =>
            {
                var geolayersElem = xdoc.Root.Element("GeoLayers");
                if (geolayersElem != null)
                {
                    var geolayerElem = geolayersElem.Elements("GeoLayer")
                                            .FirstOrDefault(gl => gl.Attribute("Table") != null && string.Equals(gl.Attribute("Table").Value, tableName, StringComparison.InvariantCultureIgnoreCase));

                    if (geolayerElem != null)
                    {
                        var layerId = geolayerElem.Attribute("Id");

                        // Add CodeField into the Layer itself
                        geolayerElem.SetAttributeValue("CodeField", "Code");

                        // Fix child layer's parent field name
                        var layerDependenciesElem = xdoc.Root.Element("LayerDependencies");
                        // A layer without an Id still gets CodeField; only the dependency update
                        // is skipped.
                        if (layerId != null && layerDependenciesElem != null)
                        {
                            var layerDependency = layerDependenciesElem.Elements("LayerDependency")
                                                        .FirstOrDefault(ld => ld.Attribute("ParentLayerId") != null && ld.Attribute("ParentLayerId").Value == layerId.Value);

                            if (layerDependency != null)
                            {
                                layerDependency.SetAttributeValue("ParentFieldName", "Code");
                            }
                        }
                    }
                }
            };

            foreach (var container in containers)
            {
                var xdoc = XDocument.Parse(container.XML);

                // The two tables are handled independently, so a document with only one of the
                // layers is updated for that one.
                funcUpdateXDoc(xdoc, "GEODATA_COUNTIES");
                funcUpdateXDoc(xdoc, "GEODATA_ZIPCODES");

                // Written back for every container, with no change check, even when neither layer
                // was found.
                container.SetXML(xdoc.ToString());
            }

            return containers;
        }

        /// <summary>
        /// Sets ChartDimensionId on the drilldowns of each view component whose original appearance
        /// carries a ChartView. The value is "Dimension2" for the stacked, grouped and pie types in
        /// the set below and "Dimension1" for all others.
        /// </summary>
        [XmlUpdate(
            "View")]
        [XMLUpdateScript(
            v1: "5.3.0.830",
            v2: "5.3.0.848")]
        [SQLUpdateScript(
            v1: "5.3.0.830",
            v2: "5.3.0.848")]
        [SkipIfNoData]
        public static List<XMLContainer> UpdateChartDimensionIdForComponent(List<XMLContainer> containers)
        {
            var stackedChartComponents = new HashSet<EComponentType>
            {
                EComponentType.StackedBar,
                EComponentType.GroupBar,
                EComponentType.StackedBar100,
                EComponentType.HorizontalStackedBar,
                EComponentType.HorizontalGroupBar,
                EComponentType.HorizontalStackedBar100,
                EComponentType.StackedArea,
                EComponentType.StackedArea100,
                EComponentType.StackedLine,
                EComponentType.StackedLine,
                EComponentType.Pie
            };

            // Looks up, in reverse, the first entry in
            // ExtendedChartConverter.ComponentToView.Components whose view matches all three
            // values. If no entry matches, FirstOrDefault yields a default pair, and its Key is
            // the enum's zero value.
            Func<EChartType, EGroupingType, bool, EComponentType> funcGetComponentTypeByChartView = (chartType, groupingType, isInverted) =>
            {
                return ExtendedChartConverter.ComponentToView.Components.FirstOrDefault(kv => kv.Value.IsInverted == isInverted
                                                                                    && kv.Value.ChartType == chartType
                                                                                    && kv.Value.GroupingType == groupingType
                                                                                    ).Key;
            };

            // First collects the distinct DrillDownId values used by the series. Each drilldown is
            // then keyed by its DimensionId, else its Frequency, else the literal "DataSeries". A
            // drilldown whose key no series uses gets ChartDimensionId set to newDim, with the
            // element created if it is missing. The first in-use drilldown already on "Dimension1"
            // is held aside and kept.
            Action<XElement, string> funcProcessBaseComponent = (baseComponent, newDim) =>
            {
                XElement firstTdim = null;
                var dataDefinitionElem = baseComponent.Element("DataDefinition");
                if (dataDefinitionElem != null)
                {
                    List<string> dimensionUsedInSeries = new List<string>();
                    var seriesElem = dataDefinitionElem.Element("Series");
                    if (seriesElem != null)
                    {
                        foreach (var baseSeriesElem in seriesElem.Elements("BaseSeries"))
                        {
                            var drillDownIdElem = baseSeriesElem.Element("DrillDownId");
                            if (drillDownIdElem != null)
                            {
                                dimensionUsedInSeries.Add(drillDownIdElem.Value);
                            }
                        }

                        dimensionUsedInSeries = dimensionUsedInSeries.Distinct().ToList();
                    }

                    var drilldownsElem = dataDefinitionElem.Element("DrillDowns");
                    if (drilldownsElem != null)
                    {
                        foreach (var baseDrilldownElem in drilldownsElem.Elements("BaseDrillDown"))
                        {
                            var inUseElem = baseDrilldownElem.Element("InUse");
                            var chartDimElem = baseDrilldownElem.Element("ChartDimensionId");

                            // The firstTdim == null test holds back only the first such drilldown;
                            // later in-use "Dimension1" drilldowns fall through and can be
                            // reassigned.
                            if (chartDimElem != null && chartDimElem.Value == "Dimension1" && Convert.ToBoolean(inUseElem.Value) && firstTdim == null)
                            {
                                firstTdim = baseDrilldownElem;
                                continue;
                            }

                            string dimension = "DataSeries";
                            if (baseDrilldownElem.Element("DimensionId") != null)
                            {
                                dimension = baseDrilldownElem.Element("DimensionId").Value;
                            }
                            else if (baseDrilldownElem.Element("Frequency") != null)
                            {
                                dimension = baseDrilldownElem.Element("Frequency").Value;
                            }

                            // Example: the series use DrillDownIds {"Region"}. A drilldown with
                            // DimensionId "Region" keeps its ChartDimensionId, while one with
                            // Frequency "Month" is set to newDim.
                            if (!dimensionUsedInSeries.Contains(dimension))
                            {
                                if (chartDimElem == null)
                                {
                                    chartDimElem = new XElement("ChartDimensionId");
                                    baseDrilldownElem.Add(chartDimElem);
                                }
                                chartDimElem.Value = newDim;
                            }
                        }

                        // The held-back drilldown is moved to the front of DrillDowns after the
                        // loop, so the move does not disturb the enumeration above.
                        if (firstTdim != null)
                        {
                            firstTdim.Remove();
                            drilldownsElem.AddFirst(firstTdim);
                        }
                    }
                }
            };

            foreach (var container in containers)
            {
                var xdoc = XDocument.Parse(container.XML);
                var childrenElem = xdoc.Root.Element("Children");
                bool isChanged = false;
                if (childrenElem != null)
                {
                    foreach (var baseComponent in childrenElem.Elements("BaseComponent"))
                    {
                        // Only components that record OriginalComponentTypeIndex are processed.
                        // The value is a zero-based position in the BaseComponentAppearance list,
                        // and an index beyond the list's length skips the component.
                        var originalComponentTypeIndexElem = baseComponent.Element("OriginalComponentTypeIndex");
                        if (originalComponentTypeIndexElem != null)
                        {
                            var appearancesElem = baseComponent.Element("Appearances");
                            if (appearancesElem != null)
                            {
                                var appElements = appearancesElem.Elements("BaseComponentAppearance").ToArray();

                                int originalAppearanceIndex = Int32.Parse(originalComponentTypeIndexElem.Value);
                                if (appElements.Length > originalAppearanceIndex)
                                {
                                    var originalAppearance = appElements[originalAppearanceIndex];
                                    var originalAppearanceTypeAttribute = originalAppearance.Attribute(_xsi + "type");
                                    // The chosen appearance must carry a type attribute and a
                                    // ChartView child before any dimension is computed.
                                    if (originalAppearanceTypeAttribute != null)
                                    {
                                        var chartViewElem = originalAppearance.Element("ChartView");
                                        if (chartViewElem != null)
                                        {
                                            // Missing ChartType, GroupingType or IsInverted
                                            // elements fall back to Default, None and false before
                                            // the lookup; present values are parsed by their enum
                                            // names.
                                            EChartType chartType = EChartType.Default;
                                            var chartTypeElem = chartViewElem.Element("ChartType");
                                            if (chartTypeElem != null)
                                            {
                                                chartType = (EChartType)Enum.Parse(typeof(EChartType), chartTypeElem.Value);
                                            }

                                            EGroupingType groupingType = EGroupingType.None;
                                            var groupingTypeElem = chartViewElem.Element("GroupingType");
                                            if (groupingTypeElem != null)
                                            {
                                                groupingType = (EGroupingType)Enum.Parse(typeof(EGroupingType), groupingTypeElem.Value);
                                            }

                                            bool isInverted = false;
                                            var isInvertedElem = chartViewElem.Element("IsInverted");
                                            if (isInvertedElem != null)
                                            {
                                                isInverted = Convert.ToBoolean(isInvertedElem.Value);
                                            }

                                            var componentType = funcGetComponentTypeByChartView(chartType, groupingType, isInverted);

                                            // Example: if the lookup returns any type in
                                            // stackedChartComponents, drilldowns not used by a
                                            // series receive "Dimension2"; any other returned type
                                            // gives "Dimension1".
                                            string newDim = stackedChartComponents.Contains(componentType) ? "Dimension2" : "Dimension1";

                                            funcProcessBaseComponent(baseComponent, newDim);
                                            isChanged = true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The document is rewritten when at least one component reached
                    // funcProcessBaseComponent.
                    if (isChanged)
                    {
                        container.SetXML(xdoc.ToString());
                    }
                }
            }

            return containers;
        }

        /// <summary>
        /// Replaces the LoadFromServer element of each ImageComponent with LoadingFromServer,
        /// carrying over the same boolean.
        /// </summary>
        [XmlUpdate(
            "View")]
        [XMLUpdateScript(
            v1: "5.3.0.848",
            v2: "5.3.0.912")]
        [SQLUpdateScript(
            v1: "5.3.0.848",
            v2: "5.3.0.912")]
        [SkipIfNoData]
        public static List<XMLContainer> RemoveImageComponentLoadFromServer(List<XMLContainer> containers)
        {
            foreach (var container in containers)
            {
                var xdoc = XDocument.Parse(container.XML);
                var childrenElem = xdoc.Root.Element("Children");
                bool isChanged = false;
                if (childrenElem != null)
                {
                    foreach (var baseComponent in childrenElem.Elements("BaseComponent"))
                    {
                        var typeAttribute = baseComponent.Attribute(_xsi + "type");

                        if (typeAttribute != null && typeAttribute.Value == "ImageComponent")
                        {
                            // Stays false when the old element is missing; bool.TryParse also
                            // leaves it false for text it cannot parse.
                            bool loadFromServer = false;

                            var loadFromServerElem = baseComponent.Element("LoadFromServer");
                            if (loadFromServerElem != null)
                            {
                                bool.TryParse(loadFromServerElem.Value, out loadFromServer);
                                loadFromServerElem.Remove();
                            }

                            var loadingFromServerElem = baseComponent.Element("LoadingFromServer");
                            // An existing LoadingFromServer element is reused and overwritten;
                            // otherwise a new one is appended at the end of the component.
                            if (loadingFromServerElem == null)
                            {
                                loadingFromServerElem = new XElement("LoadingFromServer");
                                baseComponent.Add(loadingFromServerElem);
                            }

                            // SetValue on a bool stores the lowercase text "true" or "false".
                            loadingFromServerElem.SetValue(loadFromServer);

                            isChanged = true;
                        }
                    }
                }

                if (isChanged)
                {
                    container.SetXML(xdoc.ToString());
                }
            }

            return containers;
        }

        /// <summary>
        /// Folds the TitleColor entries of all containers into the container with the most entries
        /// and marks every other container with SetNeedRemove. With zero or one container, nothing
        /// is changed or marked.
        /// </summary>
        [XmlUpdate(
            "TitleColors")]
        [XMLUpdateScript(
            v1: "5.3.0.912",
            v2: "5.3.0.1173")]
        [SQLUpdateScript(
            v1: "5.3.0.912",
            v2: "5.3.0.1173")]
        [SkipIfNoData]
        public static List<XMLContainer> MergeColorsList(List<XMLContainer> containers)
        {
            if (containers.Count > 1)
            {
                XMLContainer containerToUpdate = null;
                int maxElems = 0;
                List<XElement> titleElements = new List<XElement>();

                foreach (var container in containers)
                {
                    var xdoc = XDocument.Parse(container.XML);
                    var colorsElem = xdoc.Root.Element("Colors");

                    if (colorsElem != null)
                    {
                        var titleColorsElems = colorsElem.Elements("TitleColor").ToList();
                        titleElements.AddRange(titleColorsElems);

                        // Using <= means a tie goes to the later container. Example: counts 3, 5,
                        // 5 pick the third. Containers without a Colors element are never
                        // candidates.
                        if (maxElems <= titleColorsElems.Count)
                        {
                            maxElems = titleColorsElems.Count;
                            containerToUpdate = container;
                        }
                    }
                }

                // If no container had a Colors element, containerToUpdate stays null and every
                // container is marked for removal.
                foreach (var container in containers)
                {
                    if (container != containerToUpdate)
                    {
                        container.SetNeedRemove();
                    }
                }

                if (containerToUpdate != null)
                {
                    // The chosen document is parsed again here, so its own entries collected above
                    // match existing titles and are not added twice.
                    var xdoc = XDocument.Parse(containerToUpdate.XML);
                    var colorsElem = xdoc.Root.Element("Colors");

                    // Titles are compared by exact text. When several other containers share a
                    // title, the first one in list order is added and later ones are skipped.
                    var existingColors = colorsElem.Elements("TitleColor").Select(tc => tc.Element("Title").Value).ToHashSet();

                    bool isChanged = false;

                    foreach (var elem in titleElements)
                    {
                        string currentColor = elem.Element("Title").Value;

                        if (!existingColors.Contains(currentColor))
                        {
                            isChanged = true;

                            existingColors.Add(currentColor);

                            // These elements belong to other parsed documents; adding an element
                            // that already has a parent inserts a copy.
                            colorsElem.Add(elem);
                        }
                    }

                    if (isChanged)
                    {
                        containerToUpdate.SetXML(xdoc.ToString());
                    }
                }
            }

            return containers;
        }

        /// <summary>
        /// Restructures the ActionItem of button, image, label and menu components through
        /// ChangeMenuItem, including any nested menu items.
        /// </summary>
        [XmlUpdate(
           "View")]
        [XMLUpdateScript(
           v1: "5.3.0.1173",
           v2: "5.3.0.1306")]
        [SQLUpdateScript(
            v1: "5.3.0.1173",
            v2: "5.3.0.1306")]
        [SkipIfNoData]
        public static List<XMLContainer> MoveMenuItemProperties(List<XMLContainer> containers)
        {
            var toEdit = new HashSet<string>(new[]
                {
                  "ButtonComponent",
                  "ImageComponent",
                  "LabelComponent",
                  "MenuComponent"
                });

            foreach (var container in containers)
            {
                var xdoc = XDocument.Parse(container.XML);
                var childrenElem = xdoc.Root.Element("Children");
                bool isChanged = false;
                if (childrenElem != null)
                {
                    foreach (var baseComponent in childrenElem.Elements("BaseComponent"))
                    {
                        var typeAttribute = baseComponent.Attribute(_xsi + "type");

                        if (typeAttribute != null && toEdit.Contains(typeAttribute.Value))
                        {
                            var actionItem = baseComponent.Element("ActionItem");

                            if (actionItem != null)
                            {
                                ChangeMenuItem(actionItem);
                            }

                            // Any component of a listed type marks the document for rewrite,
                            // whether or not it had an ActionItem.
                            isChanged = true;
                        }
                    }
                }

                if (isChanged)
                {
                    container.SetXML(xdoc.ToString());
                }
            }

            return containers;
        }

        /// <summary>
        /// Appends a View element to the item, moves five view fields into it, renames ViewOwnerId
        /// to OwnerId, then recurses into each MenuItem under Children. Example: an ActionItem
        /// holding ViewId 4 and ViewOwnerId 9 becomes an ActionItem holding a View with ViewId 4
        /// and OwnerId 9. The View element is added even when none of the fields exist.
        /// </summary>
        static void ChangeMenuItem(XElement actionItem)
        {
            Action<XElement, XElement, string, string> processItem = (root, newRoot, name, newName) =>
          {
              var item = root.Element(name);
              if (item != null)
              {
                  // Removing before adding moves the element rather than leaving a copy in the old
                  // place. The fields end up in the order of the calls below, not their original
                  // order.
                  item.Remove();
                  newRoot.Add(item);

                  if (newName != null)
                  {
                      item.Name = newName;
                  }
              }
          };
            var view = new XElement("View");
            actionItem.Add(view);

            processItem(actionItem, view, "ProjectId", null);
            processItem(actionItem, view, "ProjectName", null);
            processItem(actionItem, view, "ViewId", null);
            processItem(actionItem, view, "ViewOwnerId", "OwnerId");
            processItem(actionItem, view, "ViewName", null);

            // Recursion descends as deep as the menu nesting goes, applying the same move to every
            // nested MenuItem.
            var children = actionItem.Element("Children");
            if (children != null)
            {
                foreach (var child in children.Elements("MenuItem"))
                {
                    ChangeMenuItem(child);
                }
            }
        }

        /// <summary>
        /// Adds process actions to the five process appearance types. Where GridPosition was
        /// "Popup", it is set to "None" and popup-grid actions are added for swimlane and process
        /// charts. Any other GridPosition, or none, gets two drill actions.
        /// </summary>
        [XmlUpdate(
          "View")]
        [XMLUpdateScript(
           v1: "5.3.0.1306",
           v2: "5.3.0.1372")]
        [SQLUpdateScript(
            v1: "5.3.0.1306",
            v2: "5.3.0.1372")]
        [SkipIfNoData]
        public static List<XMLContainer> ChangeGridPositionForBaseProcessAppearance(List<XMLContainer> containers)
        {
            var toEdit = new HashSet<string>(new[]
               {
                  "ProcessAgingChartAppearance",
                  "ProcessChartAppearance",
                  "ProcessStepChartAppearance",
                  "ProcessSimulationAppearance",
                  "SwimlaneChartAppearance"
                });

            // Appends a ProcessAction holding Target, a Setting whose type attribute is
            // settingsType, and ActionName, in that order. Actions already in the list are left in
            // place.
            Action<XElement, string, string, string> addNewPopupActionSetting = (processActions, targetValue, actionNameValue, settingsType) =>
             {
                 var processAction = new XElement("ProcessAction");
                 processActions.Add(processAction);

                 var target = new XElement("Target");
                 target.Value = targetValue;
                 processAction.Add(target);

                 var setting = new XElement("Setting");
                 var settingsTypeAttribute = new XAttribute(_xsi + "type", settingsType);
                 setting.Add(settingsTypeAttribute);
                 processAction.Add(setting);

                 var actionName = new XElement("ActionName");
                 actionName.Value = actionNameValue;
                 processAction.Add(actionName);
             };

            foreach (var container in containers)
            {
                var xdoc = XDocument.Parse(container.XML);
                var childrenElem = xdoc.Root.Element("Children");
                bool isChanged = false;
                if (childrenElem != null)
                {
                    foreach (var baseComponent in childrenElem.Elements("BaseComponent"))
                    {
                        var appearancesElem = baseComponent.Element("Appearances");
                        if (appearancesElem != null)
                        {
                            foreach (var appearance in appearancesElem.Elements("BaseComponentAppearance"))
                            {
                                var appearanceTypeAttribute = appearance.Attribute(_xsi + "type");
                                if (appearanceTypeAttribute != null && toEdit.Contains(appearanceTypeAttribute.Value))
                                {
                                    var processActions = appearance.Element("ProcessActions");

                                    // ProcessActions is created before the branch, so it exists
                                    // even when no action is added, as for a popup aging chart.
                                    if (processActions == null)
                                    {
                                        processActions = new XElement("ProcessActions");
                                        appearance.Add(processActions);
                                    }

                                    var gridPosition = appearance.Element("GridPosition");
                                    // Example: a ProcessChartAppearance with GridPosition "Popup"
                                    // ends with GridPosition "None" and three
                                    // PopupGridActionSetting actions, "Action 1" to "Action 3",
                                    // targeting Number, Step and Transition.
                                    if (gridPosition != null && gridPosition.Value == "Popup")
                                    {
                                        gridPosition.Value = "None";

                                        // For the other three popup appearance types, only the
                                        // GridPosition change applies.
                                        if (appearanceTypeAttribute.Value == "SwimlaneChartAppearance")
                                        {
                                            addNewPopupActionSetting(processActions, "Number", "Action 1", "PopupGridActionSetting");
                                            addNewPopupActionSetting(processActions, "Lane", "Action 2", "PopupGridActionSetting");
                                        }
                                        else if (appearanceTypeAttribute.Value == "ProcessChartAppearance")
                                        {
                                            addNewPopupActionSetting(processActions, "Number", "Action 1", "PopupGridActionSetting");
                                            addNewPopupActionSetting(processActions, "Step", "Action 2", "PopupGridActionSetting");
                                            addNewPopupActionSetting(processActions, "Transition", "Action 3", "PopupGridActionSetting");
                                        }
                                    }
                                    else
                                    {
                                        // This branch also runs when GridPosition is absent, so
                                        // every listed appearance without "Popup" gains the Number
                                        // and Step drill actions.
                                        addNewPopupActionSetting(processActions, "Number", "Action 1", "DrillActionSetting");
                                        addNewPopupActionSetting(processActions, "Step", "Action 2", "DrillActionSetting");
                                    }

                                    // Any matching appearance marks the document for rewrite, even
                                    // if only an empty ProcessActions element was added.
                                    isChanged = true;
                                }
                            }
                        }
                    }
                }

                if (isChanged)
                {
                    container.SetXML(xdoc.ToString());
                }
            }

            return containers;
        }
    }
}
