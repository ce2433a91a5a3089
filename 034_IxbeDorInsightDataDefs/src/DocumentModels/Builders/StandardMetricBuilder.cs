/*
 * Prepares a StandardMetric for storage. Its references come from the DB mapping builder. Before
 * the outer document is inserted, every deploy-source holder in the metric's mapping join tree is
 * pointed at the solution configuration's data source. The ids of the metric's value and weight
 * dimensions are also cached on the metric.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    internal class StandardMetricBuilder : DocumentBuilderBase<StandardMetric>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(StandardMetric document, IDocumentStorage storage)
        {
            DBMappingDocumentBuilder dBMappingDocumentBuilder = new DBMappingDocumentBuilder();
            foreach (DocumentReferenceInfo reference in dBMappingDocumentBuilder.GetReference(document, storage))
            {
                yield return reference;
            }
        }

        public const string MetricPoolPart = "Metric Pool";
        protected override void InternalInsertOuterDocument(List<IIdentifiable> documents, StandardMetric standardMetric, IDocumentStorage storage)
        {
            base.InternalInsertOuterDocument(documents, standardMetric, storage);
            // Lazy defers loading the solution configuration until the first holder is assigned,
            // so it is loaded at most once and only when the tree has a holder.
            Lazy<DataSource> instance = new Lazy<DataSource>(() => storage.LoadOrCreateDocument<Configuration.SolutionConfiguration>().DataSource.Document);
            // TreeAsEnumerable walks the root sources and, through JoinedSources, their joined
            // sources, so nested joins are reached as well as the roots.
            foreach (IDeploySourceHolder deploySourceHolder in (from s in standardMetric.DBMapping.RootSources.TreeAsEnumerable((DBMappingSourceBase s) => s.JoinedSources)
                                                     where s is IDeploySourceHolder
                                                     select s).OfType<IDeploySourceHolder>())
            {
                deploySourceHolder.DeploySource = instance.Value;
            }
            // SingleOrDefault gives null when no dimension has this purpose, which leaves the id
            // null. It throws if two dimensions share the purpose. The weight lookup below follows
            // the same rule.
            DimensionItem valueDimension = standardMetric.Dimensions.SingleOrDefault((DimensionItem d) => d.Purpose == DimensionPurpose.Value);
            standardMetric.ValueDimensionId = ((valueDimension != null) ? valueDimension.Id : null);
            DimensionItem weightDimension = standardMetric.Dimensions.SingleOrDefault((DimensionItem d) => d.Purpose == DimensionPurpose.Weight);
            standardMetric.WeightDimensionId = ((weightDimension != null) ? weightDimension.Id : null);
        }

        protected override List<DocumentAttribute> InternalGetAttributes(StandardMetric document)
        {
            // Standard metrics add no searchable attributes, so the list is always empty.
            return new List<DocumentAttribute>();
        }
    }
}
