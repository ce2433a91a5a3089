/*
 * Runs a scheduled advanced report. Each schedule and delivery member comes from the request
 * record, and delivery addresses come from the recipient record plus subscriptions. Generate
 * applies the request's filters to the schedule and then calls the inherited GetBinaryReport.
 * Unlike the grid export, it sets no print settings of its own.
 */
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Reports;
using System;
using System.Collections.Generic;

namespace WcfDataService.Code.ReportGenerator
{
	internal class AdvancedReport : AbstractReport
	{
		/// <summary>
		/// Protected, so derived report types can read the request record directly.
		/// </summary>
		protected RequestRecordsData _requestData;
		private RecipientRecordsData _recipientData;

		internal AdvancedReport(ReportSchedule reportSchedule, ProjectDefinition projectDefinition, AutoSession autoSession, ServiceProvider serviceProvider,
										ReportEMailNotificationManager reportEmailNotificationManager, DistributionOptions distributionOptions, RequestRecordsData requestRecordData, RecipientRecordsData recipientRecordData)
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
		protected override string EmailSubject { get { return _requestData.EmailSubject; } }

		protected override void Generate()
		{
			GenerateBinaryReport();
		}

		private void GenerateBinaryReport()
		{
			ReportDistributionLogger.Debug("Generating advanced report '{0}'/'{1}' for project = '{2}'.", Name, ID, _projectDefinition.Name);
			// Filters go onto the schedule first, since the binary report is produced from that
			// schedule.
			AdvancedReportHelper.PrepareFilters(_reportSchedule, _requestData);
			_binaryReport = GetBinaryReport();
		}

		protected override string FileName { get { return _requestData.FileName; } }
		/// <summary>
		/// Reads the inherited _reportExtension field, which nothing in this class assigns.
		/// </summary>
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
	}
}
