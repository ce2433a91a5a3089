/*
 * Supplies the views category of the report. Every ViewComponent in the project's work storage
 * becomes a report document that holds a snapshot link and one child document per component, built
 * through ComponentConverter.
 */
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;
using System.Collections.Generic;
using System.Linq;
using WcfDataService.Code.HtmlReport.DocumentsReport;

namespace WcfDataService.Code.HtmlReport.ComponentDocumentationConverters
{
    class ViewComponentsCategory : IReportCategory
    {
        public string Category
        {
            get { return "strings.searchItems.views"; }
        }

        public IEnumerable<ReportInsightDocument> GetDocuments(Session session, ProjectStorageHolder project)
        {
            // ToList builds all view documents at once, so each call converts every view
            // immediately.
            return project.Work.GetAllDocuments<ViewComponent>().Select(view => CreateViewReportDocument(view, session, project)).ToList();
        }

        ReportInsightDocument CreateViewReportDocument(ViewComponent view, Session session, ProjectStorageHolder project)
        {
            var viewDocument = ReportInsightDocument.CreateReportDocument(view);
            // The snapshot link carries the session, project and view ids plus the view's own
            // width and height.
            string documentationViewSnapshotLink = string.Format("/WcfDataService/HtmlDataService.svc/raw/LoadDocumentationViewSnapshot?sessionId={0}&projectId={1}&viewId={2}&width={3}&height={4}",
                session.Id, project.Project.ProjectId, view.Id, view.Appearance.ViewWidth, view.Appearance.ViewHeight);
            viewDocument.AddSnapshotDocument(documentationViewSnapshotLink, null);
            // Children are ordered by the text of their component type name, so the order is
            // alphabetical rather than by enum value.
            foreach (var component in view.Children.OrderBy(c => c.ComponentAppearance.ComponentType.ToString()))
            {
                viewDocument.Items.Add(ComponentConverter.CreateComponentReportDocument(component, session, project));
            }

            return viewDocument;
        }
    }
}
