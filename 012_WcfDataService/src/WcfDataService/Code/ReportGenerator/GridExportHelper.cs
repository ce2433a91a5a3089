/*
 * Turns a report schedule into exported spreadsheet bytes. It resolves the project and session
 * documents, gets the report's views and applies default filters to each. It then gathers their
 * grid data and passes it to ExportToExcel with the schedule's print settings. The export's bytes
 * are returned, and its extension goes out through fileExtension.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;

using WcfDataService.Code.InsightService;
using WcfDataService.Code.GridComponentData;
using WcfDataService.Code.PdfHelpers;

namespace WcfDataService.Code.ReportGenerator
{
    internal static class GridExportHelper
    {
        internal static byte[] GetBinaryReport(this ReportSchedule reportSchedule, WebServiceProvider serviceProvider, Guid projectId, IxbeDor.Insight.InsightDataBaseManager.Session session, string reportName, out string fileExtension)
        {
            ProjectStorageHolder projectHolder = serviceProvider.GetProjectHolder(new ComponentToken(session.Id, projectId));
            SessionDocuments sessionData = serviceProvider.LoginService.GetSessionDocuments(session);
            // The schedule's report type is copied onto the Report before GetReportViews reads it.
            reportSchedule.Report.ReportType = reportSchedule.ReportType;
            IList<ViewComponent> viewComponents = serviceProvider.GetReportViews(sessionData, projectHolder, reportSchedule.Report);

            foreach (ViewComponent viewComponent in viewComponents)
            {
                // Default filters use the schedule's user properties and are applied view by view
                // before any grid data is collected.
                FiltrationHelper.ApplyDefaultFilters(sessionData, reportSchedule.Report, reportSchedule.UserProperties, viewComponent, projectId);
            }

            var gridComponentsData = AdvancedReportHelper.GetGridComponentsData(session, viewComponents, reportSchedule.Report, reportSchedule.GridPrintSettings, projectHolder);

            if (gridComponentsData.Count == 0)
            {
                // Views without grids give an empty list, which ends the export with an
                // ArgumentException naming the report.
                throw new ArgumentException(String.Format("Report '{0}' contains no grids.", reportName));
            }

            LoginDataMap loginDataMap = reportSchedule.UserProperties;
            Guid actualTableTab = Guid.Empty;

            ReportFiltersData reportFilterData = new ReportFiltersData(projectHolder, sessionData, loginDataMap, gridComponentsData, actualTableTab);

            DownloadFileDescription description = serviceProvider.ExportToExcel(reportFilterData, reportSchedule.GridPrintSettings);

            fileExtension = description.FileExt;

            return description.Data;
        }
    }
}
