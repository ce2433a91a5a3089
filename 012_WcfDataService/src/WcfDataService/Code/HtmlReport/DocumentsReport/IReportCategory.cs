/*
 * A report category exposes a display name and yields the report documents it builds from a
 * session and a project storage holder.
 */
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;
using System.Collections.Generic;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
    interface IReportCategory
    {
        string Category { get; }
        IEnumerable<ReportInsightDocument> GetDocuments(Session session, ProjectStorageHolder project);
    }
}
