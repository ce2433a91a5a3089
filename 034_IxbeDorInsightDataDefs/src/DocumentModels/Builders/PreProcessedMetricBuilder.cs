/*
 * Handles the lifecycle hooks for a pre-processed metric that is built on a base document.
 * Reference collection reports the base document, each dimension's translation table and filter,
 * and the references found in the metric and time statements. Before insertion the metric's
 * dimensions are reconciled with the base document's items. After saving, a record base is updated
 * so that each matching non-virtual dimension is marked as a category field. The attributes add
 * the metric kind and the pre-aggregation table names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    class PreProcessedMetricBuilder : DocumentBuilderBase<PreProcessedMetric>
    {
        /// <summary>
        /// Runs as an iterator, so nothing is computed until the caller enumerates; metric is
        /// dereferenced directly and must not be null.
        /// </summary>
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference([NotNull] PreProcessedMetric metric, IDocumentStorage storage)
        {
            if (metric.BasedOnDocument != null)
            {
                yield return new DocumentReferenceInfo(metric.BasedOnDocument) {DocumentPart = "Based on document"};
            }
            foreach (DimensionItem item in metric.Dimensions)
            {
                if (item.TranslationTable != null)
                {
                    yield return new DimensionTTReferenceInfo(item.TranslationTable, item);
                }
            
                if (item.Filter != null)
                {
                    yield return new DimensionFilterReferenceInfo(item.Filter, item);
                }
            }

            // Union merges the two statement walks and drops duplicate references across both of
            // them.
            foreach (var info in DocumentReferenceStatementVisitor.AcceptStatement(metric.Statement, "Metric definition", null).
                Union(DocumentReferenceStatementVisitor.AcceptStatement(metric.TimeStatement, "Time statement", null)))
                yield return info;
        }

        /// <summary>
        /// Casts the base document to IDimensionItemsHolder, so the base reference and its loaded
        /// document must be present.
        /// </summary>
        protected override void InternalInsertOuterDocument(List<IIdentifiable> documents, PreProcessedMetric metric, IDocumentStorage storage)
        {
            IDimensionItemsHolder dimensionItemsHolder = (IDimensionItemsHolder)metric.BasedOnDocument.Document;

            // Non-virtual dimensions missing from the base are gathered into an array first,
            // because removing from Dimensions while enumerating it would invalidate the
            // enumeration; virtual dimensions are kept even without a base counterpart.
            MetricDimensionItem[] dimensions = metric.Dimensions.OfType<MetricDimensionItem>().Where(d => !dimensionItemsHolder.Items.Contains(d.Id) && !d.IsVirtual).ToArray();
            foreach (MetricDimensionItem dimension in dimensions)
            {
                metric.Dimensions.Remove(dimension);
            }

            var joinedBaseAndMetricDimension = from metricDimension in metric.Dimensions.OfType<MetricDimensionItem>()
                join baseDimension in dimensionItemsHolder.Items
                    on metricDimension.Id equals baseDimension.Id
                select new {MetricDimension = metricDimension, BaseDimension = baseDimension};
            // Type always follows the base dimension; the other five properties are refreshed only
            // for inherited dimensions, so a non-inherited dimension keeps its own names, tables,
            // filter and editability.
            foreach (var entry in joinedBaseAndMetricDimension)
            {
                entry.MetricDimension.Type = entry.BaseDimension.Type;
                if (entry.MetricDimension.Inherited)
                {
                    entry.MetricDimension.DisplayName = entry.BaseDimension.DisplayName;
                    entry.MetricDimension.DBName = entry.BaseDimension.DBName;
                    entry.MetricDimension.TranslationTable = entry.BaseDimension.TranslationTable;
                    entry.MetricDimension.Filter = entry.BaseDimension.Filter;
                    entry.MetricDimension.IsEditable = entry.BaseDimension.IsEditable;
                }
            }
        }

        /// <summary>
        /// Adds one TableName attribute per pre-aggregated dimension that has an MPAT table name;
        /// every dimension is treated as a MetricDimensionItem here.
        /// </summary>
        protected override List<DocumentAttribute> InternalGetAttributes(PreProcessedMetric metric)
        {
            var res = base.InternalGetAttributes(metric);
            res.Add(new DocumentAttribute("KPI Kind", metric.MetricKind.ToString(), ""));

            res.AddRange(metric.Dimensions
                               .Where(item => ((MetricDimensionItem)item).PreAggregate)
                               .Select(item => new { di = item, mpatTable = ((MetricDimensionItem)item).MPATDBName })
                               .Where(a => a.mpatTable != null)
                               .Select(a => new DocumentAttribute("TableName", a.mpatTable, null)));
            return res;
        }

        protected override void InternalAfterSave(PreProcessedMetric document, IDocumentStorage storage, User user)
        {
            // Only a base that is a record reference is updated; other kinds of base document
            // leave nothing to do.
            if (document.BasedOnDocument is DocumentReference<RecordDocument> basedOnRecordReference)
            {
                RecordDocument doc = storage.LoadDocument<RecordDocument>(basedOnRecordReference.Id,
                    basedOnRecordReference.Name);
                {
                    bool needToSave = false;
                    foreach (MetricDimensionItem gen in document.Dimensions)
                    {
                        if (gen.IsVirtual) continue;

                        DimensionItem recDimItem;
                        // Dimensions missing from the record, and record items already flagged,
                        // cause no change.
                        if (doc.Items.TryGetItem(gen.Id, out recDimItem) && !recDimItem.CategoryField)
                        {
                            recDimItem.CategoryField = true;
                            needToSave = true;
                        }
                    }

                    // The record is saved once, and only if at least one flag was set, so nothing
                    // is written when nothing changed.
                    if (needToSave)
                    {
                        storage.SaveDocument(doc, user);
                    }
                }
            }
        }
    }
}
