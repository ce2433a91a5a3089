/*
 * Builds the "Views" report category: one document per view in the project's work storage. Each
 * document starts with a snapshot URL of the rendered view, followed by one component section per
 * child component, each built by ComponentConverter.
 */
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;

using WcfDataService.Code.HtmlReport.DocumentsReport;

namespace WcfDataService.Code.HtmlReport.ComponentDocumentationConverters
{
    internal class ViewComponentsCategory : IReportCategory
    {
        public string CategoryName
        {
            get { return "Views"; }
        }

        /// <summary>
        /// ToList makes the conversion eager, so every view document is built during this call
        /// rather than when the caller enumerates.
        /// </summary>
        public IEnumerable<ReportInsightDocument> GetDocuments(Session session, ProjectStorageHolder project)
        {
            return project.Work.GetAllDocuments<ViewComponent>()
                .Select(view => CreateViewReportDocument(view, session, project)).ToList();
        }

        private ReportInsightDocument CreateViewReportDocument(ViewComponent view, Session session, ProjectStorageHolder project)
        {
            var viewDocument = ReportInsightDocument.CreateReportDocument(view);
            // A relative service URL for the view's snapshot. It carries the session id, project
            // id and view id, plus the view's width and height so the snapshot matches the view's
            // size.
            string url = string.Format("/WcfDataService/HtmlDataService.svc/raw/LoadDocumentationViewSnapshot" +
                                   "?sessionId={0}" +
                                   "&projectId={1}" +
                                   "&viewId={2}" +
                                   "&width={3}" +
                                   "&height={4}",
                                   session.Id,
                                   project.Project.ProjectId,
                                   view.Id,
                                   view.Appearance.ViewWidth,
                                   view.Appearance.ViewHeight);

            viewDocument.AddSnapshotDocument(url, null);

            // Children are sorted by the text name of their component type, not its numeric value.
            // OrderBy is stable, so children of the same type keep their original order.
            foreach (var childItem in view.Children.OrderBy(c => c.ComponentAppearance.ComponentType.ToString()))
            {
                // CreateComponentReportDocument catches its own exceptions. A failing child
                // therefore adds an error to its own section and the remaining children are still
                // converted.
                viewDocument.Items.Add(ComponentConverter.CreateComponentReportDocument(childItem, session, project));
            }

            return viewDocument;
        }
    }
}
