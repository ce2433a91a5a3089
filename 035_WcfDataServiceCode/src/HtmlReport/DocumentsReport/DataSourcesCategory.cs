/*
 * Builds the "Data Sources" report category with one document per data source in the project's
 * work storage. Each document lists the description, the database type, the provider and the
 * connection's text form, followed by where the data source is used.
 */
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
    internal class DataSourcesCategory : IReportCategory
    {
        /// <summary>
        /// Row captions shared by the rows written for each data source.
        /// </summary>
        private const string TypeItemName = "Type";
        private const string ProviderItemName = "Provider";
        private const string ConnectionStringItemName = "Data Source";

        public string Category
        {
            get { return "Data Sources"; }
        }

        public IEnumerable<ReportInsightDocument> GetDocuments(Session session, ProjectStorageHolder project)
        {
            var items = new List<ReportInsightDocument>();
            foreach (DataSource dataSource in project.Work.GetAllDocuments<DataSource>())
            {
                var documentItem = ReportInsightDocument.CreateReportDocument(dataSource);

                // The document is added to the result before it is filled. A data source that
                // fails partway still appears, holding the rows written so far and the error.
                items.Add(documentItem);

                try
                {
                    documentItem.Add("Description", dataSource.DocumentDescription);
                    // Without a connection, the type, provider and data-source rows each show
                    // "Undefined" instead of throwing.
                    documentItem.Add(TypeItemName, dataSource.Connection != null ? dataSource.Connection.DatabaseTypeName : "Undefined");
                    documentItem.Add(ProviderItemName, dataSource.Connection != null ? dataSource.Connection.ProviderName : "Undefined");
                    documentItem.Add(ConnectionStringItemName, dataSource.Connection != null
                                                                ? dataSource.Connection.ToString(true)
                                                                : "Undefined");

                    // Usages come last, so a failure here leaves all the connection rows already
                    // in place.
                    DocumentationHelper.AddUsages(documentItem, session, project, dataSource);
                }
                catch (System.Exception ex)
                {
                    documentItem.AddError(ex);
                }

            }

            return items.AsEnumerable();
        }
    }
}
