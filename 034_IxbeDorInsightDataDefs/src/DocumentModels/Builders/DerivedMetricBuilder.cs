/*
 * Supplies the builder behaviour for derived metrics: it lists the translation tables, filters and
 * statement targets a metric refers to, adds the metric kind to the base attributes, and pushes
 * dimension changes on to the derived metrics that depend on it. Each dependent is edited as a
 * deep clone, and the storage's save check then runs on that clone. All table updates are gathered
 * into one response.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    internal class DerivedMetricBuilder : DocumentBuilderBase<DerivedMetric>
    {
        /// <summary>
        /// For each dimension the translation-table reference comes before the filter reference;
        /// references found in the definition and time statements follow.
        /// </summary>
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference([NotNull] DerivedMetric metric, IDocumentStorage storage)
        {
            foreach (var dim in metric.Dimensions)
            {
                if (dim.TranslationTable != null) yield return new DimensionTTReferenceInfo(dim.TranslationTable, dim);
                if (dim.Filter != null) yield return new DimensionFilterReferenceInfo(dim.Filter, dim);
            }

            // Union drops references that compare equal under their Equals, so a repeated
            // reference is yielded once.
            foreach (var r in DocumentReferenceStatementVisitor.AcceptStatement(metric.Statement, "Metric definition").Union(DocumentReferenceStatementVisitor.AcceptStatement(metric.TimeStatement, "Time statement")))
            {
               yield return r;
            }
        }

        protected override List<DocumentAttribute> InternalGetAttributes(DerivedMetric metric)
        {
            var attributes = base.InternalGetAttributes(metric);
            attributes.Add(new DocumentAttribute("KPI Kind", metric.MetricKind.ToString(), ""));
            return attributes;
        }

        public override CheckResponse CreateUpdates(IIdentifiable newDocument, IIdentifiable oldDocument,
                                                    ConnectionInformation connection, LocaleCollection supportedLocales, IDocumentStorage storage, CheckDocumentAdditionParameters cdap)
        {
            var response = new CheckResponse();
            var newMetric = newDocument as DerivedMetric;
            var oldMetric = oldDocument as DerivedMetric;
            // With no old version there is nothing to compare, so the response comes back empty.
            if (oldMetric != null)
            {
                var changedDimensionInformation = BuilderUtils.CollectModifiedDimension(cdap, newMetric, oldMetric);
                if (changedDimensionInformation.Count > 0)
                {
                    // Only dependents that are themselves derived metrics are updated here; other
                    // dependent document types are skipped.
                    var dependedDocuments = storage.GetDependedDocument(newDocument).FindAll(identifiable => identifiable is DerivedMetric).Cast<DerivedMetric>();
                    foreach (var curDoc in dependedDocuments)
                    {
                        // Changes go to a deep clone, so curDoc keeps its current state and serves
                        // as the default history document below.
                        var clonedDoc = CloneUtils.DeepClone(curDoc);
                        var addedList = curDoc.Dimensions.Cast<MetricDimensionItem>().ToList().FindAll(
                            item => item.Purpose == DimensionPurpose.Dimension && item.Inherited);
                        // One Change entry per dependent metric gathers the column changes; it is
                        // added to the response even when no inherited dimension matched and it
                        // has no child items.
                        var updateColumn = new UpdateItem(curDoc.Name, EDatabaseUpdateOperation.Change, EDatabaseItem.Property);
                        foreach (var metricDimensionItem in addedList)
                        {
                            var dimensionItem = curDoc.Dimensions[metricDimensionItem.Id];
                            if (curDoc.Dimensions.Contains(metricDimensionItem.Id) &&
                                changedDimensionInformation.ContainsKey(dimensionItem.Id))
                            {
                                var information = changedDimensionInformation[dimensionItem.Id];
                                // The First part of the changed-dimension entry supplies the child
                                // updates, and the whole entry then rewrites that dimension's
                                // properties on the clone.
                                updateColumn.ChildItems.AddRange(information.First);
                                BuilderUtils.ChangeDimensionProperties(clonedDoc, metricDimensionItem, information);
                            }
                        }
                        var tableUpdater = new TableUpdater(curDoc.Id, curDoc.Name);
                        tableUpdater.Updates.Add(updateColumn);
                        response.SetTableUpdates(tableUpdater);
                        var historyDocument = curDoc;

                        // If the caller passed an earlier version of this dependent metric, that
                        // version becomes the old document for the check instead of the current
                        // one.
                        if (cdap.ChangeDimensionIdOldDocuments != null && cdap.ChangeDimensionIdOldDocuments.ContainsKey(curDoc.Id) && cdap.ChangeDimensionIdOldDocuments[curDoc.Id] is DerivedMetric)
                        {
                            historyDocument = cdap.ChangeDimensionIdOldDocuments[curDoc.Id] as DerivedMetric;
                        }

                        cdap.OldDoc = historyDocument;
                        // cdap is shared by all iterations, so OldDoc is overwritten each time,
                        // while the index-name list is fetched from the connection only once and
                        // reused.
                        cdap.IndexCollection = cdap.IndexCollection ?? ConnectionManager.GetAllIndexName(connection);
                        cdap.Information = connection;
                        // The save check runs on the modified clone with the prepared cdap, and
                        // each table update it returns is merged into the same response.
                        var updates = storage.CheckDocumentBeforeSave(clonedDoc, cdap);
                        updates.Updates.ForEach(response.SetTableUpdates);
                    }
                }
            }
            return response;
        }
    }
}
