/*
 * Describes a view holder component by the names of the views it shows or by its URL, and in every
 * case follows with its incoming actions.
 */
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;
using WcfDataService.Code.HtmlReport.DocumentsReport;

namespace WcfDataService.Code.HtmlReport.ComponentDocumentationConverters
{
    static class ViewHolderConverter
    {
        public static void FillViewHolderReportDocument(ReportInsightDocument document, ViewHolder viewHolder, Session session, ProjectStorageHolder project)
        {
            // View and dashboard content list each view name as a child item with an empty value.
            // Content types other than these and Url write nothing here.
            switch (viewHolder.ViewHolderContent)
            {
                case EViewHolderContent.View:
                case EViewHolderContent.Dashboard:
                    var viewsDocument = document.Add("components.views", string.Empty);
                    foreach (var viewItem in viewHolder.Views)
                    {
                        viewsDocument.AddChild(new ReportDocumentItem(viewItem.View.ViewName, string.Empty, null));
                    }

                    break;
                case EViewHolderContent.Url:
                    document.Add("components.url", viewHolder.Url);
                    break;
            }

            ActionsConverter.FillIncomingActionsReport(document, viewHolder, session, project);
        }
    }
}
