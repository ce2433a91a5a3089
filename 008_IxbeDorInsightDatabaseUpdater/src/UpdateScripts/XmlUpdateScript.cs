/*
 * Rewrites stored component and execution-plan XML between schema versions. Each update method
 * takes a list of XMLContainer items, parses each item's XML with LINQ to XML, edits the tree in
 * place and writes it back through SetXML. Per-container failures are caught and logged through
 * LogErrorForContainer, so one bad document doesn't stop the rest; MoveComponentsToViews has no
 * such catch. The map update is the largest path: it turns pin-layer series into serialized
 * MapPinComponent elements, then moves data, filters and appearance settings from the old map
 * layout into each pin through MoveNode, FindElement, GetOrCreateElement and ReadGuid.
 * MoveComponentsToViews nests child component documents under their parent view documents and
 * reports each child's parent id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Attributes;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Map;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Components.Appearances.Map;
using Filter = IxbeDor.Insight.DataDefs.Components;
using MapPinAppearance = IxbeDor.Insight.DataDefs.Components.Appearances.Map.MapPinAppearance;
using IxbeDor.Insight.DBCore;
using log4net;
using IxbeDor.Insight.Storage;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    public partial class XmlUpdateScript
    {
        #region Private Fields
        private readonly ConnectionInformation _work;
        /// <summary>
        /// Stays null when the parameterless or two-argument constructor is used, and the
        /// three-argument constructor also accepts null for it.
        /// </summary>
        private readonly Func<string, Dictionary<Guid, string>> _getInsightObjectNamesByCategories;
        private readonly UpdaterContext _context;

        /// <summary>
        /// Lookup from chart appearance type names to their EComponentType value; each key is the
        /// component type name plus the Appearance suffix, e.g. "StackedBar100Appearance" maps to
        /// StackedBar100.
        /// </summary>
        private readonly Dictionary<string, EComponentType> chartAppearances = new Dictionary<string, EComponentType>
        {
            { "AreaAppearance", EComponentType.Area },
            { "BarAppearance", EComponentType.Bar },
            { "GroupBarAppearance", EComponentType.GroupBar },
            { "LineAppearance", EComponentType.Line },
            { "SplineAppearance", EComponentType.Spline },
            { "SplineAreaAppearance", EComponentType.SplineArea },
            { "StackedAreaAppearance", EComponentType.StackedArea },
            { "StackedArea100Appearance", EComponentType.StackedArea100 },
            { "StackedBarAppearance", EComponentType.StackedBar },
            { "StackedBar100Appearance", EComponentType.StackedBar100 },
            { "StackedLineAppearance", EComponentType.StackedLine },
            { "StackedSplineAppearance", EComponentType.StackedSpline },
            { "StackedSplineAreaAppearance", EComponentType.StackedSplineArea },
            { "StackedSplineArea100Appearance", EComponentType.StackedSplineArea100 },
            { "HorizontalBarAppearance", EComponentType.HorizontalBar },
            { "HorizontalGroupBarAppearance", EComponentType.HorizontalGroupBar },
            { "HorizontalStackedBarAppearance", EComponentType.HorizontalStackedBar },
            { "HorizontalStackedBar100Appearance", EComponentType.HorizontalStackedBar100 },
            { "InvertedAreaAppearance", EComponentType.InvertedArea },
            { "InvertedSplineAppearance", EComponentType.InvertedSpline }
        };
        #endregion

        #region Public Methods
        /// <summary>
        /// Leaves all three injected fields null.
        /// </summary>
        public XmlUpdateScript()
        { }

        public XmlUpdateScript(ConnectionInformation work, UpdaterContext context)
        {
            _work = work;
            _context = context;
        }

        /// <summary>
        /// Chains to the two-argument constructor, so work and context are set before the name
        /// lookup delegate is stored.
        /// </summary>
        public XmlUpdateScript(ConnectionInformation work, [AllowNull] Func<string, Dictionary<Guid, string>> getInsightObjectNamesByCategories, UpdaterContext context)
            : this(work, context)
        {
            _getInsightObjectNamesByCategories = getInsightObjectNamesByCategories;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Includes the container's Id and Name so the failing document can be found; callers
        /// catch, log here and continue with the next container.
        /// </summary>
        private void LogErrorForContainer(XMLContainer container, Exception exception)
        {
            _logger.Error($"Error occured at updating component with Id='{container.Container.Id}', Name='{container.Container.Name}'", exception);
        }

        /// <summary>
        /// Returns the list untouched; no document is parsed or changed.
        /// </summary>
        [XMLUpdateScript("0", "5.0.0"), XmlUpdate("Component")]
        public List<XMLContainer> Script0(List<XMLContainer> containers)
        {
            return containers;
        }

        /// <summary>
        /// Returns the first direct child with the given name, or appends a new empty child with
        /// that name at the end and returns it, so callers can assign Value or Name without a null
        /// check. Example: called with "Appearance" on a bare BaseSeries it adds an empty
        /// Appearance child.
        /// </summary>
        public static XElement GetOrCreateElement(XElement element, string name)
        {
            var node = element.Element(name);

            if (node == null)
            {
                node = new XElement(name);
                element.Add(node);
            }

            return node;
        }

        /// <summary>
        /// Renames the id attribute of each ExecutionSteps/ExecutionStep/Processes/Process element
        /// to ProcessId, keeping its value.
        /// </summary>
        [XmlUpdate("ExecutionPlan")]
        [SQLUpdateScript("5.0.99661", "5.0.104846"), SkipIfNoData]
        public List<XMLContainer> RenameExecutionPlanProcessStepId(List<XMLContainer> containers)
        {
            foreach (var container in containers)
            {
                try
                {
                    var document = XDocument.Parse(container.XML);
                    var root = document.Root;
                    if (root != null)
                    {
                        root = root.Element("ExecutionSteps");
                        if (root != null)
                        {
                            foreach (var step in root.Elements("ExecutionStep"))
                            {
                                var attributes = step.Element("Processes");

                                if (attributes != null)
                                {
                                    foreach (var process in attributes.Elements("Process"))
                                    {
                                        // Only an attribute named exactly id, with no namespace,
                                        // matches.
                                        var attribute = process.Attributes().FirstOrDefault(a => a.Name == "id");

                                        if (attribute != null)
                                        {
                                            // The detached attribute still holds its value, which
                                            // is read on the next line; the new attribute lands at
                                            // the end of the attribute list.
                                            attribute.Remove();
                                            process.Add(new XAttribute("ProcessId", attribute.Value));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Written back for every container that parsed, even when no Process carried
                    // an id attribute.
                    container.SetXML(document.ToString());
                }
                catch (Exception ex)
                {
                    LogErrorForContainer(container, ex);
                }
            }

            // Returns every input container, including ones whose update failed and was only
            // logged.
            return containers;
        }

        /// <summary>
        /// Strips a SubDefinition's Type child whose value is NotInitialized from menu, button,
        /// image and label components, and returns only the containers where at least one was
        /// removed.
        /// </summary>
        [XmlUpdate("Component")]
        [SQLUpdateScript("5.0.104846", "5.0.104993"), SkipIfNoData]
        public List<XMLContainer> RemoveNotInitializedTypeFromComponent(List<XMLContainer> containers)
        {
            // Root xsi:type values to process; components of any other type pass through untouched
            // and are not returned.
            var componentsWithType = new HashSet<string>() { nameof(Filter.MenuComponent), "BaseMenuComponent", nameof(ButtonComponent), "ImageComponent", "LabelComponent" };
            var changedContainers = new List<XMLContainer>();
            foreach (var container in containers)
            {
                var isChanged = false;
                try
                {
                    var document = XDocument.Parse(container.XML);

                    if (document.Root != null && componentsWithType.Contains(document.Root.Attribute(_xsi + "type").Value))
                    {
                        // Iterative depth-first walk with an explicit stack instead of recursion.
                        var elementStack = new Stack<XElement>();
                        elementStack.Push(document.Root);
                        while (elementStack.Count > 0)
                        {
                            var element = elementStack.Pop();
                            // A SubDefinition is checked but its children are never pushed, so
                            // SubDefinitions nested inside it are not visited.
                            if (element.Name == "SubDefinition")
                            {
                                // Only the first Type child is checked.
                                var subdefinitionType = element.Elements("Type").FirstOrDefault();
                                if (subdefinitionType != null && subdefinitionType.Value == "NotInitialized")
                                {
                                    subdefinitionType.Remove();
                                    isChanged = true;
                                }
                            }
                            else if (element.Name != "Appearances")
                            {
                                // Children are pushed only for elements other than SubDefinition
                                // and Appearances, so SubDefinitions anywhere under Appearances
                                // keep their Type.
                                foreach (var childElement in element.Elements())
                                {
                                    elementStack.Push(childElement);
                                }
                            }
                        }
                        // Written back for every matching component, changed or not.
                        container.SetXML(document.ToString());
                    }
                    if (isChanged)
                        changedContainers.Add(container);
                }
                catch (Exception ex)
                {
                    LogErrorForContainer(container, ex);
                }
            }
            // Unlike the other scripts here, only changed containers are returned.
            return changedContainers;
        }


        [XmlUpdate("Component")]
        [SQLUpdateScript("5.0.105026", "5.0.105412"), SkipIfNoData]
        public List<XMLContainer> RemoveEmpyComponentTypes(List<XMLContainer> containers)
        {
            //Update empyt(no fucntionality) cache components types to basic components
            var emptyComponents = new HashSet<string>() { "AlertMessagesGridComponent", "AlertsGridComponent", "GlobalFiltersComponent",
                                                          "LogViewerComponent", "MarkerGridComponent", "RegressionComponent",
                                                          "ReportSubscriptionComponent", "UILineComponent" };
            //This components should chnagets types to BasicComponenet
            var basicComponents = new HashSet<string>() { "SuperGridComponent", "RecordFormComponent" };
            //This components should chnagets types to PorcessComponenet
            var processComponents = new HashSet<string>() { "SwimlaneComponent" };

            foreach (var container in containers)
            {
                try
                {
                    var document = XDocument.Parse(container.XML);
                    var typeAttribut = document.Root.Attribute(_xsi + "type");
                    if (document.Root != null && typeAttribut != null)
                    {
                        // Removing the attribute, rather than renaming it, leaves the root with no
                        // derived-type marker. Example: "SwimlaneComponent" becomes
                        // "ProcessComponent"; type names in none of the three sets stay as they
                        // are.
                        if (emptyComponents.Contains(typeAttribut.Value))
                        {
                            typeAttribut.Remove();
                        }
                        else if (basicComponents.Contains(typeAttribut.Value))
                        {
                            typeAttribut.Value = "Component";
                        }
                        else if (processComponents.Contains(typeAttribut.Value))
                        {
                            typeAttribut.Value = "ProcessComponent";
                        }
                    }
                    // Written back for every container that parsed, whatever its type.
                    container.SetXML(document.ToString());
                }
                catch (Exception ex)
                {
                    LogErrorForContainer(container, ex);
                }
            }
            return containers;
        }

        /// <summary>
        /// Migrates MapComponent documents: it fixes the appearance type and moves shape settings
        /// into new places. Each series that has GeoLayerDetails then becomes a MapPinComponent
        /// under a new PinLayers element and carries its own data, filters and appearance settings.
        /// </summary>
        [XmlUpdate("Component")]
        [SQLUpdateScript("5.0.105412", "5.0.105616"), SkipIfNoData]
        public List<XMLContainer> Update43MapComponent(List<XMLContainer> containers)
        {
            // Created once for all containers; used to write one MapPinComponent element per
            // pin-layer series.
            var pinSerializer = new XmlSerializer(typeof(MapPinComponent));

            foreach (var container in containers)
            {
                try
                {
                    var document = XDocument.Parse(container.XML);
                    // Only roots typed MapComponent are migrated; others are re-serialized
                    // unchanged.
                    if (document.Root != null && document.Root.Attribute(_xsi + "type") != null && document.Root.Attribute(_xsi + "type").Value == "MapComponent")
                    {
                        var root = document.Root;
                        XElement appearance = null;
                        var appearances = root.Element("Appearances");

                        if (appearances != null)
                        {
                            // Takes the first appearance typed MapAppearance2; when there is none,
                            // appearance stays null and no retyping happens.
                            appearance = appearances.Elements("BaseComponentAppearance").FirstOrDefault(s => s.Attribute(_xsi + "type").Value == "MapAppearance2");
                        }

                        if (appearance != null)
                            appearance.Attribute(_xsi + "type").Value = "MapAppearance";

                        // MoveNode detaches the shape groups and re-adds them at the end of the
                        // root as AffectedDriverGroups, replacing an existing element of that
                        // name.
                        MoveNode(root.Element("AffectedShapeGroups"), root, "AffectedDriverGroups");

                        //Move data
                        var shapeDataDefinition = root.Element("DataDefinition");
                        // The four hide and special-filter settings move from ShapeData into the
                        // map's DataDefinition, each replacing an element of the same name there;
                        // ShapeData itself remains.
                        var shapeData = root.Element("ShapeData");
                        MoveNode(shapeData.Element("HideDataUntilSpecialDimensionSet"), shapeDataDefinition, "HideDataUntilSpecialDimensionSet");
                        MoveNode(shapeData.Element("SpecialDimensionId"), shapeDataDefinition, "SpecialDimensionId");
                        MoveNode(shapeData.Element("HideDataUntilSpecialGroupFilterSet"), shapeDataDefinition, "HideDataUntilSpecialGroupFilterSet");
                        MoveNode(shapeData.Element("SpecialFilterGroup"), shapeDataDefinition, "SpecialFilterGroup");

                        MoveNode(appearance.Element("ShapeActions"), appearance, "Actions");
                        
                        UpdateMapImages(root);

                        var pinSeriesSection = shapeDataDefinition.Element("Series");
                        if (pinSeriesSection != null)
                        {
                            // A series counts as a pin layer when it has a
                            // DataDefinition/GeoLayerDetails element; ToArray fixes the set before
                            // the tree is changed.
                            var pinLayersSeriesList = pinSeriesSection.Elements("BaseSeries").Where(s => FindElement(s, "DataDefinition/GeoLayerDetails") != null).ToArray();
                            if (pinLayersSeriesList.Length > 0)
                            {
                                // Detaches all pin-layer series from the map's Series list; each
                                // is reattached under its pin further down.
                                pinLayersSeriesList.Remove();
                                // Serializes the new pins straight into the root through an
                                // XmlWriter, wrapped in one PinLayers element appended to the
                                // root.
                                var writer = root.CreateWriter();
                                writer.WriteStartElement("PinLayers");
                                foreach (var node in pinLayersSeriesList)
                                {
                                    // Each pin takes the series' SeriesId as its Id via ReadGuid,
                                    // its Appearance/Caption as Name, and a single default
                                    // MapPinAppearance.
                                    pinSerializer.Serialize(writer, new MapPinComponent()
                                    {
                                        Id = ReadGuid(node, "SeriesId"),
                                        Name = FindElement(node, "Appearance/Caption")?.Value,
                                        Appearances = new BaseComponentAppearance[]
                                        {
                                            new MapPinAppearance()
                                        },
                                    });
                                }
                                writer.WriteEndElement();
                                // Closing the writer flushes the written content into the tree, so
                                // it must happen before PinLayers is read back.
                                writer.Close();
                                // Pins were serialized in the same order as pinLayersSeriesList,
                                // so index i pairs each pin with its source series.
                                var pins = root.Element("PinLayers").Elements("MapPinComponent").ToArray();

                                // Despite the names, affectedPinGroupsList holds the map's PinData
                                // element and pinActions holds AffectedPinGroups; both, like the
                                // appearance's PinActions, may be null and are cloned into every
                                // pin rather than moved.
                                var affectedPinGroupsList = root.Element("PinData");
                                var pinActions = root.Element("AffectedPinGroups");
                                var pinSectionActions = appearance.Element("PinActions"); ;
                                for (var i = 0; i < pinLayersSeriesList.Length; i++)
                                {
                                    var pin = pins[i];
                                    var series = pinLayersSeriesList[i];
                                    SetPinCellPainitngItemsToWholeRow(series);



                                    // The series gets a fresh SeriesId because its old one is now
                                    // the pin's Id.
                                    GetOrCreateElement(series, "SeriesId").Value = Guid.NewGuid().ToString();
                                    var isRecordSeries = series.Attribute(_xsi + "type").Value == nameof(RecordSeries);
                                    // FieldPath is a direct child of the series; for record series
                                    // its value becomes the caption and the location id, and it
                                    // decides which filters stay on this series.
                                    var fieldPath = FindElement(series, "FieldPath");
                                    var mapPin = pin.Element("DataDefinition");
                                    var geoLayerDetails = FindElement(series, "DataDefinition/GeoLayerDetails");

                                    #region Move piv prop
                                    MoveFiltrationData(pinActions, pin, affectedPinGroupsList, mapPin);
                                    // Moves GeoLayerDetails out of the series into the pin; the
                                    // geoLayerDetails variable still points at the moved element,
                                    // which MoveMapPinFilters reads below.
                                    MoveGeoLayerDetails(geoLayerDetails, pin, isRecordSeries, fieldPath, pinSectionActions);
                                    #endregion

                                    // The original series, now with its new id, is appended to the
                                    // pin's own DataDefinition/Series, which comes from the
                                    // serialized MapPinComponent.
                                    var pinSectionSeries = mapPin.Element("Series");
                                    pinSectionSeries.Add(series);

                                    if (isRecordSeries)
                                    {
                                        var caption = FindElement(series, "Appearance/Caption");
                                        if (caption != null)
                                            caption.Value = fieldPath.Value;

                                        MoveMapPinFilters(geoLayerDetails, series, fieldPath, pinSectionSeries);

                                    }
                                }
                            }
                        }
                    }
                    // Written back for every container that parsed, migrated or not.
                    container.SetXML(document.ToString());
                }
                catch (Exception ex)
                {
                    LogErrorForContainer(container, ex);
                }
            }

            return containers;
        }

        /// <summary>
        /// Splits a record series' GeoLayerDetails Filters into per-field filters. Each pair with a
        /// non-empty Key and a Value becomes a FilterItem in a series' DataDefinition. A key equal
        /// to FieldPath goes on the series itself; any other key gets a new RecordSeries with a
        /// fresh SeriesId, the same RecordId and its Caption set to the key. Example: FieldPath
        /// Region with filters keyed Region and Country keeps Region's filter on the series and
        /// adds one Country series.
        /// </summary>
        private void MoveMapPinFilters(XElement geoLayerDetails, XElement series, XElement fieldPathId, XElement pinSeriesSection)
        {
            var filters = geoLayerDetails.Element("Filters");
            var filtersList = filters?.Elements("KeyValuePair2OfStringFilterItem");

            if (filtersList != null)
            {
                // Filters is detached from GeoLayerDetails, but its pairs stay under it, so the
                // lazy filtersList still enumerates them.
                filters.Remove();

                // Read once and written into every new series, so they all refer to the same
                // record as the original.
                var recordId = ReadGuid(series, "RecordId");
                foreach (var filter in filtersList)
                {
                    var key = filter.Element("Key");
                    var value = filter.Element("Value");

                    if (key != null && !string.IsNullOrEmpty(key.Value) && value != null)
                    {
                        XElement pin;
                        if (key.Value != fieldPathId.Value)
                        {
                            pin = new XElement("BaseSeries");

                            pin.SetAttributeValue(_xsi + "type", nameof(RecordSeries));
                            pin.Add(new XElement("SeriesId", Guid.NewGuid()));
                            pin.Add(new XElement("RecordId", recordId));
                            pin.Add(new XElement("FieldPath", key.Value));
                            GetOrCreateElement(pin, "Appearance").Add(new XElement("Caption", key.Value));

                            pinSeriesSection.Add(pin);
                        }
                        else
                        {
                            pin = series;
                        }

                        // When two pairs carry the FieldPath key, the later FilterItem replaces
                        // the earlier one on the series; pairs with other keys each get their own
                        // new series, even if keys repeat.
                        MoveNode(value, GetOrCreateElement(pin, "DataDefinition"), "FilterItem");
                    }
                }
            }
        }
        /// <summary>
        /// Copies the old PinData's four filtration settings into the pin's DataDefinition and
        /// copies AffectedPinGroups into the pin as AffectedDriverGroups. Copies are used because
        /// the same source elements are applied to every pin in the loop; a missing source element
        /// is skipped by MoveNode.
        /// </summary>
        private void MoveFiltrationData(XElement affectedPinGroups, XElement pin, XElement oldPinData, XElement mapPinDataDef)
        {
            if (oldPinData != null)
            {
                MoveNode(oldPinData.Element("HideDataUntilSpecialDimensionSet"), mapPinDataDef, "HideDataUntilSpecialDimensionSet", true);
                MoveNode(oldPinData.Element("SpecialDimensionId"), mapPinDataDef, "SpecialDimensionId", true);
                MoveNode(oldPinData.Element("HideDataUntilSpecialGroupFilterSet"), mapPinDataDef, "HideDataUntilSpecialGroupFilterSet", true);
                MoveNode(oldPinData.Element("SpecialFilterGroup"), mapPinDataDef, "SpecialFilterGroup", true);
            }
            MoveNode(affectedPinGroups, pin, "AffectedDriverGroups", true);
        }
        /// <summary>
        /// Moves pin type, image and size settings from the pin's GeoLayerDetails into the pin's
        /// first appearance, renaming ImageWidth to PinWidth, ImageHeight to PinHeight and
        /// MinImageSize to MinPinSize, and copies the map's PinActions there as Actions. Past
        /// reading the appearance, it does nothing when geoLayerDetails is null.
        /// </summary>
        private void MovePinAppearanceData(XElement pin, XElement geoLayerDetails, XElement pinActions)
        {
            var appearance = pin.Element("Appearances").Element("BaseComponentAppearance");

            if (geoLayerDetails != null)
            {
                var pinType = geoLayerDetails.Element("PinType");
                // The Image pin type is renamed Custom; other values move unchanged.
                if (pinType != null && pinType.Value == "Image")
                    pinType.Value = "Custom";
                MoveNode(pinType, appearance, "PinType");

                var image = geoLayerDetails.Element("Image");
                if (image != null)
                {
                    // Keeps only the text after the last slash, e.g. icons/pins/red.png becomes
                    // red.png; a value with no slash is unchanged.
                    image.Value = image.Value.Split('/').Last();
                    MoveNode(image, appearance, "Image");
                }

                MoveNode(geoLayerDetails.Element("ImageWidth"), appearance, "PinWidth");
                MoveNode(geoLayerDetails.Element("ImageHeight"), appearance, "PinHeight");
                MoveNode(geoLayerDetails.Element("MinImageSize"), appearance, "MinPinSize");

                MoveNode(pinActions, appearance, "Actions", true);
            }
        }
        /// <summary>
        /// Moves the series' GeoLayerDetails under the pin, derives its GeoLayerLocationId, then
        /// hands the remaining details to MovePinAppearanceData.
        /// </summary>
        private void MoveGeoLayerDetails(XElement geoLayerDetails, XElement pin, bool isRecordSeries, XElement fieldPathId, XElement pinActions)
        {
            if (geoLayerDetails != null)
            {
                // Any GeoLayerDetails already under the pin is replaced.
                MoveNode(geoLayerDetails, pin, "GeoLayerDetails");

                if (!isRecordSeries)
                {
                    // For non-record series the location id is GeoLayerDimension/DimensionId moved
                    // up one level; nothing is added when that path is absent.
                    MoveNode(FindElement(geoLayerDetails, "GeoLayerDimension/DimensionId"), geoLayerDetails, "GeoLayerLocationId");
                }
                else if (fieldPathId != null && !string.IsNullOrEmpty(fieldPathId.Value))
                {
                    // Record series use their FieldPath as location id, and only when it is
                    // non-empty.
                    geoLayerDetails.Add(new XElement("GeoLayerLocationId", fieldPathId.Value));
                }

                var dataElement = geoLayerDetails.Element("PinTypeDependentRecordFieldPath");
                if (dataElement != null)
                {
                    // The field path is copied to ValueSizedFieldPath and the original renamed to
                    // ValueColoredFieldPath, so both hold the same value and the old name is gone.
                    MoveNode(dataElement, geoLayerDetails, "ValueSizedFieldPath", true);
                    MoveNode(dataElement, geoLayerDetails, "ValueColoredFieldPath");
                }
            }
            MovePinAppearanceData(pin, geoLayerDetails, pinActions);
        }

        
        /// <summary>
        /// Sets WholeRow to true on every cell painting item of the series' DataDefinition,
        /// creating the element where it is missing.
        /// </summary>
        private void SetPinCellPainitngItemsToWholeRow(XElement series)
        {
            var listRow = FindElement(series, "DataDefinition/CellPaintingItems");
            if (listRow != null)
            {
                foreach (var element in listRow.Elements())
                {
                    GetOrCreateElement(element, "WholeRow").Value = "true";
                }
            }
        }

        /// <summary>
        /// Renames each Images entry to PairOfStringArrayOfByte and its Key and Value children to
        /// First and Second; a missing Key or Value is created empty before renaming.
        /// </summary>
        private void UpdateMapImages(XElement mapComponent)
        {
            var listImages = mapComponent.Element("Images");
            if (listImages != null)
            {
                foreach (var element in listImages.Elements())
                {
                    element.Name = "PairOfStringArrayOfByte";
                    GetOrCreateElement(element, "Key").Name = "First";
                    GetOrCreateElement(element, "Value").Name = "Second";
                }
            }
        }
        #region Methods with logic for update 43
        /// <summary>
        /// Returns the parsed Guid of the named child, or Guid.Empty when the child is missing or
        /// its text doesn't parse, since TryParse sets the out value to Guid.Empty on failure.
        /// </summary>
        private Guid ReadGuid(XElement node, string nodeName)
        {
            node = node.Element(nodeName);
            Guid id = Guid.Empty;
            if (node != null)
            {
                Guid.TryParse(node.Value, out id);
            }
            return id;
        }
        /// <summary>
        /// Places source under target as the child nodeName. Without clone, source is detached from
        /// its parent and moved; with clone, a copy is added and the source stays. The first
        /// existing child named nodeName is removed first, so the result replaces rather than
        /// duplicates it, and the node is always appended last. A null source makes the call a
        /// no-op.
        /// </summary>
        private void MoveNode(XElement source, XElement target, string nodeName, bool clone = false)
        {
            if (source == null) return;

            // Detaching first means that when source already sits under target as nodeName, it
            // isn't found and removed again as the old node below.
            if (!clone)
                source.Remove();

            var oldNode = target.Element(nodeName);
            if (oldNode != null)
                oldNode.Remove();

            if (clone)
                source = new XElement(source);

            target.Add(source);
            // Renaming after the clone step means only the copy is renamed; a cloned source keeps
            // its own name.
            source.Name = nodeName;
        }

        /// <summary>
        /// Follows a slash-separated path of child names, taking the first match at each step, and
        /// returns null as soon as a step is missing; e.g. DataDefinition/GeoLayerDetails.
        /// </summary>
        private static XElement FindElement(XElement root, string path)
        {
            foreach (var name in path.Split('/'))
            {
                if (root == null) return null;
                root = root.Element(name);
            }
            return root;
        }
        #endregion

        /// <summary>
        /// Rebuilds each ViewComponent document with a ViewComponent root element and nests child
        /// components under a Children element, grouping them by Descriptor.ParentId. componentIds
        /// maps every non-view container's id to its parent id, whether or not that parent is a
        /// view in this list. Only view containers are returned, with Category set to View; with no
        /// catch, a parse error ends the whole call.
        /// </summary>
        public static List<XMLContainer> MoveComponentsToViews(List<XMLContainer> containers, out Dictionary<Guid, Guid> componentIds)
        {
            componentIds = new Dictionary<Guid, Guid>();
            var viewContainers = new Dictionary<Guid, KeyValuePair<XMLContainer, XDocument>>();
            var childrenContainers = new Dictionary<Guid, List<KeyValuePair<XMLContainer, XDocument>>>();

            foreach (var container in containers)
            {
                var document = XDocument.Parse(container.XML);
                var type = document.Root?.Attribute(_xsi + "type");
                if (type != null && type.Value == "ViewComponent")
                {
                    //create ViewComponent element from type information
                    document.Root.Name = "ViewComponent";

                    var appearances = document.Root.Element("Appearances");
                    if (appearances != null)
                    {
                        // Only the first BaseComponentAppearance is kept, stripped of all
                        // attributes including its xsi:type and renamed Appearance; the whole
                        // Appearances element, with any other appearances, is removed.
                        var appearance = appearances.Element("BaseComponentAppearance");
                        if (appearance != null)
                        {
                            appearance.Remove();
                            appearance.RemoveAttributes();
                            appearance.Name = "Appearance";
                            document.Root.Add(appearance);
                        }
                        appearances.Remove();
                    }

                    // The root's element name now carries the type, so xsi:type is dropped.
                    type.Remove();

                    // A later view with the same id replaces the earlier entry.
                    viewContainers[container.Container.Id] = new KeyValuePair<XMLContainer, XDocument>(container, document);
                    continue;
                }
                else
                {
                    // GetOrAdd creates the parent's list on first use, keeping children in input
                    // order.
                    componentIds[container.Container.Id] = container.Container.Descriptor.ParentId;
                    childrenContainers.GetOrAdd(container.Container.Descriptor.ParentId, () => new List<KeyValuePair<XMLContainer, XDocument>>())
                                      .Add(new KeyValuePair<XMLContainer, XDocument>(container, document));
                }
            }

            foreach (var mapEntry in childrenContainers)
            {
                // Children whose parent is not a view in this list are not nested anywhere and do
                // not appear in the result.
                if (viewContainers.TryGetValue(mapEntry.Key, out var viewEntry))
                {
                    var children = new XElement("Children");
                    viewEntry.Value.Root.Add(children);

                    foreach (var childEntry in mapEntry.Value)
                    {
                        // Each child's root element goes in as parsed, keeping its xsi:type and
                        // content.
                        children.Add(childEntry.Value.Root);
                    }
                }
            }

            foreach (var entry in viewContainers)
            {
                // Changes the container's descriptor in place before its XML is rewritten.
                entry.Value.Key.Container.Descriptor.Category = "View";
                entry.Value.Key.SetXML(entry.Value.Value.ToString());
            }

            return viewContainers.Values.Select(pair => pair.Key).ToList();
        }

        #endregion
    }
}
