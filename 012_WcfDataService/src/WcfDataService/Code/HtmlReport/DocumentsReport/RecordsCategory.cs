/*
 * Supplies the records category of the report: one document per record document in the project's
 * work storage. Each holds the description, storage settings, mapping with queries, fields and
 * usages. An exception while filling a document is added to it as an error entry, and entries
 * written before the failure stay in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;

// ReSharper disable once CheckNamespace
namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
    internal class RecordsCategory : IReportCategory
    {
        public string Category => "strings.searchItems.records";

        public IEnumerable<ReportInsightDocument> GetDocuments(Session session, ProjectStorageHolder project)
        {
            // Built lazily by Select: enumerating the result twice builds every document twice.
            return project.Work.GetAllDocuments<RecordDocument>().Select(record => CreateDocument(record, session, project));
        }

        private ReportInsightDocument CreateDocument(RecordDocument record, Session session, ProjectStorageHolder project)
        {
            var recordDocument = ReportInsightDocument.CreateReportDocument(record);
            try
            {
                recordDocument.Add("description", record.DocumentDescription);
                DocumentationHelper.AddStorageSettings(recordDocument, record.StorageSettings, false);
                DocumentationHelper.AddMappingInfoWithQueries(recordDocument, record.DBMapping);
                DocumentationHelper.AddDimensions(recordDocument, session, project, record, "fields");
                DocumentationHelper.AddUsages(recordDocument, session, project, record);
            }
            catch (Exception e)
            {
                recordDocument.AddError(e);
            }
            return recordDocument;
        }
    }
}
