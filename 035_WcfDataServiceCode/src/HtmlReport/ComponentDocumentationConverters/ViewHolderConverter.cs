/*
 * Documents a view holder component. It adds its URL or the names of the views it can show,
 * depending on its content type, then appends the incoming-action rows.
 */
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;

using WcfDataService.Code.HtmlReport.DocumentsReport;

namespace WcfDataService.Code.HtmlReport.ComponentDocumentationConverters
{
    internal static class ViewHolderConverter
    {
        public static void FillViewHolderReportDocument(ReportInsightDocument document, ViewHolder viewHolder, Session session, ProjectStorageHolder project)
        {
            switch (viewHolder.ViewHolderContent)
            {
                case EViewHolderContent.Url:
                    document.Add("URL", viewHolder.Url);
                    break;

                // Single and switch view holders share this branch. Each lists its views as
                // children under a "Views" heading with an empty value.
                case EViewHolderContent.SingleView:
                case EViewHolderContent.SwitchView:
                    ReportDocumentItem viewsCategory = document.Add("Views", string.Empty);
                    foreach (ViewItem viewItem in viewHolder.Views)
                    {
                        viewsCategory.AddChild(new ReportDocumentItem(viewItem.View.ViewName, string.Empty, null, null));
                    }

                    break;
            }

            // Runs for every content type; a content type matching no case adds only these rows.
            ActionsConverter.FillIncomingActionsReport(document, viewHolder, session, project);
        }
    }
}
