using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.Storage.Repository;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Implementation;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Adapter;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    public partial class XmlUpdateScript
    {
        /// <summary>
        /// Deletes the EmptyActionSetting settings of process actions, but only inside the process,
        /// process step and swimlane chart appearances of each view component.
        /// </summary>
        [XmlUpdate("View")]
        [SQLUpdateScript("5.5.0.603", "5.5.0.702")]
        [XMLUpdateScript("5.5.0.603", "5.5.0.702")]
        [SkipIfNoData]
        public static List<XMLContainer> RemoveEProcessActionTypeEmpty(List<XMLContainer> containers)
        {
            // Appearances whose xsi:type is not one of these three are left unchanged.
            var types = new HashSet<string>
            {
                "ProcessChartAppearance",
                "ProcessStepChartAppearance",
                "SwimlaneChartAppearance"
            };

            Func<XElementWrap, bool> IsRequieredAppearance =
                BaseComponentAppearance =>
                {
                    var type = BaseComponentAppearance.GetAttrValue(_xsiType);
                    return types.Contains(type);
                };

            // The chain goes from Children through each BaseComponent's Appearances to the
            // ProcessAction elements of the matching appearances, then picks their Setting with
            // xsi:type EmptyActionSetting; Remove deletes the selection.
            Action<XElementWrap> action = doc => doc
                .First("Children").All("BaseComponent").First("Appearances").Where("BaseComponentAppearance").Where(IsRequieredAppearance).First("ProcessActions").Where("ProcessAction").First("Setting", _xsiType, "EmptyActionSetting")
                .Remove();

            return XElementWrap.Update(containers, action);
        }

        /// <summary>
        /// For every MapPinComponent inside a MapComponent, adds flat children copied or derived
        /// from GeoLayerDetails, the embedded image table and the pin's series: location, scale,
        /// sized/colored series ids, pin type and colors.
        /// </summary>
        [XmlUpdate("View")]
        [SQLUpdateScript("5.5.0.702", "5.5.0.710")]
        [XMLUpdateScript("5.5.0.702", "5.5.0.710")]
        [SkipIfNoData]
        public static List<XMLContainer> UpdateMapWithChartsContainers(List<XMLContainer> containers)
        {
            Action<XElementWrap> action = doc =>
            {
                const string PIN_TYPE = "MapPinComponent";

                foreach (var comp in doc.First("Children").All("BaseComponent").Where(comp => comp.GetAttrValue(_xsi+"type") == "MapComponent"))
                {

                    // Maps without pins are skipped before any pin work starts.
                    if (!comp.All(PIN_TYPE).Any())
                        continue;

                    foreach (var pinComponent in comp.All(PIN_TYPE))
                    {
                        // The first BaseSeries id is the default for both the value-sized and the
                        // value-colored series id below.
                        var seriesIdValue = pinComponent.First("DataDefinition").First("Series").First("BaseSeries").First("SeriesId").GetValue();
                        var pinAppearance = pinComponent.First("Appearances").Where("BaseComponentAppearance", _xsiType, "MapPinAppearance").First();
                        var imageIdValue = pinAppearance.First("Image").GetValue();

                        // Image holds either a Guid that keys the map's Images table or some other
                        // value. Only the Guid case is resolved: the pair whose First equals the
                        // id has its Second copied into a new ImageData element.
                        if (Guid.TryParse(imageIdValue, out _)) //imageIdValue is Id
                        {
                            //find in Images in tag of this map
                            var imageValue = comp.First("Images").All("PairOfStringArrayOfByte").First(pair => pair.First("First").GetValue() == imageIdValue)
                                .First("Second").GetValue();
                            pinAppearance.AddChild("ImageData").Update(imageValue);
                        }

                        // LocationId, UseShapeTimeSettings and MaxScale are copied from
                        // GeoLayerDetails onto the pin as direct children.
                        var geoDetails = pinComponent.First("GeoLayerDetails");
                        var locationId = geoDetails.First("GeoLayerLocationId").GetValue();

                        pinComponent.AddChild("LocationId").Update(locationId);
                        pinComponent.AddChild("UseShapeTimeSettings").Update(geoDetails.First("UseShapeTimeSettings").GetValue());
                        pinComponent.AddChild("MaxScale").Update(geoDetails.First("MaxScale").GetValue());

                        var valueSizedFieldPath = geoDetails.First("IsValueSizedPin").GetValue();
                        var isValueColorPin = geoDetails.First("IsValueColorPin").GetValue();

                        // Boolean.Parse accepts only true or false (ignoring case), so the flag
                        // text must be one of these or the update throws.
                        if (Boolean.Parse(valueSizedFieldPath))
                        {
                            var seriesId = seriesIdValue;
                            var valueSizedField = geoDetails.First("ValueSizedFieldPath").GetValue();

                            // A non-blank field path swaps the default id for the id of the
                            // RecordSeries whose FieldPath matches that field.
                            if (!string.IsNullOrWhiteSpace(valueSizedField))
                            {
                                seriesId = pinComponent.First("DataDefinition").First("Series").Where("BaseSeries", _xsiType, "RecordSeries").First(s => s.First("FieldPath").GetValue() == valueSizedField).First("SeriesId").GetValue();
                            }

                            pinComponent.AddChild("ValueSizedSeriesId").Update(seriesId);
                        }

                        if (Boolean.Parse(isValueColorPin))
                        {
                            var seriesId = seriesIdValue;
                            var valueColoredField = geoDetails.First("ValueColoredFieldPath");

                            // Unlike the sized branch, a missing field element or a field that
                            // matches no RecordSeries keeps the first series id.
                            if (!valueColoredField.IsEmpty)
                            {
                                var field = valueColoredField.GetValue();
                                var serie = pinComponent.First("DataDefinition").First("Series")
                                    .Where("BaseSeries", _xsiType, "RecordSeries").FirstOrDefault(s => s.First("FieldPath").GetValue() == field);
                                if (serie != null)
                                    seriesId = serie.First("SeriesId").GetValue();
                            }

                            pinComponent.AddChild("ValueColoredSeriesId").Update(seriesId);
                        }

                        // The pin becomes a RecordPin if any RecordSeries exists, otherwise a
                        // MetricPin.
                        var hasRecordSeries = pinComponent.First("DataDefinition").First("Series").Where("BaseSeries", _xsiType, "RecordSeries").Any();

                        pinComponent.UpdateChild("PinType", hasRecordSeries ? "RecordPin" : "MetricPin");

                        XElementWrap series = null;

                        if (hasRecordSeries)
                        {
                            // Colors come from the RecordSeries keyed by the location field. If
                            // there is none, or there are no record series, the first BaseSeries
                            // is used instead.
                            series = pinComponent.First("DataDefinition").First("Series").Where("BaseSeries", _xsiType, "RecordSeries").FirstOrDefault(s=>s.First("FieldPath").GetValue()==locationId);
                        }

                        if (series == null || series.IsEmpty)
                            series = pinComponent.First("DataDefinition").First("Series").First("BaseSeries");

                        var seriesAppearance = series.First("Appearance");

                        // Copies the chosen series' CustomColor, ColorType and ColorsName to the
                        // first component appearance as CustomColorValue, ColorType and
                        // NamedColorValue.
                        pinComponent.First("Appearances").First("BaseComponentAppearance").AddChild("CustomColorValue").Update(seriesAppearance.First("CustomColor").GetValue());
                        pinComponent.First("Appearances").First("BaseComponentAppearance").AddChild("ColorType").Update(seriesAppearance.First("ColorType").GetValue());
                        pinComponent.First("Appearances").First("BaseComponentAppearance").AddChild("NamedColorValue").Update(seriesAppearance.First("ColorsName").GetValue());

                        // In every Series of the pin, each cell painting item's Color is
                        // overwritten with its BackgroundColor.
                        pinComponent.First("DataDefinition").All("Series").ForEach(s =>
                        {
                            s.First("BaseSeries").First("DataDefinition").First("CellPaintingItems").All("CellPaintingItem").ForEach(cpi =>
                            {
                                cpi.First("Color").Update(cpi.First("BackgroundColor").GetValue());
                            });
                        });
                    }
                }
            };

            return XElementWrap.Update(containers, action);
        }

        /// <summary>
        /// Splits each RunExternalProgramStep's Path attribute into a program path and arguments.
        /// It registers one ExternalProgram per distinct program path and links the step to it by
        /// Id and Name.
        /// </summary>
        [XmlUpdate("ExecutionPlan")]
        [SQLUpdateScript("5.5.0.710", "5.5.0.1001")]
        [XMLUpdateScript("5.5.0.710", "5.5.0.1001")]
        [SQLUpdateScript("5.5.0.922", "5.5.0.1001")]
        [XMLUpdateScript("5.5.0.922", "5.5.0.1001")]
        [SkipIfNoData]
        public List<XMLContainer> CreateExternalProgram(List<XMLContainer> containers)
        {
            // The index is built once and outlives the per-document action, so programs created
            // for one plan are reused by later plans; for duplicate stored paths the first program
            // enumerated wins.
            var existingPrograms = _context.AdminStorage.GetAllDocuments<ExternalProgram>();

            var index = new Dictionary<string, ExternalProgram>();

            foreach (var program in existingPrograms)
            {
                if (!index.ContainsKey(program.Path))
                    index.Add(program.Path, program);
            }

            Action<XElementWrap> action = doc =>
            {
                var steps = doc.First("ExecutionSteps").Where(nameof(ExecutionStep), _xsiType, nameof(RunExternalProgramStep));

                foreach (var step in steps)
                {
                    // The admin right is checked per step, so plans without external program steps
                    // never trigger the check.
                    _context.CheckAdminRight();

                    var path = step.GetAttrValue("Path");

                    var args = "";
                    var programPath = "";

                    // A space counts as a separator unless it is inside double quotes, which lets
                    // quoted paths contain spaces.
                    var invalidPathSymbols = new HashSet<char>(Path.GetInvalidPathChars());
                    invalidPathSymbols.Add(' ');

                    var quoted = false;

                    // Example: "C:\My Tools\run.exe" -x. The quote toggles on and off around the
                    // path, and the first unquoted space splits it. This gives args " -x "
                    // (trailing space appended) and programPath C:\My Tools\run.exe without
                    // quotes.
                    for(var i=0;i<path.Length;i++)
                    {
                        if (path[i] == '\"')
                            quoted = !quoted;
                        else if(!quoted && invalidPathSymbols.Contains(path[i]))
                        {
                            args = path.Substring(i, path.Length - i) + " ";
                            programPath = path.Substring(0, i).Replace("\"", "");
                            break;
                        }
                    }

                    // Used when no unquoted separator is found, or when it is the first character;
                    // then the whole path minus quotes becomes the program path.
                    if(string.IsNullOrEmpty(programPath))
                        programPath = path.Replace("\"", "");

                    // The step keeps only the arguments; the path moves to the referenced
                    // ExternalProgram.
                    step.RemoveAttr("Path").UpdateAttr("Arguments", args);

                    if (!index.ContainsKey(programPath))
                    {
                        var id = Guid.NewGuid();
                        var name = Path.GetFileName(programPath);
                        // Name falls back from the file name to the step's name attribute, then to
                        // a counter. For example, with three indexed programs the name is External
                        // Program3.
                        if (string.IsNullOrEmpty(name))
                        {
                            name = step.GetAttrValue("name");
                            if (string.IsNullOrEmpty(name))
                                name = "External Program" + index.Count;
                        }

                        var program = new ExternalProgram { Id = id, Name = name, Path = programPath };

                        // Each new program is saved to admin storage at once, as an
                        // AdministratorUser, before the step refers to it.
                        _context.AdminStorage.SaveDocument(program, new AdministratorUser());

                        index.Add(programPath, program);
                    }

                    var existingProgram = index[programPath];
                    // Every step gets a Program child, whether its program was preexisting or just
                    // created.
                    step.AddChild("Program").UpdateAttr("Id", existingProgram.Id).UpdateAttr("Name", existingProgram.Name);
                }
            };
            return XElementWrap.Update(containers, action);
        }

        /// <summary>
        /// Copies folder settings from the solution config read through _work into every
        /// SolutionConfigDocument container. FileParserRootFolder moves under ParsingManager, and
        /// ReportFolder and DataSourceFilesFolder go under ConfigurationSettings.
        /// </summary>
        [XMLUpdateScript("5.5.0.1001", "5.5.0.1185")]
        [XmlUpdate("SolutionConfigDocument")]
        public List<XMLContainer> UpdateFileDirectorySettings(List<XMLContainer> containers)
        {
            // If _work is null these keep their initial values and are still written. The null
            // checks in the action skip only values that the lookups below set to null.
            var reportsTargetDirectory = "";
            var fileParserRootDirectory = "";
            var dataSourceFilesFolder = "";

            // The lambda captures these variables, so the values read further down are the ones
            // written, because Update runs last.
            Action<XElementWrap> action = (node) =>
            {
                var settings = node.First("ConfigurationSettings");
                // Old elements are removed first so re-adding them does not duplicate them;
                // DataSourceFilesFolder is not removed before being added.
                settings.RemoveChild("ReportFolder");
                settings.RemoveChild("FileParserRootFolder");

                if (reportsTargetDirectory != null)
                    settings.AddChild("ReportFolder").Update(reportsTargetDirectory);
                if (fileParserRootDirectory != null)
                    settings.First("ParsingManager").AddChild("FileParserRootFolder").Update(fileParserRootDirectory);
                if (dataSourceFilesFolder != null)
                    settings.AddChild("DataSourceFilesFolder").Update(dataSourceFilesFolder);
            };

            if (_work != null)
            {
                var repository = new DBRepository(_work) { UseAudit = false };
                var xContainers = repository.GetContainers("SolutionConfigDocument");
                // Only the first SolutionConfigDocument from the repository is read, with auditing
                // turned off.
                var currentConfigNode = XElementWrap.Load(xContainers.FirstOrDefault()).First("ConfigurationSettings");
                reportsTargetDirectory = currentConfigNode.First("ReportFolder").GetValue();
                fileParserRootDirectory = currentConfigNode.First("ParsingManager").First("FileParserRootFolder").GetValue();
                dataSourceFilesFolder = currentConfigNode.First("DataSourceFilesFolder").GetValue();
            }

            return XElementWrap.Update(containers, action);
        }

        /// <summary>
        /// Rewrites Constant operands that have no DirectValue element into NullOperand nodes with
        /// their children removed; other nodes are left as they are.
        /// </summary>
        [XmlUpdate("Record", "MetricPool", "MetricStandard", "TranslationTable", "MetricDerived")]
        [XMLUpdateScript("5.5.0.1185", "5.5.0.1349")]
        [SQLUpdateScript("5.5.0.1185", "5.5.0.1349")]
        [SkipIfNoData]
        public List<XMLContainer> ConvertNullConstants(List<XMLContainer> containers)
        {
            Func<XElement, bool> updateExpressionFunc = (XElement node) =>
            {
                var modified = false;

                var typeAttr = node.Attribute(_xsi + "type");

                if (typeAttr != null && typeAttr.Value == "Constant")
                {
                    var valueElem = node.Element("DirectValue");

                    // The function returns true only when it changed the node, which reports the
                    // change back to ProcessDocuments.
                    if (valueElem == null)
                    {
                        node.RemoveNodes();
                        typeAttr.SetValue("NullOperand");
                        modified = true;
                    }
                }

                return modified;
            };
            return BaseExpressionUpdater.ProcessDocuments(containers, updateExpressionFunc, null);
        }

        /// <summary>
        /// For each series of the view's components that has a FieldPath, sets DimensionId in the
        /// DimensionFilterValues under DimensionValues, DimensionConditions or ParameterValues to
        /// that field path.
        /// </summary>
        [XmlUpdate("View")]
        [XMLUpdateScript("5.5.0.1349", "5.5.0.1452")]
        [SQLUpdateScript("5.5.0.1349", "5.5.0.1452")]
        [SkipIfNoData]
        public List<XMLContainer> FixDimensionIdForSeriesDimensionFilter(List<XMLContainer> containers)
        {
            Action<XElementWrap> action = (node) =>
            {
                foreach (var serie in node.First("Children").Where(nameof(BaseComponent)).First("DataDefinition").First("Series").Where("BaseSeries"))
                {
                    var fieldPath = serie.First("FieldPath").GetValue();
                    if (!string.IsNullOrEmpty(fieldPath))
                        serie.First("DimensionFilter").Where(w => w.Element.Name == "DimensionValues" || w.Element.Name == "DimensionConditions" || w.Element.Name == "ParameterValues").Where("DimensionFilterValues").First("DimensionId").Update(fieldPath);
                }
            };

            return XElementWrap.Update(containers, action);
        }

        /// <summary>
        /// Changes a parameter's DefaultValue typed xsd:long to xsd:int; other default value types
        /// stay unchanged.
        /// </summary>
        [XmlUpdate("Parameter")]
        [XMLUpdateScript("5.5.0.1452", "5.5.0.1533")]
        [SQLUpdateScript("5.5.0.1452", "5.5.0.1533")]
        [SkipIfNoData]
        public List<XMLContainer> FixDefaultValuesTypeForParameter(List<XMLContainer> containers)
        {
            Action<XElementWrap> action = (node) =>
            {
                node.First("DefaultValue",_xsiType, "xsd:long").UpdateAttr(_xsiType, "xsd:int");
            };

            return XElementWrap.Update(containers, action);
        }

        /// <summary>
        /// Pie and Bar pin presentation types are reduced to Pin; any other PinType value stays as
        /// it is.
        /// </summary>
        [XmlUpdate("View")]
        [XMLUpdateScript("5.5.0.1533", "5.5.0.1678")]
        [SQLUpdateScript("5.5.0.1613", "5.5.0.1678")]
        [SkipIfNoData]
        public static List<XMLContainer> UpdateMapPinPresetnationType(List<XMLContainer> containers)
        {
            Action<XElementWrap> action = doc =>
            {
                const string MAP_COMPONENT = "MapComponent";

                foreach (var comp in doc.First("Children").All("BaseComponent").Where(comp => comp.GetAttrValue(_xsi + "type") == MAP_COMPONENT))
                {

                    if (!comp.All("MapPinComponent").Any())
                        continue;

                    foreach (var pinComponent in comp.All("MapPinComponent"))
                    {
                        var pinTypeAttrValue = pinComponent.First("Appearances").First("BaseComponentAppearance").First("PinType").GetValue();

                        if (pinTypeAttrValue == "Pie" || pinTypeAttrValue == "Bar")
                        {
                            pinComponent.First("Appearances").First("BaseComponentAppearance").First("PinType").Update("Pin");
                        }
                    }
                }
            };

            return XElementWrap.Update(containers, action);
        }


        /// <summary>
        /// Moves the DefinedVariable attribute from a node's first child onto the node itself as
        /// DBName, overwriting any existing DBName. Only the second callback does work; the first
        /// one always reports no change.
        /// </summary>
        [XmlUpdate("Record", "MetricPool", "MetricStandard", "TranslationTable", "MetricDerived")]
        [XMLUpdateScript("5.5.0.1678", "6.0.0.5")]
        [SQLUpdateScript("5.5.0.1678", "6.0.0.5")]
        [SkipIfNoData]
        public List<XMLContainer> AddNameToTheDerivedField(List<XMLContainer> containers)
        {
            const string nameAttribute = "DBName";
            const string definedVariable = "DefinedVariable";
            Func<XElement, bool> updateExpressionFunc = (XElement node) =>
            {
                // The node's first child node is treated as an element; nodes whose first element
                // has no DefinedVariable are left unchanged.
                var attr = ((XElement) node.FirstNode).Attribute(definedVariable);

                if (attr != null)
                {
                    var dbName = node.Attribute(nameAttribute);
                    if (dbName == null)
                    {
                        node.Add(new XAttribute(nameAttribute, attr.Value));
                    }
                    else
                    {
                        dbName.Value = attr.Value;
                    }

                    // Removing the attribute after copying leaves the name stored once, on the
                    // parent.
                    attr.Remove();
                }

                // Returns true for every node, including unchanged ones.
                return true;
            };
            return BaseExpressionUpdater.ProcessDocuments(containers, (XElement element) => { return false; }, updateExpressionFunc);
        }

        /// <summary>
        /// Marks every Regression, FileProviderDownloaderCompany and FileProviderItem container for
        /// removal. It returns an empty list, so there is no updated content to store for them.
        /// </summary>
        [XmlUpdate("Regression", "FileProviderDownloaderCompany", "FileProviderItem")]
        [XMLUpdateScript("6.0.0.5", "6.0.0.263")]
        [SkipIfNoData]
        public List<XMLContainer> RemoveRegression(List<XMLContainer> containers)
        {
            containers.ForEach(container => { container.SetNeedRemove(); });

            return new List<XMLContainer>();
        }

        [XmlUpdate("View")]
        [XMLUpdateScript("6.0.0.263", "6.0.0.331")]
        [SQLUpdateScript("6.0.0.263", "6.0.0.331")]
        [SkipIfNoData]
        public static List<XMLContainer> UpdateViewComponentAppearance(List<XMLContainer> containers)
        {
            // Wraps the children of the view's single Appearance element in a ViewAppearance
            // inside a new Appearances element, then drops the old element.
            Action<XElementWrap> action = doc =>
            {
                var oldAppearance = doc.First("Appearance").Element.Nodes();
                var appearanceNode = new XElement("ViewAppearance");
                // Nodes() is enumerated here, before the old element is removed. Because the nodes
                // still have a parent, LINQ to XML adds copies of them.
                appearanceNode.Add(oldAppearance);

                var appearances = new XElement("Appearances");
                appearances.Add(appearanceNode);

                doc.AddChild(appearances);
                doc.First("Appearance").Remove();
            };

            return XElementWrap.Update(containers, action);
        }

        [XmlUpdate("View")]
        [XMLUpdateScript("6.0.0.331", "6.0.0.467")]
        [SQLUpdateScript("6.0.0.331", "6.0.0.467")]
        [SkipIfNoData]
        public static List<XMLContainer> MoveVisibilityToAppearance(List<XMLContainer> containers)
        {
            // Replaces each component's Visible element with IsVisible false on its appearances
            // when the component is hidden; visible components only lose Visible.
            Action<XElementWrap> action = doc =>
            {
                foreach (var component in doc.First("Children").All("BaseComponent"))
                {
                    // GetBool is given false as its fallback argument, and the Visible element is
                    // removed either way.
                    var isVisible = component.First("Visible").GetBool(false);
                    component.RemoveChild("Visible");

                    if (!isVisible)
                    {
                        // Appearances that carry an xsi:nil attribute are skipped.
                        foreach (var componentAppearance in component.First("Appearances").All("BaseComponentAppearance")
                            .Where(app => string.IsNullOrEmpty(app.GetAttrValue(_xsi + "nil"))))
                        {
                            componentAppearance.AddChild(new XElement("IsVisible", false));
                        }
                    }
                }
            };

            return XElementWrap.Update(containers, action);
        }
    }
}
