/*
 * Produces a grid export report. GetBinaryReport hands the schedule, service provider, project id,
 * session and report name to GridExportHelper.GetBinaryReport, which returns the file bytes and
 * writes the extension into _reportExtension.
 */
namespace WcfDataService.Code.ReportGenerator
{
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.AuthenticationCore;
    using IxbeDor.Insight.DataDefs.Reports;
    using WcfDataService.Code.PdfHelpers;

    internal class GridExport : BasicReport
    {
        #region Constructors

        internal GridExport(ReportSchedule reportSchedule, ProjectDefinition projectDefinition,
                            AutoSession autoSession, ServiceProvider serviceProvider,ReportEMailNotificationManager reportEmailNotificationManager,
                            DistributionOptions distributionOptions)
            : base(reportSchedule, projectDefinition, autoSession, serviceProvider,
                   reportEmailNotificationManager, distributionOptions)
        {
        }

        #endregion

        #region Overridden Methods

        protected override byte[] GetBinaryReport()
        {
            // The extension arrives through the out parameter, so _reportExtension is only updated
            // when the export returns normally.
            return _reportSchedule.GetBinaryReport(_serviceProvider, _projectDefinition.ProjectId,
                _autoSession.Session, Name, out _reportExtension);
        }

        #endregion
    }
}
