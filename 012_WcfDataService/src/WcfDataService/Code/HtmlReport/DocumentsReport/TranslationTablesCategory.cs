/*
 * Supplies the translation-tables category of the report: one document per translation table in
 * the project's work storage. Each holds the description, ordering field, three boolean settings,
 * mapping with queries, attributes, static elements for static tables, and usages. Unlike the
 * records and process-metrics categories, it builds all documents eagerly into a list before
 * returning.
 */
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.TranslationTables;
using IxbeDor.Insight.InsightDataBaseManager;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
    internal class TranslationTablesCategory : IReportCategory
    {
        public string Category => "strings.searchItems.translationTables";
        public IEnumerable<ReportInsightDocument> GetDocuments(Session session, ProjectStorageHolder project)
        {
            var documents = new List<ReportInsightDocument>();

            foreach (var table in project.Work.GetAllDocuments<TranslationTable>())
            {
                var document = ReportInsightDocument.CreateReportDocument(table);
                // The document joins the list before it is filled. A table whose filling throws
                // still appears, with its error entry after whatever was written before the
                // failure.
                documents.Add(document);
                try
                {
                    document.Add("description", table.DocumentDescription);
                    document.Add("strings.propertyGridProxy.translationTableProxy.orderBy", table.OrderByField);
                    document.AddBooleanValue("strings.propertyGridProxy.translationTableProxy.showAllValues", table.ShowAllValues);
                    document.AddBooleanValue("strings.propertyGridProxy.translationTableProxy.incomplete", table.Incomplete);
                    document.AddBooleanValue("strings.propertyGridProxy.translationTableProxy.localizable", table.IsLocalizable);
                    DocumentationHelper.AddMappingInfoWithQueries(document, table.DBMapping);
                    DocumentationHelper.AddDimensions(document, session, project, table, "attributes");
                    // Only static tables list their elements. Other kinds go straight on to
                    // usages.
                    if (table.TableKind == ETranslationTableKind.Static)
                    {
                        AddStaticElements(document, session, project, table);
                    }
                    DocumentationHelper.AddUsages(document, session, project, table);
                }
                catch (System.Exception e)
                {
                    document.AddError(e);
                }
            }

            return documents.AsEnumerable();
        }

        private static void AddStaticElements(ReportInsightDocument document, Session session, ProjectStorageHolder project, TranslationTable translationTable)
        {
            // One parent item holds a child per element. Its empty value does not hide it while it
            // has children, but a static table with no elements ends up writing no elements item
            // at all.
            var elementsItem = document.Add("translationTableElements", string.Empty);
            foreach (var element in translationTable.StaticElements)
            {
                // Each child is labelled id then name. An element with ItemId 3 and name "North"
                // becomes "3: North", with an empty value.
                elementsItem.AddChild(new ReportDocumentItem($"{element.ItemId}: {element.Name}", string.Empty));
            }
        }
    }
}
