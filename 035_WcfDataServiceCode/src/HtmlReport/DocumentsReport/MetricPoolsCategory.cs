/*
 * Builds the "Metric pool" section of the documents report: GetDocuments maps every MetricPool in
 * the project's storage to a ReportInsightDocument through CreateDocument. Each document lists the
 * pool's description, storage settings, the mapping it is based on, its query and dimensions, then
 * one child per generated metric, then usages. The Select is deferred, so documents are built only
 * when the result is enumerated, and again on each enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
    internal class MetricPoolsCategory : IReportCategory
    {
        public string CategoryName
        {
            get { return "Metric pool"; }
        }

        /// <summary>
        /// An exception in any section is recorded on this pool's document and skips the remaining
        /// sections; other pools are unaffected.
        /// </summary>
        private ReportInsightDocument CreateDocument(MetricPool metricPool, Session session, ProjectStorageHolder project)
        {
            ReportInsightDocument document = ReportInsightDocument.CreateReportDocument(metricPool);
            try
            {
                document.Add("Description", metricPool.DocumentDescription);
                DocumentationHelper.AddStorageSettings(document, metricPool.Template.StorageSettings, true);
                DocumentationHelper.AddBasedOnInfo(document, metricPool.Template.DBMapping);
                AddQuery(document, session, project, metricPool);
                DocumentationHelper.AddDimensions(document, session, project, metricPool.Template, 
                    "Dimensions", metricPool);
                AddMetrics(document, session, project, metricPool);
                DocumentationHelper.AddUsages(document, session, project, metricPool);
            }
            catch (Exception e)
            {
                document.AddError(e);
            }
            return document;
        }

        private static void AddQuery(ReportInsightDocument document, Session session, ProjectStorageHolder project, MetricPool metricPool)
        {
            // Pools that don't store data to a database get no query entry.
            if (metricPool.Template.StoreDataToDatabase)
            {
                // Query parts saved in the mapping are used when present; only when there are none
                // is a query generated by the document provider, with a token built from the
                // session id and project id.
                if (metricPool.Template.DBMapping.QueryDescription.PartDescriptions.Count > 0)
                {
                    DocumentationHelper.AddQueries(document, metricPool.Template.DBMapping.QueryDescription);
                }
                else
                {
                    try
                    {
                        DocumentationHelper.AddQueries(document, ServiceProvider.Instance.DocumentProvider.GenerateQueryForDocument(
                        new ComponentToken(session.Id, project.Project.ProjectId), metricPool));
                    }
                    catch (Exception e)
                    {
                        // A failure to generate the query is recorded under 'Query' and, unlike
                        // other failures, doesn't stop the remaining sections.
                        document.AddError(e, "Query");
                    }
                    
                }
            }
        }

        private void AddMetrics(ReportInsightDocument document, Session session, ProjectStorageHolder project, MetricPool metricPool)
        {
            // Metrics are listed in name order of their references, each loaded by id from the
            // project's work storage.
            foreach (DocumentReference<StandardMetric> reference in metricPool.GeneratedMetrics.OrderBy(reference=>reference.Name))
            {
                StandardMetric metric = DocumentsHelper.LoadDocumentOrNull<StandardMetric>(project.Work, reference.Id);
                ReportInsightDocument metricItem = ReportInsightDocument.CreateReportDocument(metric);
                document.Items.Add(metricItem);
                // SingleOrDefault throws when a metric has more than one Measure dimension, and
                // CreateDocument records that as an error; with none, or one not of type
                // MetricDimensionItem, dimension is null and the source and format entries are
                // skipped.
                MetricDimensionItem dimension = 
                    metric.Dimensions.SingleOrDefault(item => item.Purpose == DimensionPurpose.Measure) as MetricDimensionItem;
                if (dimension != null)
                {
                    // Only the first mapped element found for the measure is shown.
                    Tuple<IDBField, IDBTable, DBMappingSourceBase> mappedElement = metric.DBMapping.FindMappedElement(dimension).FirstOrDefault();
                    if (mappedElement != null)
                    {
                        metricItem.Items.AddRange(DocumentationHelper.GetSourceItemAttributes(mappedElement,false));
                        // The expression snapshot is added only for a derived field that has a
                        // transformation expression.
                        if (mappedElement.Item1 is DerivedField && (((DerivedField)mappedElement.Item1).TransformationExpression != null))
                        {
                            DocumentationHelper.AddDerivedFieldSnapshot(metricItem, session, project, metricPool, mappedElement, "Expression");
                        }
                    }
                    if (metric.ResultFormat != null)
                    {
                        metricItem.Add("Format", metric.ResultFormat.Name);
                    }
                }
                // Usages are added for every metric, whether or not it has a measure dimension.
                DocumentationHelper.AddUsages(metricItem, session, project, metric);
            }
        }

        public IEnumerable<ReportInsightDocument> GetDocuments(Session session, ProjectStorageHolder project)
        {
            return project.Work.GetAllDocuments<MetricPool>().Select(metricPool => CreateDocument(metricPool, session, project));
        }
    }
}
