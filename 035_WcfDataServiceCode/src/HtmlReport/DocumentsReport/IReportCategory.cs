/*
 * Contract for a named report category that yields report documents for a session and a project.
 */
using System.Collections.Generic;

using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.InsightDataBaseManager;

namespace WcfDataService.Code.HtmlReport.DocumentsReport
{
    internal interface IReportCategory
    {
        string CategoryName { get; }

        /// <summary>
        /// The project holder is marked NotNull, so callers must supply one.
        /// </summary>
        IEnumerable<ReportInsightDocument> GetDocuments(Session session, [NotNull] Project.ProjectStorageHolder project);
    }
}
