/*
 * Gathers every user-visible string in a project's working documents that may need translation,
 * returning them as one deduplicated set. GetDocumentsKeys visits each document category in turn
 * and passes a single shared HashSet to a per-kind helper. Generic documents contribute their name
 * plus any dimension item display names. Specific kinds add more: geo layer names, process step
 * titles, metric series captions, localizable constant values, and string cells of static
 * translation tables. Duplicates across documents collapse because every helper adds into the same
 * set.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataDefs.TranslationTables;
using System.Collections.Generic;
using System.Linq;
using RecordDocument = IxbeDor.Insight.DataDefs.DocumentModels.RecordDocument;

namespace WcfDataService.Code
{
    public class DocumentsLocalizationHelper
    {
        /// <summary>
        /// Each source is read from project.Work and all results go into one set, so the visiting
        /// order only affects insertion order, not the content returned.
        /// </summary>
        public static HashSet<string> GetDocumentsKeys(ProjectStorageHolder project)
        {
            var keys = new HashSet<string>();
            DocumentsHelper.Folders(project.Work)
               .ForEach(folder => ProcessDocument(folder, keys));
            DocumentsHelper.OlapContainers(project.Work)
               .ForEach(olapContainer => ProcessDocument(olapContainer, keys));
            DocumentsHelper.Metrics(project.Work)
                .ForEach(metric => ProcessDocument(metric, keys));
            DocumentsHelper.Records(project.Work)
                .ForEach(record => ProcessDocument(record, keys));
            DocumentsHelper.TranslationTables(project.Work)
                .ForEach(tt => ProcessTranslationTable(tt, keys));
            DocumentsHelper.Processes(project.Work)
                .ForEach(process => ProcessProcesses(process, keys));
            DocumentsHelper.Constants(project.Work)
                .ForEach(process => ProcessConstant(process, keys));
            DocumentsHelper.MetricGroups(project.Work)
                .ForEach(metricGroup => ProcessMetricGroup(metricGroup, keys));
            DocumentsHelper.Alerts(project.Work)
                .ForEach(alert => ProcessDocument(alert, keys));
            DocumentsHelper.Reports(project.Work)
                .ForEach(report => ProcessDocument(report, keys));
            DocumentsHelper.FilterPeerGroups(project.Work)
                .ForEach(filterPerGroup => ProcessDocument(filterPerGroup, keys));
            // Because the static type here is GeoDatabaseDocument, overload resolution picks the
            // geo-specific ProcessDocument, which also adds layer names, rather than the
            // IIdentifiable one.
            project.Work.GetAllDocuments<GeoDatabaseDocument>()
                .ForEach(geoDoc => ProcessDocument(geoDoc, keys));
            project.Work.GetAllDocuments<ProcessFilterDefinition>()
                .ForEach(processFilterDefinition => AddProcessFilterDefinition(processFilterDefinition, keys));
            return keys;
        }

        /// <summary>
        /// Adds the table's own name unconditionally. Cell values are only added for tables that
        /// are both localizable and static, and only from string-typed columns.
        /// </summary>
        private static void ProcessTranslationTable(TranslationTable translationTable, HashSet<string> keys)
        {
            ProcessDocument(translationTable, keys);
            if (translationTable.IsLocalizable && translationTable.TableKind == ETranslationTableKind.Static)
            {
                foreach (var item in translationTable.Items)
                {
                    // The column whose id is the literal "Item Id" is excluded, so its values
                    // never become keys even when it is string-typed.
                    if (item.Id != "Item Id")
                    {
                        if (item.Type == ETypeKind.String)
                        {
                            // For each qualifying column every static row is scanned. Rows lacking
                            // a value for that column are skipped by TryGetValue.
                            foreach (TranslationTableElement elem in translationTable.StaticElements)
                            {
                                if (elem.TryGetValue(item.Id, out var value))
                                {
                                    // The direct cast assumes the column's declared String type
                                    // matches what the row actually stores.
                                    string s = (string)value;

                                    // Null and empty cell values are dropped, so blank cells
                                    // contribute no key.
                                    if (!string.IsNullOrEmpty(s))
                                    {
                                        keys.Add(s);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A non-localizable constant contributes nothing at all, not even its name.
        /// </summary>
        private static void ProcessConstant(ConstantDocument constant, HashSet<string> keys)
        {
            if (constant.IsLocalizable)
            {
                keys.Add(constant.Value);
            }
        }

        private static void ProcessDocument(GeoDatabaseDocument document, HashSet<string> keys)
        {
            keys.Add(document.Name);
            keys.UnionWith(document.GeoLayers.Select(gl => gl.Name));
        }

        /// <summary>
        /// Every document adds its name. Holders of dimension items also add each item's display
        /// name.
        /// </summary>
        private static void ProcessDocument(IIdentifiable document, HashSet<string> keys)
        {
            keys.Add(document.Name);
            if (document is IDimensionItemsHolder itemsHolder)
            {
                foreach (var item in itemsHolder.Items)
                {
                    keys.Add(item.DisplayName);
                }
            }
        }

        /// <summary>
        /// Adds the process's name and dimension items via the generic path, then the title or
        /// event text of every step.
        /// </summary>
        private static void ProcessProcesses(Process process, HashSet<string> keys)
        {
            ProcessDocument(process, keys);
            foreach (ProcessStep step in process.Steps)
            {
                keys.Add(step.TitleOrEvent);
            }
        }

        /// <summary>
        /// Each metric series in the group contributes its appearance caption alongside the group's
        /// own name.
        /// </summary>
        private static void ProcessMetricGroup(MetricGroupDocument metricGroup, HashSet<string> keys)
        {
            ProcessDocument(metricGroup, keys);
            foreach (MetricSeries metric in metricGroup.Metrics)
            {
                keys.Add(metric.Appearance.Caption);
            }
        }

        /// <summary>
        /// The literal strings "Yes" and "No" are added for each definition, but the set keeps only
        /// one copy however many definitions exist.
        /// </summary>
        private static void AddProcessFilterDefinition(
            ProcessFilterDefinition processFilterDefinition,
            HashSet<string> keys)
        {
            ProcessDocument(processFilterDefinition, keys);
            keys.Add("Yes");
            keys.Add("No");
        }
    }
}
