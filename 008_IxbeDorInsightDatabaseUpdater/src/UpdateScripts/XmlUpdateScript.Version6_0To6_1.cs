/*
 * Migrates stored documents step by step between versions. Each public method is one step, tagged
 * with the document categories it handles and a from/to version pair, and each step's end version
 * is the next step's start. Most steps hand XElementWrap.Update a lambda that edits one document's
 * XML in place: renaming or removing elements, setting flags, or appending new elements. The
 * record-reference step first collects Record documents from the batch and, when a storage context
 * exists, from the database, then rewrites action URLs through the private helpers. The
 * project-settings step reads the first solution configuration and writes folder settings into the
 * current project definition in admin storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.Storage.Repository;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    #region XmlUpdateScript

    public partial class XmlUpdateScript
    {
        #region Methods

        [XmlUpdate("View")]
        [XMLUpdateScript("6.0.0.467", "6.0.0.580")]
        [SQLUpdateScript("6.0.0.467", "6.0.0.580")]
        [SkipIfNoData]
        public static List<XMLContainer> UseSingleQueryOptimizationMode(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, document =>
            {
                foreach (var component in document.First("Children").All("BaseComponent"))
                {
                    var dataDefinition = component.First("DataDefinition");
                    // A missing DisableSingleQueryOptimization element reads as false, so such
                    // components get "Simple"; only an explicit true maps to "Disabled".
                    string single = dataDefinition.First("DisableSingleQueryOptimization").GetBool(false) ? "Disabled" : "Simple";
                    // The old flag is removed before the replacement is appended, so each
                    // DataDefinition ends with exactly one of the two forms.
                    dataDefinition.RemoveChild("DisableSingleQueryOptimization");
                    dataDefinition.AddChild(new XElement("QueryOptimizationMode", single));
                }
            });
        }

        [XmlUpdate("Record", "TranslationTable", "MetricPool", "MetricStandard", "MetricProcess", "RModel")]
        [XMLUpdateScript("6.0.0.580", "6.0.0.778")]
        [SQLUpdateScript("6.0.0.580", "6.0.0.778")]
        [SkipIfNoData]
        public static List<XMLContainer> RemoveNonCustomQuery(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, document =>
            {
                XElementWrap characteristicDBMapping = document;
                // MetricPool documents keep their DBMapping under a Template element, so the
                // lookup starts one level deeper for that category only.
                if (document.GetContainer().Container.Descriptor.Category == "MetricPool")
                    characteristicDBMapping = characteristicDBMapping.First("Template");
                // Part descriptions without an IsCustom attribute count as non-custom. The
                // comparison is case-sensitive, so "True" also loses its Query; only the exact
                // string "true" keeps it.
                characteristicDBMapping.First("DBMapping").First("QueryDescription").First("PartDescriptions").Where("PartDescription")
                                       .Where(w => w.GetAttrValue("IsCustom", "") != "true").First("Query").Remove();
            });
        }

        [XmlUpdate("TestCase", "TestSession")]
        [XMLUpdateScript("6.0.0.778", "6.0.0.1887")]
        [SkipIfNoData]
        public static List<XMLContainer> RemoveObsoleteTestProjectDocuments(List<XMLContainer> containers)
        {
            return XElementWrap.RemoveAll(containers);
        }

        [XmlUpdate("View", "TestCase")]
        [XMLUpdateScript("6.0.0.1887", "6.0.0.2130")]
        [SQLUpdateScript("6.0.0.778", "6.0.0.2130")]
        [SkipIfNoData]
        public static List<XMLContainer> RenameQueryOptimizationMode(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, document =>
            {
                // Each link is null-conditional, so a document without a container or descriptor
                // gets a null category and falls through both branches unchanged.
                var category = document.GetContainer()?.Container?.Descriptor?.Category;
                if (category == "View")
                {
                    // Descendants reaches BaseComponent elements at any depth under Children. A
                    // missing Children element yields an empty sequence rather than a null.
                    var components = document.Element?.Element("Children")?.Descendants("BaseComponent")
                                   ?? Enumerable.Empty<XElement>();

                    var queryOptimizationModes = components.Select(component => new
                    {
                        component,
                        queryOptimizationMode = component.Element("DataDefinition")?.Element("QueryOptimizationMode")
                    }).Where(a => a.queryOptimizationMode != null)
                    .Select(a => a.queryOptimizationMode);

                    // Only components whose DataDefinition holds a QueryOptimizationMode element
                    // reach RemoveQueryOptimizationMode; the rest are filtered out above.
                    foreach (var queryOptimizationMode in queryOptimizationModes)
                        RemoveQueryOptimizationMode(queryOptimizationMode, document);

                    // View documents end here, so the TestCase handling below never runs for them.
                    return;
                }

                if (category != "TestCase")
                    return;

                var source = document.Element?.Element("Source")?.Value;
                // Only the "General" and "Map" sources are handled; any other or missing Source
                // value leaves the test case unchanged.
                switch (source)
                {
                    case "General":
                        // This chain can yield null when any element on the path is missing, and
                        // that null is still passed on.
                        var generalRequest = document.Element?.Element("Request")?.Element("ComponentDefinition")?.Element("QueryOptimizationMode");
                        RemoveQueryOptimizationMode(generalRequest, document);
                        break;

                    case "Map":
                        // Map test cases nest the component definition one level deeper, under
                        // ShapeRequestConfiguration.
                        var mapRequest = document.Element?.Element("Request")?.Element("ShapeRequestConfiguration")?.Element("ComponentDefinition")
                                                        ?.Element("QueryOptimizationMode");
                        RemoveQueryOptimizationMode(mapRequest, document);
                        break;
                }
            });
        }

        [XmlUpdate("Record", "TestCase")]
        [XMLUpdateScript("6.0.0.2130", "6.0.0.2452")]
        [SQLUpdateScript("6.0.0.2130", "6.0.0.2452")]
        [SkipIfNoData]
        public static List<XMLContainer> SetOverwriteFieldOptionForTimeField(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, document =>
            {
                string timeField = document.GetAttrValue("TimeDimensionId", "");
                XElementWrap timeItem = null;
                bool createNewTimeDimIfNecessary = false;
                // The loop stops at an item with OverwriteField true once the time item has been
                // found, wherever the time item appears.
                foreach (XElementWrap item in document.First("Items").All())
                {
                    // The match is case-sensitive and exact. If the same Id appears on several
                    // items before the loop stops, the last one seen becomes the time item.
                    if (item.GetAttrValue("Id", "").Equals(timeField))
                        timeItem = item;
                    if (item.GetBool("OverwriteField", false))
                    {
                        createNewTimeDimIfNecessary = true;
                        if (timeItem != null)
                            break;
                    }
                }

                // Trace: the items are A (OverwriteField true) and then B, the time item. A sets
                // the flag while timeItem is still null, so the loop continues. B becomes
                // timeItem, and after the loop B receives OverwriteField="true".
                if (createNewTimeDimIfNecessary)
                    timeItem?.UpdateAttr("OverwriteField", "true");
            });
        }

        [XmlUpdate("ExecutionPlan", "GriverGroup", "View", "DataCachingAccelerator", "Metric", "MetricDerived", "MetricPool", "OlapMetricDocument",
                           "MetricOlap", "MetricOnDemand", "MetricPreProcessed", "MetricProcess", "MetricStandard", "Constant",
                           "Process", "DataSource", "FileProviderBatch", "FileProviderDownloaderCompany", "FileProviderTemplate",
                           "FileProviderDownloaderServer", "FileProviderDownloaderTask", "Record", "FileProviderItem", "TranslationTable",
                           "MetricGroup", "Parameter", "Regression", "TitleColors")]
        [XMLUpdateScript("6.0.0.2452", "6.0.0.2453")]
        [SQLUpdateScript("6.0.0.2452", "6.0.0.2453")]
        [SkipIfNoData]
        public static List<XMLContainer> RemoveUserProperties(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, document =>
            {
                // Drops the whole UserProperties element from every listed category.
                document.First("UserProperties").Remove();
            });
        }

        [XmlUpdate("MetricAlert", "ProcessAlert", "RecordAlert", "FilterPeerGroup", "Report")]
        [XMLUpdateScript("6.0.0.2453", "6.0.0.2454")]
        [SQLUpdateScript("6.0.0.2453", "6.0.0.2454")]
        [SkipIfNoData]
        public static List<XMLContainer> RemoveQueryFromUserProperties(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, document =>
            {
                // Only the Queries element inside each item key's Filter is removed; the rest of
                // UserProperties stays.
                document.First("UserProperties").First("Map").Where("item").First("key").First("Filter")
                        .First("Queries").Remove();
            });
        }

        [XmlUpdate("View")]
        [XMLUpdateScript("6.0.0.2454", "6.0.0.2455")]
        [SQLUpdateScript("6.0.0.2454", "6.0.0.2455")]
        [SkipIfNoData]
        public static List<XMLContainer> UpdateChartsWithTrendlineSeries(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, document =>
            {
                foreach (var component in document.First("Children").All("BaseComponent"))
                {
                    foreach (var baseSeries in component.First("DataDefinition").First("Series").Where("BaseSeries"))
                    {
                        // Point marks are switched off only for series whose Trendline flag is
                        // true; a missing flag reads as false.
                        if (baseSeries.First("DataDefinition").First("Trendline").GetBool(false))
                        {
                            var seriesView = baseSeries.First("Appearance").First("SeriesView");
                            // A series without an Appearance/SeriesView path is skipped.
                            if (seriesView != null)
                                seriesView.First("ShowPointMarks").Update("false");
                        }
                    }
                }
            });
        }

        [XmlUpdate("View", "MetricStandard", "MetricPool")]
        [XMLUpdateScript("6.0.0.2455", "6.1.0.233")]
        [SQLUpdateScript("6.0.0.2455", "6.1.0.233")]
        [SkipIfNoData]
        public static List<XMLContainer> SupportMultipleWeightsForStandardMetrics(List<XMLContainer> containers)
        {
            // Returns the input list as it is, so documents pass this version step unchanged.
            return containers;
        }

        [XmlUpdate("View", "MetricStandard", "MetricPool")]
        [XMLUpdateScript("6.1.0.233", "6.1.0.234")]
        [SQLUpdateScript("6.1.0.233", "6.1.0.234")]
        [SkipIfNoData]
        public static List<XMLContainer> SupportMultipleWeightsForStandardMetricsDerivedFix(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, documentItem =>
            {
                // Documents that contain a Template child go through
                // ConvertStandardMetricDefinitions; all others go through
                // ConvertStandardMetricToPool.
                if (documentItem.Where("Template").Any())
                    ConvertStandardMetricDefinitions(documentItem);
                else
                    ConvertStandardMetricToPool(documentItem);
            });
        }

        [XmlUpdate("ExecutionPlan")]
        [XMLUpdateScript("6.1.0.234", "6.1.0.333")]
        [SQLUpdateScript("6.1.0.234", "6.1.0.333")]
        [SkipIfNoData]
        public static List<XMLContainer> AddDoNotExecuteParallelWith(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, document =>
            {
                // Only plans flagged DoNotExecuteInParallel gain the new element. The existing
                // flag element is left in place.
                if (document.First("DoNotExecuteInParallel").GetBool(false))
                {
                    // Every updated plan receives this same fixed PlanId value.
                    var planId = new XElement("PlanId") { Value = "f9030d69-6e72-4141-a3c9-1dc403a6eb55" };
                    var doNotExecuteInParallelWith = new XElement("DoNotExecuteInParallelWith");
                    doNotExecuteInParallelWith.Add(planId);
                    document.AddChild(doNotExecuteInParallelWith);
                }
            });
        }

        private XElement createRecordTemplateItem(string itemId, string group, string recordId, string fieldId)
        {
            // The format arguments are ordered itemId, recordId, group, fieldId. So {1} fills
            // RecordId and {2} fills Group, even though the parameter list names group before
            // recordId.
            return XElement.Parse(string.Format(@"
            <item>
                <key>
                    <guid >{0}</guid >
                </key>
                <value>
                    <RecordFieldTemplate >
                        <RecordId >{1}</RecordId >
                        <Group >{2}</Group >
                        <FieldId >{3}</FieldId >
                    </RecordFieldTemplate >
                </value >
            </item >", itemId, recordId, group, fieldId));
        }

        private void UpdateRecordRefs(XElementWrap menuItem, List<DocumentContainer> records)
        {
            // Matches bracketed tokens made of three colon-free parts joined by "::". For example,
            // "[Main::Orders::Amount]" splits into group "Main", record name "Orders" and field
            // "Amount".
            var recordRegex = @"\[[^::]+::[^::]+::[^\]]+\]";
            // A value that fails to parse leaves the enum at its default value.
            Enum.TryParse(menuItem.First("ExecuteAction").GetValue(""), out EExecuteAction menuAction);
            Enum.TryParse(menuItem.First("ViewHolderContent").GetValue(""), out EViewHolderContent viewHolder);
            var requiresRecordRef = menuAction == EExecuteAction.DisplayView || menuAction == EExecuteAction.DisplayUrl
                                                                          || viewHolder == EViewHolderContent.Url;
            if (requiresRecordRef)
            {
                var url = menuItem.First("Url").GetValue("");
                // URLs without any token return early, so their existing RecordFieldsTemplate is
                // left as it is.
                if (!Regex.IsMatch(url, recordRegex))
                    return;

                var recordFieldTemplate = new XElement("RecordFieldsTemplate");
                var matches = Regex.Matches(url, recordRegex);
                foreach (Match match in matches)
                {
                    var fullMatchValue = match.Groups[0].Value.TrimStart('[').TrimEnd(']');
                    var parts = fullMatchValue.Split(new[] { "::" }, StringSplitOptions.None);
                    // The first record with that exact name wins. Tokens that name no known record
                    // stay in the URL unchanged and get no template item.
                    var record = records.Find(r => r.Name == parts[1]);
                    if (record != null)
                    {
                        var recordId = record.Id;
                        var guid = Guid.NewGuid().ToString();
                        recordFieldTemplate.Add(createRecordTemplateItem(guid, parts[0], recordId.ToString(), parts[2]));
                        // The inner text is replaced and the brackets stay, so
                        // "[Main::Orders::Amount]" becomes "[<guid>]". Every copy of a repeated
                        // token takes the first GUID generated for it.
                        url = url.Replace(fullMatchValue, guid);
                    }
                }

                // Any earlier RecordFieldsTemplate is replaced by the new one. The new one can be
                // empty when no token matched a record.
                menuItem.UpdateChild("Url", url);
                menuItem.RemoveChild("RecordFieldsTemplate");
                menuItem.AddChild(recordFieldTemplate);
            }
        }

        private void UpdateItemTree(XElementWrap item, List<DocumentContainer> records)
        {
            // The item itself is rewritten first, then each non-empty MenuItem listed under its
            // Children.
            UpdateRecordRefs(item, records);
            item.First("Children").All("MenuItem").Where(menuItem => !menuItem.IsEmpty).ForEach(menuItem =>
            {
                UpdateRecordRefs(menuItem, records);
            });
        }

        /// <summary>
        /// Views: update record references in actions by adding record field templates
        /// </summary>
        [XmlUpdate("View", "Record")]
        [XMLUpdateScript("6.1.0.333", "6.1.0.400")]
        [SQLUpdateScript("6.1.0.333", "6.1.0.400")]
        public List<XMLContainer> UpdateRecordReferencesInActions(List<XMLContainer> containers)
        {
            // An empty batch returns before the database is queried.
            if (containers.Count == 0)
                return containers;

            // Record names are looked up in this list. Batch records come before database records,
            // so a batch record wins when both share a name.
            var recordsContainers = containers.Select(c => c.Container).Where(c => c.Descriptor.Category == "Record").ToList();
            // Without a context or document storage, only Record documents from this batch can
            // resolve URL tokens.
            if (_context != null && _context.DocumentStorage != null)
            {
                var dbStorageRecords = new DBRepository(_context.DocumentStorage.ConnectionInformation).GetContainers("Record");
                recordsContainers.AddRange(dbStorageRecords);
            }

            var componentsWithActions = new List<string>() { "MenuComponent", "ButtonComponent", "ImageComponent", "LabelComponent" };

            return XElementWrap.Update(containers, document =>
            {
                // Record documents serve only as lookup data and are not modified.
                if (document.GetContainer().Container.Descriptor.Category == "Record")
                    return;

                UpdateRecordRefs(document.First("ClosingActionItem"), recordsContainers);
                // Components are chosen by the attribute named by _xsiType. Only the four
                // action-bearing types have their ActionItem tree rewritten.
                document.First("Children").All("BaseComponent").Where(comp => componentsWithActions.Contains(comp.GetAttrValue(_xsiType, "")))
                                            .ForEach(component =>
                                                         {
                                                             UpdateItemTree(component.First("ActionItem"), recordsContainers);
                                                         });
                // ViewHolder components carry the Url and ViewHolderContent elements themselves,
                // so the component element is passed directly.
                document.First("Children").All("BaseComponent").Where(comp => comp.GetAttrValue(_xsiType, "") == "ViewHolder")
                                            .ForEach(component =>
                                                         {
                                                             UpdateRecordRefs(component, recordsContainers);
                                                         });
            });
        }

        /// <summary>
        /// Moves the report and parser folder settings of the solution configuration into the settings of the current project definition
        /// </summary>
        [XmlUpdate("SolutionConfigDocument")]
        [XMLUpdateScript("6.1.0.400", "6.1.0.829")]
        [SQLUpdateScript("6.1.0.400", "6.1.0.829")]
        public List<XMLContainer> UpdateProjectSettings(List<XMLContainer> containers)
        {
            // Only the first container is read; any others are returned untouched.
            var config = containers.FirstOrDefault();
            if (config == null)
                return containers;

            var configContainer = new XMLContainer(config.Container);
            var solutionConfigDocument = XmlHelper.LoadXml(configContainer.XML);
            // A missing node yields null here. The null later falls back to "Report\" or
            // "FilesForParser\".
            var reportFolder = solutionConfigDocument.SelectSingleNode("//SolutionConfiguration/ConfigurationSettings/ReportFolder")?.InnerText;
            var parserFolder = solutionConfigDocument.SelectSingleNode("//SolutionConfiguration/ConfigurationSettings/ParsingManager/FileParserRootFolder")
                                                     ?.InnerText;
            // The current project is the definition whose Id equals the storage's Project Id.
            // Without one, nothing is changed.
            var projects = _context.AdminStorage.GetAllDocuments<ProjectDefinition>();
            var currentProject = projects.FirstOrDefault(p => p.Id == _context.AdminStorage.Project?.Id);
            if (currentProject == null)
                return containers;

            // LINQ First throws if no ProjectDefinition container has the current project's
            // ProjectId. Note that it is matched on ProjectId, not on Id.
            var projectDefinitionContainer = new XMLContainer(_context.AdminStorage.GetContainers("ProjectDefinition").First(f => f.Id == currentProject.ProjectId));

            var projectDefinitionDocument = XmlHelper.LoadXml(projectDefinitionContainer.XML);
            // Requires a FileParserRootDirectory element. Its old value is read here before it is
            // overwritten below, so ProjectRootDirectory inherits the previous parser directory.
            var currentRootDirectory = projectDefinitionDocument.SelectSingleNode("//ProjectDefinition/FileParserRootDirectory").InnerText;
            var definitionElement = projectDefinitionDocument.SelectSingleNode("//ProjectDefinition");

            // updateFolder returns true on every path, so the parser directory is always rewritten
            // after the project root.
            if (updateFolder("ProjectRootDirectory", currentRootDirectory, true))
                updateFolder("FileParserRootDirectory", string.IsNullOrWhiteSpace(parserFolder) ? "FilesForParser\\" : parserFolder, false);

            // ReportDirectory is marked relative to the solution path. For example, an empty
            // configured report folder yields Path "Report\" and RelativeToSolutionPath "True".
            updateFolder("ReportDirectory", string.IsNullOrWhiteSpace(reportFolder) ? "Report\\" : reportFolder, true);

            // The edited XML is saved to admin storage, and the in-memory project definition is
            // then synced from the same document.
            projectDefinitionContainer.SetXML(projectDefinitionDocument.OuterXml);
            _context.AdminStorage.SaveDocument(projectDefinitionContainer.Container, new AdministratorUser());
            // All three elements must exist here. updateFolder only rewrites elements that are
            // already present and never creates them.
            currentProject.ProjectRootDirectory = projectDefinitionDocument.SelectSingleNode("//ProjectDefinition/ProjectRootDirectory").InnerText;
            currentProject.FileParserRootDirectory = projectDefinitionDocument.SelectSingleNode("//ProjectDefinition/FileParserRootDirectory").InnerText;
            currentProject.ReportDirectory = projectDefinitionDocument.SelectSingleNode("//ProjectDefinition/ReportDirectory").InnerText;
            // The input list is returned as it is; the changes go to admin storage instead.
            return containers;

            bool updateFolder(string folder, string path, bool isRelative)
            {
                // "//" makes the XPath search the whole document, not only the children of
                // definitionElement.
                var projectRootDirectoryNode = definitionElement.SelectNodes("//" + folder);
                if (projectRootDirectoryNode.Count != 0)
                {
                    var projectRootDirectory = projectRootDirectoryNode[0];
                    // A blank path falls back to "Files\<folder>\". For example, a blank
                    // ProjectRootDirectory becomes "Files\ProjectRootDirectory\".
                    projectRootDirectory.InnerText = !string.IsNullOrWhiteSpace(path) ? path : @"Files" + $@"\{folder}\";
                    definitionElement?.RemoveChild(projectRootDirectory);
                    // The element is moved before the child at index 24. With fewer than 25
                    // children the reference node is null, and InsertBefore then appends the
                    // element at the end.
                    definitionElement?.InsertBefore(projectRootDirectory, definitionElement.ChildNodes[24]);
                }

                // Elements are created by the solution configuration document with its namespace
                // and then imported and appended into the project definition document.
                var projectSetting = solutionConfigDocument.CreateElement("ConfigurationSetting", solutionConfigDocument.NamespaceURI);
                var element1 = solutionConfigDocument.CreateElement("Folder", solutionConfigDocument.NamespaceURI);
                element1.InnerText = folder;
                var element2 = solutionConfigDocument.CreateElement("Path", solutionConfigDocument.NamespaceURI);
                element2.InnerText = !string.IsNullOrWhiteSpace(path) ? path : @"Files" + $@"\{folder}\";
                var element3 = solutionConfigDocument.CreateElement("RelativeToSolutionPath", solutionConfigDocument.NamespaceURI);
                // bool.ToString produces "True" or "False" with a capital first letter.
                element3.InnerText = isRelative.ToString();
                projectSetting.AppendChild(element1);
                projectSetting.AppendChild(element2);
                projectSetting.AppendChild(element3);
                // ImportNode makes a deep copy owned by the project definition document. Appending
                // the foreign node directly would throw. A Settings child must exist under the
                // root.
                projectDefinitionDocument.DocumentElement["Settings"].AppendChild(projectDefinitionDocument.ImportNode(projectSetting, true));
                return true;
            }
        }

        #endregion Methods
    }

    #endregion XmlUpdateScript
}
