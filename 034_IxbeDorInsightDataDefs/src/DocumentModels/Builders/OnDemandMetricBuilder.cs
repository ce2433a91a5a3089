/*
 * Provides references, attributes and insert-time adjustments for on-demand metrics. References
 * come entirely from the DB mapping builder. Attributes are the base list plus the metric kind.
 * When the outer document is inserted, every deploy source holder among the mapping's sources is
 * pointed at the solution's data source, and mapped column types are copied onto the dimensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    class OnDemandMetricBuilder : DocumentBuilderBase<OnDemandMetric>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(OnDemandMetric document, IDocumentStorage storage)
        {
            var builder = new DBMappingDocumentBuilder();
            return builder.GetReference(document, storage);
        }

        protected override List<DocumentAttribute> InternalGetAttributes(OnDemandMetric metric)
        {
            var attributes = base.InternalGetAttributes(metric);
            attributes.Add(new DocumentAttribute("KPI Kind", metric.MetricKind.ToString(), ""));
            return attributes;
        }

        protected override void InternalInsertOuterDocument(List<IIdentifiable> documents, OnDemandMetric currentDocument, IDocumentStorage storage)
        {
            base.InternalInsertOuterDocument(documents, currentDocument, storage);

            // The solution configuration is loaded, or created, only if at least one deploy source
            // holder is found, and then only once.
            var lazyDomain =
                new Lazy<DataSource>(
                    () => storage.LoadOrCreateDocument<SolutionConfiguration>().DataSource.Document);

            foreach (var deploySourceHolder in currentDocument.DBMapping.RootSources.TreeAsEnumerable(s => s.JoinedSources).OfType<IDeploySourceHolder>())
            {
                deploySourceHolder.DeploySource = lazyDomain.Value;
            }

            // Predefined dimensions are skipped. For the others, only the first mapped element is
            // used, and a dimension without a mapping keeps its current type.
            foreach (DimensionItem dimension in currentDocument.Dimensions.Where(d => !OnDemandMetric.IsPredefinedDimension(d)))
            {
                var mapping = currentDocument.DBMapping.FindMappedElement(dimension).FirstOrDefault();
                if (mapping != null)
                {
                    dimension.Type = mapping.Item1.Type.Value;
                }
            }
        }
    }
}
