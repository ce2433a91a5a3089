/*
 * Builds the "Translation Tables" report category with one document per translation table in the
 * project's work storage. Each document lists the table's settings, database mapping and
 * attributes. For static tables it also lists the stored elements, loaded through the service's
 * document provider. Usages come last. A failing table keeps its partial document with the error
 * attached, and the remaining tables are still processed.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.TranslationTables;
using IxbeDor.Insight.InsightDataBaseManager;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
    internal class TranslationTablesCategory : IReportCategory
    {
        public string CategoryName
        {
            get { return "Translation Tables"; }
        }

        public IEnumerable<ReportInsightDocument> GetDocuments(Session session, ProjectStorageHolder project)
        {
            var items = new List<ReportInsightDocument>();

            foreach (TranslationTable translationTable in project.Work.GetAllDocuments<TranslationTable>())
            {
                var documentItem = ReportInsightDocument.CreateReportDocument(translationTable);

                // Added before filling, so a table whose rows throw still appears in the report,
                // carrying its error.
                items.Add(documentItem);

                try
                {
                    documentItem.Add("Description", translationTable.DocumentDescription);

                    documentItem.Add("Order by", translationTable.OrderByField);
                    documentItem.AddBooleanValue("Show all values", translationTable.ShowAllValues);
                    documentItem.AddBooleanValue("Incomplete", translationTable.Incomplete);
                    documentItem.AddBooleanValue("Localizable", translationTable.IsLocalizable);

                    DocumentationHelper.AddMappingInfoWithQueries(documentItem, translationTable.DBMapping);

                    // The table's dimensions are listed under the caption "Attributes".
                    DocumentationHelper.AddDimensions(documentItem, session, project, translationTable, "Attributes");

                    // Elements are loaded only for static tables; other kinds get no "Elements"
                    // row.
                    if (translationTable.TableKind == ETranslationTableKind.Static)
                    {
                        AddStaticElements(documentItem, session, project, translationTable);
                    }

                    DocumentationHelper.AddUsages(documentItem, session, project, translationTable);
                }
                catch (System.Exception ex)
                {
                    documentItem.AddError(ex);
                }
            }

            return items.AsEnumerable();
        }

        private static void AddStaticElements(ReportInsightDocument document, Session session, ProjectStorageHolder project, TranslationTable translationTable)
        {
            // The token ties the element load to the current session and project.
            var token = new ComponentToken(session.Id, project.Project.ProjectId);

            // The table itself is the dimension to load, identified by its id and name.
            var dimensionId = new Identifier(translationTable.Id, translationTable.Name);

            var elementsDocument = document.Add("Elements", string.Empty);

            // The foreach casts each loaded item to TranslationTableElement, so an item of another
            // type throws InvalidCastException. The try block in GetDocuments records that as an
            // error on the table's document.
            foreach (TranslationTableElement ttElement in ServiceProvider.Instance.DocumentProvider.LoadDimension(token, dimensionId, (IDbTransaction)null, (string)null))
            {
                // Each element becomes one child row under "Elements". For example, item id 5
                // named North gives "5: North".
                elementsDocument.AddChild(new ReportDocumentItem(
                    string.Format("{0}: {1}", ttElement.ItemId, ttElement.Name), string.Empty, null, null));
            }
        }
    }
}
