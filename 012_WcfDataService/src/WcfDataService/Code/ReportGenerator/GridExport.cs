/*
 * A scheduled report whose bytes are a spreadsheet export of the report's grids, built by
 * GridExportHelper with the auto session.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;

namespace WcfDataService.Code.ReportGenerator
{
    internal class GridExport : BasicReport
    {
        internal GridExport(ReportSchedule reportSchedule, ProjectDefinition projectDefinition, AutoSession autoSession, WebServiceProvider serviceProvider, ReportEMailNotificationManager reportEmailNotificationManager,
            IFilePathSettings filePathSettings)
            : base(reportSchedule, projectDefinition, autoSession, serviceProvider, reportEmailNotificationManager, filePathSettings)
        {

        }

        protected override byte[] GetBinaryReport()
        {
            // The out argument sets _reportExtension, which FileExtension and AttachmentFileName
            // read when the base distributes afterwards.
            return GridExportHelper.GetBinaryReport(_reportSchedule, _serviceProvider, _projectDefinition.ProjectId, _autoSession.Session, Name, out _reportExtension);
        }
    }
}
