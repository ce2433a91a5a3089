/*
 * Builds the binary Excel export of a scheduled report's grids. It loads the project holder and
 * session documents and gets the report's views. It applies the schedule's default filters and
 * user properties to each view, then collects grid component data through AdvancedReportHelper.
 * Finally it passes that data to the service provider's ExportToExcel and returns the file bytes
 * and extension.
 */
namespace WcfDataService.Code.ReportGenerator
{
    using System;
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.AuthenticationCore;
    using IxbeDor.Insight.DataDefs.DataService;
    using IxbeDor.Insight.DataDefs.Reports;
    using IxbeDor.Insight.InsightDataBaseManager;
    using WcfDataService.Code.GridComponentData;
    using WcfDataService.Code.InsightService;
    using WcfDataService.Code.PdfHelpers;

    internal static class GridExportHelper
    {
        #region Methods

        internal static byte[] GetBinaryReport(this ReportSchedule reportSchedule, ServiceProvider serviceProvider,
                                               Guid projectId, Session session, string reportName,
                                               out string fileExtension)
        {
            var project = serviceProvider.GetProjectHolder(new ComponentToken(session.Id, projectId));

            SessionDocuments sessionDocuments = serviceProvider.LoginService.GetSessionDocuments(session);

            var reportViews = serviceProvider.GetReportViews(sessionDocuments, project, reportSchedule.Report);

            // Default filters are applied to every view before any grid data is collected from the
            // views.
            foreach (var view in reportViews)
            {
                FiltrationHelper.ApplyDefaultFilters(sessionDocuments, reportSchedule.Report,
                                                     reportSchedule.UserProperties,
                                                     view, projectId);
            }

            var componentsData = AdvancedReportHelper.GetGridComponentsData(reportViews, reportSchedule.Report.Filters, reportSchedule.GridPrintSettings, project);
            // An empty result means no view holds a grid, metric grid, record grid or chart. For
            // example, a report named "Sales" with none of these fails with "Report 'Sales'
            // contains no grids."
            if (componentsData.Count == 0)
            {
                throw new ArgumentException(string.Format("Report '{0}' contains no grids.", reportName));
            }

            DownloadFileDescription fileDesc = serviceProvider.ExportToExcel(componentsData, sessionDocuments,
                    project, reportSchedule.GridPrintSettings, reportSchedule.UserProperties, null);

            fileExtension = fileDesc.FileExt;
            return fileDesc.Data;
        }

        #endregion
    }
}
