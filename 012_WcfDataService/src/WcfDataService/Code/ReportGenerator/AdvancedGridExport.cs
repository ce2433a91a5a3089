/*
 * Exports grid data from a scheduled or on-demand request as a file and hands it to the base
 * report for delivery. Scheduling values, file names, target folder, delivery method and email
 * texts are read directly from the grid request record. Generate prepares the report filters and
 * grid print settings on the schedule, then asks GridExportHelper for the bytes. That call also
 * returns the file extension through an out parameter. FileExtension therefore holds a value only
 * after Generate has run.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.Storage;
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.InsightDataBaseManager;
using WcfDataService.Code.GridComponentData;
using WcfDataService.Code.PdfHelpers;
using System.Net.Mail;

namespace WcfDataService.Code.ReportGenerator
{
    internal class AdvancedGridExport : AbstractReport
    {
        /// <summary>
        /// Request record that supplies the identity, schedule, export format, file and delivery
        /// settings; it is dereferenced by almost every member, so it must not be null.
        /// </summary>
        GridRequestRecordsData _requestData;
        /// <summary>
        /// Optional explicit recipients; a null value means only subscription emails are used.
        /// </summary>
        RecipientRecordsData _recipientData;
        
        internal AdvancedGridExport(ReportSchedule reportSchedule,
                        ProjectDefinition projectDefinition,
                        AutoSession autoSession,
                        WebServiceProvider serviceProvider,
                        ReportEMailNotificationManager reportEmailNotificationManager,
                        IFilePathSettings filePathSettings,
                        GridRequestRecordsData requestRecordData,
                        RecipientRecordsData recipientRecordData)
            : base(reportSchedule, projectDefinition, autoSession, serviceProvider, reportEmailNotificationManager, filePathSettings)
        {
            _requestData = requestRecordData;
            _recipientData = recipientRecordData;
        }

        #region ReportEntry implementation

        /// <summary>
        /// GUID assigned to this instance.
        /// </summary>
        internal override string ID
        {
            get { return _requestData.Id; }
        }

        internal override string Name
        {
            get { return _requestData.ReportName; }
        }

        internal override bool IsEnabled
        {
            get { return true; }
        }

        internal override DateTime StartTime
        {
            get { return _requestData.StartOn; }
        }

        internal override DateTimeDuration Interval
        {
            // The request's Interval is cast to int and counted in Day1 units, so an Interval of 7
            // yields a seven-day duration.
            get { return new DateTimeDuration((int)_requestData.Interval, ETimeInterval.Day1); }
        }

        internal override EWeekendScheduleType WeekendScheduleType
        {
            get { return EWeekendScheduleType.ExecuteOnWeekends; }
        }
        #endregion

        #region Binary Report

        /// <summary>
        /// Binary report.
        /// </summary>
        protected override byte[] GetBinaryReport()
        {
            // The helper fills _reportExtension through the out parameter, which FileExtension
            // later returns.
            return GridExportHelper.GetBinaryReport(_reportSchedule, _serviceProvider, _projectDefinition.ProjectId, _autoSession.Session, Name,
                out _reportExtension);
        }
        #endregion Binary Report

        /// <summary>
        /// Generates the binary report.
        /// </summary>
        protected override void Generate()
        {
            GenerateBinaryReport();
        }

        /// <summary>
        /// Generates binary report and stores it in the private data member.
        /// </summary>
        void GenerateBinaryReport()
        {
            ReportDistributionLogger.Debug("Generating advanced grid export '{0}'/'{1}' for project = '{2}'.", Name, ID, _projectDefinition.Name);

            // Filters must be prepared before the bytes are produced, because GetBinaryReport
            // reads them from _reportSchedule.
            AdvancedReportHelper.PrepareFilters(_reportSchedule, _requestData);
            // A fresh GridPrintSettings replaces any earlier one on the schedule. The export
            // content is applied only after the format has been set on the new object.
            _reportSchedule.GridPrintSettings = new GridPrintSettings { ExportFormat = _requestData.ExportFormat };
            _reportSchedule.GridPrintSettings.SetExportContent(_requestData.ExportContent);

            // The result is kept in _binaryReport for the later delivery step.
            _binaryReport = GetBinaryReport();
        }

        protected override string FileName
        {
            get { return _requestData.FileName; }
        }

        protected override string FileExtension
        {
            get { return _reportExtension; }
        }

        /// <summary>
        /// Attachments use the same base name as the stored file.
        /// </summary>
        protected override string AttachmentFileName => FileName;

        protected override string TargetDirectory
        {
            get { return _requestData.FolderName; }
        }

        protected override DistributionTarget DistributionTarget
        {
            get { return _requestData.DeliveryMethod; }
        }

        protected override IList<string> AllEmails
        {
            get
            {
                // A new list is built each time, so callers can change it without touching the
                // recipient data. Subscription addresses are appended after the explicit
                // recipients, and duplicates are not removed.
                List<string> recipientEmails = _recipientData == null ? new List<string>() : 
                    new List<string>(_recipientData.RecipientEmails);
                recipientEmails.AddRange(SubcriptionEmails);
                return recipientEmails;
            }
        }

        protected override string EmailSubject
        {
            get { return _requestData.EmailSubject; }
        }

        protected override string EmailBody
        {
            get { return _requestData.EmailBody; }
        }
    }
}
