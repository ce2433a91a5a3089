/*
 * Runs a scheduled grid export as a report: each scheduling and delivery setting is read from the
 * request record, and delivery addresses come from the recipient record plus subscriptions.
 * Generate prepares the schedule's filters and grid print settings, then produces the binary
 * through GridExportHelper. That helper also supplies the file extension, so FileExtension is
 * meaningful only after generation.
 */
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Reports;
using System;
using System.Collections.Generic;

namespace WcfDataService.Code.ReportGenerator
{
	internal class AdvancedGridExport : AbstractReport
	{
		private GridRequestRecordsData _requestData;
		private RecipientRecordsData _recipientData;

		internal AdvancedGridExport(ReportSchedule reportSchedule, ProjectDefinition projectDefinition, AutoSession autoSession, ServiceProvider serviceProvider,
											ReportEMailNotificationManager reportEmailNotificationManager, DistributionOptions distributionOptions, GridRequestRecordsData requestRecordData, RecipientRecordsData recipientRecordData)
			: base(reportSchedule, projectDefinition, autoSession, serviceProvider, reportEmailNotificationManager, distributionOptions)
		{
			_requestData = requestRecordData;
			_recipientData = recipientRecordData;
		}

		internal override string ID { get { return _requestData.Id; } }
		internal override string Name { get { return _requestData.ReportName; } }
		internal override bool IsEnabled { get { return true; } }
		internal override DateTime StartTime { get { return _requestData.StartOn; } }
		/// <summary>
		/// The request interval is counted in seconds.
		/// </summary>
		internal override DateTimeDuration Interval { get { return new DateTimeDuration((int)_requestData.Interval, ETimeInterval.Second1); } }
		internal override EWeekendScheduleType WeekendScheduleType { get { return EWeekendScheduleType.AllDays; } }

		protected override byte[] GetBinaryReport()
		{
			// Reads the filters and print settings already placed on _reportSchedule, and sets
			// _reportExtension through the out parameter.
			return GridExportHelper.GetBinaryReport(_reportSchedule, _serviceProvider, _projectDefinition.ProjectId, _autoSession.Session, Name, out _reportExtension);
		}

		protected override void Generate()
		{
			GenerateBinaryReport();
		}

		private void GenerateBinaryReport()
		{
			ReportDistributionLogger.Debug("Generating advanced grid export '{0}'/'{1}' for project = '{2}'.", Name, ID, _projectDefinition.Name);
			// Filters and print settings must be on the schedule before GetBinaryReport runs,
			// because that call reads them from it.
			AdvancedReportHelper.PrepareFilters(_reportSchedule, _requestData);
			_reportSchedule.GridPrintSettings = new GridPrintSettings
			{
				ExportFormat = _requestData.ExportFormat
			};
			_reportSchedule.GridPrintSettings.SetExportContent(_requestData.ExportContent);
			_binaryReport = GetBinaryReport();
		}

		protected override string FileName { get { return _requestData.FileName; } }
		protected override string FileExtension { get { return _reportExtension; } }
		protected override string AttachmentFileName { get { return FileName; } }
		protected override string TargetDirectory { get { return _requestData.FolderName; } }
		protected override DistributionTarget DistributionTarget { get { return _requestData.DeliveryMethod; } }
		protected override IList<string> AllEmails
		{
			get
			{
				// Builds a new list on each call, starting empty when there is no recipient
				// record, and then appends the subscription emails.
				var allEmails = _recipientData == null ? new List<string>() : new List<string>(_recipientData.RecipientEmails);
				allEmails.AddRange(SubcriptionEmails);
				return allEmails;
			}
		}
		protected override string EmailSubject { get { return _requestData.EmailSubject; } }
	}
}
