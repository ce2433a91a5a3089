/*
 * Upgrades stored XML documents one schema change at a time. Each update method parses every
 * XMLContainer's XML with LINQ to XML, rewrites the elements or attributes it targets, stores the
 * result with SetXML and returns the same list. The version pairs on the methods form one chain:
 * each method's second version equals the next method's first, ending at ChangeVersion, which
 * returns the list untouched. Most methods catch per container so one bad document is logged and
 * the rest continue. ChangeDataSource, AddSwimlaneIndex and EncapsulateStaticTTElements catch once
 * around the whole batch, and UpdateProcessSimDBName has no catch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.Storage.Repository;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    /// <summary> Class with update script methods.
    /// Exactly one XML update scripts has to have the name of the same methods as the name of the <see cref="Category"/> it is applied to. </summary>
    public partial class XmlUpdateScript
    {
        /// <summary>
        /// In Date and time dimension document reference of MetricSeries was totally ignored.
        /// Because of this issue Name of DocumentReferenceOfMetricSeries wasn't set.
        /// All DocumentReferences should have Name, so Name is taken from corresponding Metric Document
        /// </summary>
        [XmlUpdate("View", "MetricStandard", "MetricDerived", "MetricPool", "MetricForecast")]
        [SQLUpdateScript("5.1.110237", "5.1.110425")]
        [XMLUpdateScript("5.1.110237", "5.1.110425")]
        [SkipIfNoData]
        public List<XMLContainer> SetNameForDocumentReferenceOfMetricSeries(List<XMLContainer> containers)
        {
            // Every container passed in, metric documents included, becomes a name source keyed by
            // Id. ToDictionary throws on a duplicate Id, and this call sits outside any try block,
            // so that exception leaves the method.
            var containersWithName = containers.ToDictionary(c => c.Container.Id, c => c.Container.Name);

            // Only View containers are rewritten. The metric containers serve only as lookup
            // sources and are returned as they came.
            foreach (var xmlContainer in containers.Where(c => c.Container.Descriptor.Category == "View"))
            {
                try
                {
                    // A parse failure jumps to the catch, so SetXML is skipped and this container
                    // keeps its old XML.
                    var xdoc = XDocument.Parse(xmlContainer.XML);
                    if (xdoc.Root != null)
                    {
                        // Descendants searches the whole tree, so series nested at any depth
                        // inside the view are visited.
                        foreach (var seriesElement in xdoc.Root.Descendants("BaseSeries"))
                        {
                            // The series kind is read from the xsi:type attribute. A series
                            // without one is skipped.
                            var typeAttribute = seriesElement.Attribute(_xsi + "type");
                            if (typeAttribute != null)
                            {
                                // Both plain metric series and metric group series hold the Metric
                                // element that may carry the reference.
                                if (typeAttribute.Value == "MetricSeries" || typeAttribute.Value == "MetricGroupSeries")
                                {
                                    var metric = seriesElement.Element("Metric");
                                    // A series without a Metric child has nothing to name and is
                                    // skipped.
                                    if (metric != null)
                                    {
                                        //metric type
                                        var metricTypeAttribute = metric.Attribute(_xsi + "type");
                                        //document reference was placed here
                                        if (metricTypeAttribute != null && metricTypeAttribute.Value.IndexOf("DocumentReferenceOf", StringComparison.InvariantCulture) == 0)
                                        {
                                            // The Id is resolved against the loaded containers. An
                                            // Id that does not parse as a Guid, or that matches no
                                            // container passed in, leaves the reference unchanged.
                                            var idAttribute = metric.Attribute("Id");
                                            // if we know Name if Guid Id and if Name isn't set
                                            if (idAttribute != null
                                                && Guid.TryParse(idAttribute.Value, out var id)
                                                && containersWithName.TryGetValue(id, out var name))
                                            {
                                                // An existing non-empty Name is kept. Only a missing
                                                // or empty Name is filled from the referenced
                                                // container.
                                                var nameAttribute = metric.Attribute("Name");
                                                if (nameAttribute == null)
                                                {
                                                    // A reference with Id G and no Name attribute gains
                                                    // Name="Sales" when the container with Id G is named
                                                    // "Sales".
                                                    metric.Add(new XAttribute("Name", name));
                                                }
                                                else if (string.IsNullOrEmpty(nameAttribute.Value))
                                                {
                                                    nameAttribute.Value = name;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // SetXML runs even when nothing changed, so every parsed View is re-serialized
                    // in the XDocument.ToString format.
                    xmlContainer.SetXML(xdoc.ToString());
                }
                catch (Exception exception)
                {
                    LogErrorForContainer(xmlContainer, exception);
                }
            }
            // The list is returned as passed in. Its View entries hold their new XML through
            // SetXML.
            return containers;
        }

        [XmlUpdate("View")]
        [SQLUpdateScript("5.1.110425", "5.1.110525")]
        [XMLUpdateScript("5.1.110425", "5.1.110525")]
        [SkipIfNoData]
        public List<XMLContainer> UpdateMetricTimeSettingsToReference(List<XMLContainer> containers)
        {
            foreach (var xmlContainer in containers)
            {
                try
                {
                    var xdoc = XDocument.Parse(xmlContainer.XML);

                    if (xdoc.Root != null)
                    {
                        // Every TimeSettings element at any depth is handed to
                        // ChangeIdToReference, with the same three arguments for each one.
                        foreach (var viewElement in xdoc.Root.Descendants("TimeSettings"))
                        {
                            ChangeIdToReference(viewElement, "Metric", "KpiSettingsId", "Metric");
                        }
                    }

                    // Documents without a root element are still written back, unchanged apart
                    // from re-serialization.
                    xmlContainer.SetXML(xdoc.ToString());
                }
                catch (Exception exception)
                {
                    LogErrorForContainer(xmlContainer, exception);
                }
            }
            return containers;
        }

        [XmlUpdate("SolutionConfigDocument")]
        [SQLUpdateScript("5.1.110525", "5.1.110545")]
        [XMLUpdateScript("5.1.110525", "5.1.110545")]
        [SkipIfNoData]
        public List<XMLContainer> ChangeSaveLastEventTimeAsFromToEnum(List<XMLContainer> containers)
        {
            foreach (var xmlContainer in containers)
            {
                try
                {
                    var xdoc = XDocument.Parse(xmlContainer.XML);

                    if (xdoc.Root != null)
                    {
                        // Scheduler is looked up as a direct child of the root. A root without
                        // it leaves the value untouched.
                        var schedulerElement = xdoc.Root.Element("Scheduler");
                        // The null-conditional keeps a root without Scheduler from throwing, and
                        // the missing value is then skipped.
                        var saveLastEventTimeAsFromElement = schedulerElement?.Element("SaveLastEventTimeAsFrom");
                        if (saveLastEventTimeAsFromElement != null)
                        {
                            // The old boolean becomes an enum name. "True" in any casing gives
                            // LastRecordTime, while "false", an empty value or any other text
                            // gives PreviousBatchTime.
                            saveLastEventTimeAsFromElement.Value = "true"
                                .Equals(saveLastEventTimeAsFromElement.Value, StringComparison.InvariantCultureIgnoreCase)
                                       ? "LastRecordTime"
                                       : "PreviousBatchTime";
                        }
                    }

                    xmlContainer.SetXML(xdoc.ToString());
                }
                catch (Exception exception)
                {
                    LogErrorForContainer(xmlContainer, exception);
                }
            }
            return containers;
        }


        [XmlUpdate("View")]
        [SQLUpdateScript("5.1.110545", "5.1.110555")]
        [XMLUpdateScript("5.1.110545", "5.1.110555")]
        [SkipIfNoData]
        public List<XMLContainer> UpdateProcessToReference(List<XMLContainer> containers)
        {
            foreach (var xmlContainer in containers)
            {
                try
                {
                    var xdoc = XDocument.Parse(xmlContainer.XML);

                    if (xdoc.Root != null)
                    {
                        // Only components that are direct children of Children are examined.
                        // Process components nested deeper are not reached.
                        var componentsElement = xdoc.Root.Element("Children");
                        if (componentsElement != null)
                        {
                            // ToList snapshots the children first, so the loop stays stable if
                            // ChangeIdToReference changes the tree while it runs.
                            foreach (var containerComponent in componentsElement.Elements().ToList())
                            {
                                // Components are selected by their xsi:type value, and only
                                // ProcessComponent entries are converted.
                                var containerComponentTypeAttribute = containerComponent.Attribute(_xsi + "type");
                                if (containerComponentTypeAttribute != null && 
                                    containerComponentTypeAttribute.Value == "ProcessComponent")
                                {
                                    ChangeIdToReference(containerComponent, "Process", "ProcessId", "Process");
                                }
                            }
                        }
                    }

                    xmlContainer.SetXML(xdoc.ToString());
                }
                catch (Exception exception)
                {
                    LogErrorForContainer(xmlContainer, exception);
                }
            }

            return containers;
        }

        [XmlUpdate("FileProviderTemplate")]
        [SQLUpdateScript("5.1.110555", "5.1.110565")]
        [XMLUpdateScript("5.1.110555", "5.1.110565")]
        [SkipIfNoData]
        public List<XMLContainer> UpdateFieldDSOperator(List<XMLContainer> containers)
        {
            foreach (var xmlContainer in containers)
            {
                try
                {
                    var xdoc = XDocument.Parse(xmlContainer.XML);
                    if (xdoc.Root != null)
                    {
                        // Only direct children of the root are checked. Each listed element has
                        // just its own ConditionOperator attribute renamed, not those of its
                        // descendants.
                        foreach (var child in xdoc.Root.Elements())
                        {
                            if (child.Name == "PrimaryKey" ||
                                child.Name == "PredefinedFields" ||
                                child.Name == "FileNameFields" ||
                                child.Name == "HeaderFields" ||
                                child.Name == "FooterFields")
                            {
                                ChangeConditionOperator(child);
                            }
                            else if (child.Name == "Records")
                            {
                                // Inside Records the operator sits on each Fields child and on the
                                // Records' own PrimaryKey child, so both are converted.
                                foreach (var field in child.Elements("Fields"))
                                {
                                    ChangeConditionOperator(field);
                                }

                                // Element returns null when Records has no PrimaryKey, and
                                // ChangeConditionOperator accepts null, so this call is harmless
                                // then.
                                ChangeConditionOperator(child.Element("PrimaryKey"));
                            }
                        }
                    }
                    xmlContainer.SetXML(xdoc.ToString());
                }
                catch (Exception exception)
                {
                    LogErrorForContainer(xmlContainer, exception);
                }
            }
            return containers;
        }

        [XmlUpdate("Component")]
        [SQLUpdateScript("5.1.110565", "5.1.110665")]
        [XMLUpdateScript("5.1.110565", "5.1.110665")]
        [SkipIfNoData]
        public List<XMLContainer> DisableFlatExportForRecordGrid(List<XMLContainer> containers)
        {
            // Each Component document is handled on its own, so a failure logs against that
            // container only.
            foreach (var xmlContainer in containers)
            {
                //each appearance of BaseComponentAppearance class can have it's own type
                //in RecordGridAppearance type there is GridPrintSettings element with FlatExport element under that we need to set the value to false
                //if  GridPrintStettings element doesn't exit we leave it as it is

                try
                {
                    var xdoc = XDocument.Parse(xmlContainer.XML);
                    if (xdoc.Root != null)
                    {
                        // Appearances are found at any depth, but only the RecordGridAppearance
                        // type is changed.
                        foreach (var appearance in xdoc.Root.Descendants("BaseComponentAppearance"))
                        {
                            if (appearance.Attribute(_xsi + "type") != null &&
                                appearance.Attribute(_xsi + "type").Value == "RecordGridAppearance")
                            {
                                var gridPrintSettings = appearance.Element("GridPrintSettings");
                                // A grid appearance without GridPrintSettings is left as it is.
                                // Otherwise FlatExport is forced to "false" whatever it held
                                // before.
                                if (gridPrintSettings != null)
                                {
                                    GetOrCreateElement(gridPrintSettings, "FlatExport").Value = "false";
                                }
                            }
                        }
                        // This SetXML sits inside the root check, so documents without a root are
                        // not written back.
                        xmlContainer.SetXML(xdoc.ToString());
                    }
                }
                catch (Exception exception)
                {
                    LogErrorForContainer(xmlContainer, exception);
                }
            }
            return containers;
        }

        /// <summary>
        /// Renames three old operator values to their new names on one element. The
        /// null-conditional lets callers pass a child that may be absent.
        /// </summary>
        private static void ChangeConditionOperator(XElement element)
        {
            // A missing element or a missing ConditionOperator attribute both end here with no
            // change.
            var attribute = element?.Attribute("ConditionOperator");
            if (attribute != null)
            {
                string value = attribute.Value;
                // "More" becomes "Greater". Any value outside the three old names, for example
                // "Equal", falls to the default and is kept.
                switch (value)
                {
                    case "Undefined":
                        attribute.Value = "Unknown";
                        return;
                    case "More":
                        attribute.Value = "Greater";
                        return;
                    case "MoreOrEqual":
                        attribute.Value = "GreaterOrEqual";
                        return;
                    default:
                        return;
                }
            }
        }

        [XmlUpdate("Process")]
        [SQLUpdateScript("5.1.110665", "5.1.110666")]
        [XMLUpdateScript("5.1.110665", "5.1.110666")]
        [SkipIfNoData]
        public List<XMLContainer> UpdateProcessSimDBName(List<XMLContainer> containers)
        {
            // Audit is switched off for this repository, which is used only to read the existing
            // table names.
            var dal = new DBRepository(_work)
            {
                UseAudit = false
            };

            // The generator is seeded once with every stored TableName attribute and shared by all
            // containers in the loop.
            var dbNameGenerator = new DBNameGenerator(dal.GetDocumentAttributes("TableName", null, null));

            // This loop has no try block, so a parse or name-generation failure ends the whole
            // method with an exception.
            foreach (var xmlContainer in containers)
            {
                //load document
                var xdoc = XDocument.Parse(xmlContainer.XML);
                // The root element is the Process itself, so the DB name elements are looked up as
                // its direct children.
                var process = xdoc.Root;
                if (process != null)
                {
                    //check and update StepDBNameSim
                    var stepDBName = process.Element("StepDBName");

                    if (stepDBName != null)
                    {
                        var stepDBNameSim = process.Element("StepDBNameSim");

                        // A StepDBName of "Orders" yields the candidate "Orders_Sim". The
                        // generator may return a different name to keep it unique, and it receives
                        // this container's Id.
                        string uniqueDBName = dbNameGenerator.GetUniqueDBName($"{stepDBName.Value}_Sim", EDBNameScopeType.TableName, xmlContainer.Container.Id);

                        // An existing StepDBNameSim is overwritten with the generated name rather
                        // than kept.
                        if (stepDBNameSim != null)
                            stepDBNameSim.Value = uniqueDBName;
                        else
                            process.Add(new XElement("StepDBNameSim", uniqueDBName));
                    }

                    //check and update DBNameSim
                    var dbName = process.Element("DBName");
                    // The DBName pair is handled exactly like StepDBName, with its own candidate
                    // built from DBName plus "_Sim".
                    if (dbName != null)
                    {
                        var dbNameSim = process.Element("DBNameSim");

                        string uniqueDBName = dbNameGenerator.GetUniqueDBName($"{dbName.Value}_Sim", EDBNameScopeType.TableName, xmlContainer.Container.Id);

                        if (dbNameSim != null)
                            dbNameSim.Value = uniqueDBName;
                        else
                            process.Add(new XElement("DBNameSim", uniqueDBName));
                    }
                }
                
                //save document
                xmlContainer.SetXML(xdoc.ToString());
            }

            return containers;
        }

        [SQLUpdateScript("5.1.110666", "5.1.110667")]
        [XMLUpdateScript("5.1.110666", "5.1.110667")]
        [XmlUpdate("MetricDerived")]
        public List<XMLContainer> CastDimensionItemToMetricDimensionItemInDerivedMetric(List<XMLContainer> containers)
        {
            // Each derived metric is converted on its own, and failures are logged per container.
            foreach (var xmlContainer in containers)
            {
                try
                {
                    var xdoc = XDocument.Parse(xmlContainer.XML);

                    if (xdoc.Root != null)
                    {
                        var dimensions = xdoc.Root.Element("Dimensions");
                        if (dimensions != null)
                        {
                            // Only DimensionItem elements directly under Dimensions are
                            // considered.
                            foreach (var dimMapItem in dimensions.Elements("DimensionItem"))
                            {
                                var dimMappTypeAttribute = dimMapItem.Attribute(_xsi + "type");
                                // Items already typed as MetricDimensionItem are left alone,
                                // including their Inherited value. Untyped or differently typed
                                // items are converted.
                                if (dimMappTypeAttribute == null || dimMappTypeAttribute.Value != "MetricDimensionItem")
                                {
                                    dimMapItem.SetAttributeValue(_xsi + "type", "MetricDimensionItem");
                                    // Converted items are marked Inherited="true".
                                    // SetAttributeValue adds the attribute or replaces an existing
                                    // one.
                                    dimMapItem.SetAttributeValue("Inherited", "true");
                                }
                            }
                        }
                    }

                    xmlContainer.SetXML(xdoc.ToString());
                }
                catch (Exception exception)
                {
                    LogErrorForContainer(xmlContainer, exception);
                }
            }

            return containers;
        }

        [XmlUpdate("View")]
        [SQLUpdateScript("5.1.110667", "5.2.0.450")]
        [XMLUpdateScript("5.1.110667", "5.2.0.450")]
        [SkipIfNoData]
        public List<XMLContainer> ChartAxisUpdate(List<XMLContainer> containers)
        {
            foreach (var xmlContainer in containers)
            {
                try
                {
                    var xdoc = XDocument.Parse(xmlContainer.XML);
                    if (xdoc.Root != null)
                    {
                        // Appearances are matched at any depth, and only the scatter and Pareto
                        // kinds get a specialized axis type.
                        foreach (var appearance in xdoc.Root.Descendants("BaseComponentAppearance"))
                        {
                            var typeAttribute = appearance.Attribute(_xsi + "type");
                            if (typeAttribute != null)
                            {
                                if (typeAttribute.Value == "ScatterChartAppearance")
                                {
                                    // Only a YAxis that is a direct child of the appearance gets a
                                    // new xsi:type, and only when it exists.
                                    var yAxis = appearance.Element("YAxis");
                                    if (yAxis != null)
                                    {
                                        yAxis.SetAttributeValue(_xsi + "type", "ScatterYAxis");
                                    }
                                }
                                else if (typeAttribute.Value == "ParetoAppearance")
                                {
                                    var yAxis = appearance.Element("YAxis");
                                    if (yAxis != null)
                                    {
                                        yAxis.SetAttributeValue(_xsi + "type", "ParetoYAxis");
                                    }
                                }
                            }
                        }
                    }
                    xmlContainer.SetXML(xdoc.ToString());
                }
                catch (Exception exception)
                {
                    LogErrorForContainer(xmlContainer, exception);
                }
            }
            return containers;
        }

        [XmlUpdate("Record", "TranslationTable", "MetricPool", "MetricStandard")]
        [SQLUpdateScript("5.2.0.450", "5.2.0.451")]
        [XMLUpdateScript("5.2.0.450", "5.2.0.451")]
        [SkipIfNoData]
        public List<XMLContainer> MoveMappingTransformationsToLink(List<XMLContainer> containers)
        {
            foreach (var xmlContainer in containers)
            {
                try
                {
                    var xdoc = XDocument.Parse(xmlContainer.XML);
                    if (xdoc.Root != null)
                    {
                        // Single throws when the document holds no DBMapping or more than one. The
                        // catch then logs it and leaves this container unchanged.
                        var datasource = xdoc.Descendants("DBMapping").Single();
                        if (datasource != null)
                        {
                            foreach (var externalSource in datasource.Descendants("DBMappingSourceBase"))
                            {
                                // Transformations used to be stored per source. Sources without
                                // them are skipped.
                                var transformations = externalSource.Element("Transformations"); // DBMappingSource

                                if (transformations != null)
                                {
                                    // The map is keyed by FieldName with Function as its value. A
                                    // duplicate FieldName, or a FieldTransformation missing either
                                    // child, throws and sends this container to the catch.
                                    var ftList = transformations.Elements("FieldTransformation").ToDictionary((XElement ft) => ft.Element("FieldName").Value, (XElement ft) => ft.Element("Function").Value);

                                    foreach (var link in externalSource.Descendants("MappingSourceLink"))
                                    {
                                        // A MappingSourceLink without a SourceField attribute
                                        // throws here and is logged through the catch.
                                        string sourceField = link.Attribute("SourceField").Value;
                                        string transformation = null;
                                        if (ftList.ContainsKey(sourceField))
                                        {
                                            transformation = ftList[sourceField];
                                        }
                                        // With FieldName "Amount" and Function "Trim", a link
                                        // whose SourceField is "Amount" gets
                                        // Transformation="Trim". For an unmatched link the value
                                        // stays null, and SetAttributeValue with null removes any
                                        // existing Transformation attribute.
                                        link.SetAttributeValue("Transformation", transformation);
                                    }

                                    // The old Transformations element is removed only after every
                                    // link of this source has copied its value.
                                    transformations.Remove();
                                }
                            }
                        }
                    }
                    xmlContainer.SetXML(xdoc.ToString());
                }
                catch (Exception exception)
                {
                    LogErrorForContainer(xmlContainer, exception);
                }
            }
            return containers;
        }

        [XmlUpdate("Company.ConfigurationSettings")]
        [SQLUpdateScript("5.2.0.451", "5.2.0.859")]
        [XMLUpdateScript("5.2.0.451", "5.2.0.859")]
        [SkipIfNoData]
        public List<XMLContainer> AddDefaultLanguage(List<XMLContainer> containers)
        {
            foreach (var xmlContainer in containers)
            {
                try
                {
                    var xdoc = XDocument.Parse(xmlContainer.XML);
                    if (xdoc.Root != null)
                    {
                        // The old SupportedLanguages list, if any, is moved under
                        // LocalizationSettings and renamed SupportedLocales.
                        var supportedLocales = xdoc.Root.Element("SupportedLanguages");
                        if (supportedLocales == null)
                        {
                            supportedLocales = new XElement("SupportedLanguages");
                        }
                        else
                        {
                            // The list is detached first because Add clones an element that
                            // already has a parent. Without this step the old copy would remain
                            // under the root.
                            supportedLocales.Remove();
                        }

                        // The rename happens before adding, so the new element appears only as
                        // SupportedLocales.
                        supportedLocales.Name = "SupportedLocales";
                        var localizationSettings = GetOrCreateElement(xdoc.Root, "LocalizationSettings");
                        localizationSettings.Add(supportedLocales);
                        // The first listed locale becomes the default. For a list of "de-de" then
                        // "en-us", DefaultLocale is "de-de".
                        var currentLocale = supportedLocales.Elements("string").FirstOrDefault();
                        if (currentLocale == null)
                        {
                            // An empty or missing list gets "en-us" as its only entry, which then
                            // also becomes the default.
                            currentLocale = new XElement("string", "en-us");
                            supportedLocales.Add(currentLocale);
                        }

                        // DefaultLocale is overwritten on every run, so it always follows the
                        // first supported locale.
                        GetOrCreateElement(localizationSettings, "DefaultLocale").Value = currentLocale.Value;

                    }
                    xmlContainer.SetXML(xdoc.ToString());
                }
                catch (Exception exception)
                {
                    LogErrorForContainer(xmlContainer, exception);
                }
            }
            return containers;
        }

        [XmlUpdate("MetricAlert", "RecordAlert", "ProcessAlert")]
        [SQLUpdateScript("5.2.0.859", "5.2.0.996")]
        [XMLUpdateScript("5.2.0.859", "5.2.0.996")]
        [SkipIfNoData]
        public List<XMLContainer> AddAlertTemplate(List<XMLContainer> containers)
        {
            foreach (var xmlContainer in containers)
            {
                try
                {
                    var xdoc = XDocument.Parse(xmlContainer.XML);
                    if (xdoc.Root != null)
                    {
                        // Any existing EmailTemplate value is replaced. The HTML is assigned as
                        // text, so LINQ to XML escapes its markup when the document is serialized,
                        // and the bracketed tokens are stored as written.
                        var templateElement = GetOrCreateElement(xdoc.Root, "EmailTemplate");
                        templateElement.Value = "<p><span>You have an alert message notification.</span></p><p><span>Alert Message: [Title]</span></p><p><span>Status: [Status]</span></p><p><span>Description: [Description]</span></p><p><span>URL: [MessageUrl]</span></p><p><span>Viewer URL: [ViewerUrl]</span></p><p><span>Details: [Details]</span></p>";
                    }

                    xmlContainer.SetXML(xdoc.ToString());
                }
                catch (Exception exception)
                {
                    LogErrorForContainer(xmlContainer, exception);
                }
            }
            return containers;
        }

        [XmlUpdate("ProjectExportData")]
        [XMLUpdateScript("5.2.0.996", "5.2.0.1205")]
        public List<XMLContainer> EncapsulateStaticTTElements(List<XMLContainer> containers)
        {
            // Only the first container is processed. An empty list makes First throw, and the
            // catch below logs that.
            try
            {
                var xmlContainer = containers.First();
                var xdoc = XDocument.Parse(xmlContainer.XML);
                if (xdoc.Root != null)
                {
                    // The actual restructuring is delegated to ExportEncapsulateTTElementsScript,
                    // which edits this xdoc in place before it is serialized back.
                    var xscript = new ExportEncapsulateTTElementsScript(xdoc);
                    xscript.Update();
                    xmlContainer.SetXML(xdoc.ToString());
                }
            } 
            catch (Exception e)
            {
                // Errors are logged through _logger rather than LogErrorForContainer, and the list
                // is returned either way.
                _logger.Error("Error occured at encapsulating static TT elements", e);
            }
            return containers;
        }

        /// <summary>
        /// Matches children by local name only, so a namespaced element is found too. Returns null
        /// when no child has that name.
        /// </summary>
        public static XElement ElementByName(XElement parent, string localName)
        {
            return parent.Elements().FirstOrDefault(delegate (XElement element)
            {
                return element.Name.LocalName == localName;
            });
        }

        /// <summary>
        /// Builds a descriptor from child elements named Id, Name and Category. A missing element
        /// throws NullReferenceException, and an Id that is not a Guid throws FormatException.
        /// </summary>
        public static DocumentDescriptor GetDescriptor(XElement descriptorElement)
        {
            return new DocumentDescriptor
            {
                Id = new Guid(ElementByName(descriptorElement, "Id").Value),
                Name = ElementByName(descriptorElement, "Name").Value,
                Category = ElementByName(descriptorElement, "Category").Value
            };
        }

        [XmlUpdate("DataSource")]
        [XMLUpdateScript("5.2.0.1205", "5.2.0.1335")]
        [SQLUpdateScript("5.2.0.1205", "5.2.0.1335")]
        public List<XMLContainer> ChangeDataSource(List<XMLContainer> containers)
        {
            // One try block wraps the whole loop, so the first failing container stops the
            // remaining ones from being converted.
            try
            {
                foreach (var xmlContainer in containers)
                {
                    // Byte order mark and NUL characters at either end are trimmed so the parser
                    // starts at the markup.
                    var xdoc = XDocument.Parse(xmlContainer.XML.Trim('\uFEFF', '\0'));
                    if (xdoc.Root != null)
                    {
                        var conElem = xdoc.Root.Element("Connection");
                        if (conElem != null)
                        {
                            // The Connection element is detached before it is re-added. Otherwise
                            // Add would clone it and leave the original under the root.
                            conElem.Remove();
                            var conElememCollection = new XElement("Connections");
                            var conElementContainer = new XElement("ConnectionContainer");
                            conElementContainer.Add(conElem);
                            conElememCollection.Add(conElementContainer);
                            // The result is Root/Connections/ConnectionContainer/Connection,
                            // appended as the root's last child.
                            xdoc.Root.Add(conElememCollection);
                        }
                        xmlContainer.SetXML(xdoc.ToString());
                    }
                }
            } 
            catch (Exception e)
            {
                _logger.Error("Error occured at data source change", e);
            }
            return containers;
        }

        [XmlUpdate("Process")]
        [XMLUpdateScript("5.2.0.1335", "5.2.0.1586")]
        [SQLUpdateScript("5.2.0.1335", "5.2.0.1586")]
        public List<XMLContainer> AddSwimlaneIndex(List<XMLContainer> containers)
        {
            // As in ChangeDataSource, a single catch covers the batch, so one failure skips every
            // later container.
            try
            {
                foreach (var xmlContainer in containers)
                {
                    var xdoc = XDocument.Parse(xmlContainer.XML);
                    if (xdoc.Root != null)
                    {
                        var steps = xdoc.Root.Element("Steps");
                        if (steps != null)
                        {
                            // Every direct child of Steps is treated as a step, whatever its
                            // element name.
                            foreach (var step in steps.Elements())
                            {
                                var swimlaneIndexElem = GetOrCreateElement(step, "SwimlaneIndex");
                                var numberElem = GetOrCreateElement(step, "Number");
                                // SwimlaneIndex copies the step's Number, so a step with Number 3
                                // gets SwimlaneIndex 3. When both come from GetOrCreateElement,
                                // the value passed on is whatever that Number element holds.
                                swimlaneIndexElem.Value = numberElem.Value;
                            }
                        }
                        xmlContainer.SetXML(xdoc.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error occured at add swimlane indexes", e);
            }
            return containers;
        }

        /// <summary>
        /// Closes the version chain without touching any XML. Its only effect is the version pair
        /// it carries.
        /// </summary>
        [XMLUpdateScript("5.2.0.1586", "5.2.0.1849")]
        [SkipIfNoData]
        public List<XMLContainer> ChangeVersion(List<XMLContainer> containers) =>
            containers;
    }
}
