/*
 * Defines the shared lifecycle of a scheduled report. A subclass puts the report bytes into
 * _binaryReport, then Distribute either mails them as one attachment, or saves them to a uniquely
 * named file and then mails them. GenerateAndDistribute runs Generate then Distribute and logs any
 * exception instead of rethrowing it. Subclasses supply the file and attachment names, subject,
 * target directory and delivery mode through abstract properties, and the base class combines
 * them. _binaryReport has to be set before Distribute runs, and it is reset to null when
 * Distribute completes.
 */
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;

namespace WcfDataService.Code.ReportGenerator
{

    internal abstract class AbstractReport
    {
        /// <summary>
        /// Caps how many names are joined into log text. With 12 recipients, only the first 10 are
        /// listed, followed by "...".
        /// </summary>
        protected const int _maxNamesInStringInfo = 10;

        protected readonly AutoSession _autoSession;
        protected readonly WebServiceProvider _serviceProvider;
        protected readonly ProjectDefinition _projectDefinition;
        protected readonly ReportSchedule _reportSchedule;
        protected readonly ReportEMailNotificationManager
            _reportEmailNotificationManager;
        protected readonly IFilePathSettings _filePathSettings;
        /// <summary>
        /// Holds the report content between the producing step and delivery. SaveToFile and
        /// SendViaEmail read it, and Distribute clears it at its end.
        /// </summary>
        protected byte[] _binaryReport;

        internal abstract string ID { get; }
        internal abstract string Name { get; }
        internal abstract bool IsEnabled { get; }
        internal abstract DateTime StartTime { get; }
        internal abstract DateTimeDuration Interval { get; }
        internal abstract EWeekendScheduleType WeekendScheduleType { get; }

        /// <summary>
        /// Extension without the leading dot. BasicReport also uses its length to size attachment
        /// names.
        /// </summary>
        protected string _reportExtension = "pdf";

        internal AbstractReport(
            ReportSchedule reportSchedule,
            ProjectDefinition projectDefinition,
            AutoSession autoSession,
            WebServiceProvider serviceProvider,
            ReportEMailNotificationManager reportEmailNotificationManager,
            IFilePathSettings filePathSettings)
        {
            // Only four arguments are checked. _projectDefinition is still dereferenced later by
            // GetBinaryReport and Distribute, so callers must pass a non-null project as well.
            if (reportSchedule == null || autoSession == null || serviceProvider == null
                || reportEmailNotificationManager == null)
            { throw new ArgumentNullException(); }
            _reportSchedule = reportSchedule;
            _projectDefinition = projectDefinition;
            _autoSession = autoSession;
            _serviceProvider = serviceProvider;
            _reportEmailNotificationManager = reportEmailNotificationManager;
            _filePathSettings = filePathSettings;
        }

        /// <summary>
        /// Catches every exception from both steps and logs it under Name. If Generate throws,
        /// Distribute does not run.
        /// </summary>
        internal void GenerateAndDistribute()
        {
            try
            {
                Generate();
                Distribute();
            }
            catch (Exception err)
            {
                ReportDistributionLogger.Error(err, "Distribution of report '{0}' failed.", Name);
            }
        }

        protected abstract void Generate();

        protected virtual byte[] GetBinaryReport()
        {
            ReportDistributionLogger.Debug(
                "Generating report {0} for project", Name, _projectDefinition.Name);
            // The token binds the request to the automatic session and to the project the report
            // is built for.
            ComponentToken token = new ComponentToken(
                _autoSession.SessionId, _projectDefinition.ProjectId);

            // Fetches the rendered report from the schedule's report definition and user
            // properties. The remaining arguments are passed as null, empty GUIDs and an empty
            // list.
            byte[] binaryReport = _serviceProvider.GetReport(
                token, _reportSchedule.Report, _reportSchedule.UserProperties, null,
                Guid.Empty, new List<string>(), Guid.Empty);
            return binaryReport;
        }

        protected abstract string FileName { get; }

        protected abstract string FileExtension { get; }

        protected abstract string AttachmentFileName { get; }

        protected abstract string TargetDirectory { get; }

        protected abstract DistributionTarget DistributionTarget { get; }

        protected abstract string EmailSubject { get; }

        /// <summary>
        /// Text of the report e-mail.
        /// </summary>
        protected virtual string EmailBody
        {
            get
            {
                // Example: for Name "Sales" this gives "Report: 'Sales'", a newline, "Date: " with
                // the current time in the default format, a newline, then "See attach...".
                return string.Format("Report: '{0}'{1}Date: {2}{1}See attach...",
                    Name, Environment.NewLine,
                    ValueFormatAssistant.FormatValueByDefault(DateTime.Now));
            }
        }

        protected void SendAttachments(string subject, List<Attachment> attachments,
            IList<string> emails)
        {
            // The body is built at send time, so its date is the moment of sending.
            string body = EmailBody;
            _reportEmailNotificationManager.SendReport(
                subject, body, emails, attachments);
        }

        protected IList<string> SubcriptionEmails
        {
            get
            {
                // Copies into a new list, so adding the subscriptions leaves the schedule's
                // RecipientEMails unchanged. Null lists count as empty, so the result is never
                // null. An address present in both lists appears twice.
                List<string> result =
                    new List<string>(_reportSchedule.RecipientEMails ?? new List<string>());
                result.AddRange(_reportSchedule.UsersEmailSubscription ?? new List<string>());

                return result;
            }
        }

        /// <summary>
        /// Recipient list for Email-only delivery, which subclasses may widen. EmailAndSaveToFile
        /// always uses SubcriptionEmails directly.
        /// </summary>
        protected virtual IList<string> AllEmails { get { return SubcriptionEmails; } }

        protected virtual void Distribute()
        {
            ReportDistributionLogger.Debug("Distributing report '{0}/{1}' for project = '{2}'.",
                _reportSchedule.Name, Name, _projectDefinition.Name);

            // Any other target is logged as an error and nothing is delivered, but the bytes are
            // still cleared afterwards.
            switch (DistributionTarget)
            {
                case DistributionTarget.Email:
                    {
                        SendViaEmail(AllEmails);

                        break;
                    }
                case DistributionTarget.EmailAndSaveToFile:
                    {
                        // The file is written before mailing, so a failed send still leaves the
                        // saved file. A save exception skips the mail entirely.
                        SaveToFile();

                        SendViaEmail(SubcriptionEmails);

                        break;
                    }
                default:
                    {
                        ReportDistributionLogger.Error(
                            "Unkonwn delivery method '{0}'.", DistributionTarget);
                        break;
                    }
            }

            // After this, the bytes must be produced again before another Distribute call can
            // deliver anything.
            _binaryReport = null;
        }

        protected void SaveToFile()
        {
            ReportDistributionLogger.Debug("Saving report to file...");

            // A missing target directory is created together with any missing parent directories.
            DirectoryInfo directory = new DirectoryInfo(TargetDirectory);

            if (!directory.Exists) { directory.Create(); }

            string fileName = string.Format(
                "{0}.{1}", FileName, FileExtension);
            string fullName = Path.Combine(TargetDirectory, fileName);

            // Existing files are never overwritten. If "Q1.pdf" exists, the loop tries
            // "Q1(1).pdf", then "Q1(2).pdf", until a free name is found.
            int i = 0;
            while (File.Exists(fullName))
            {
                fileName = string.Format(
                    "{0}({1}).{2}", FileName, ++i, FileExtension);
                fullName = Path.Combine(TargetDirectory, fileName);
            }

            FileDataProvider.SaveFile(fullName, _binaryReport);

            ReportDistributionLogger.Debug("Report's been saved to '{0}'.", fullName);
        }

        protected void SendViaEmail(IList<string> emails)
        {
            ReportDistributionLogger.Debug("Sending report '{0}' be email(s).", Name);

            // A null or empty list is logged as an error and returns before any attachment is
            // built.
            if (emails == null || emails.Count == 0)
            {
                ReportDistributionLogger.Error(
                    "Emails list is empty, report couldn't be sent.");
                return;
            }

            // The stream wraps _binaryReport directly, so the bytes must be non-null here. The
            // attachment is named AttachmentFileName plus the extension.
            Stream stream = new MemoryStream(_binaryReport);
            string name = string.Format("{0}.{1}", AttachmentFileName, FileExtension);
            Attachment attach = new System.Net.Mail.Attachment(stream, name);
            List<Attachment> attachments = new List<Attachment>() { attach };


            SendAttachments(EmailSubject, attachments, emails);

            // At most 10 addresses are logged, and "..." marks that more exist.
            ReportDistributionLogger.Debug("Report '{0}' has been sent to email(s) '{1}{2}'.",
                Name,
                string.Join(", ", emails.Take(_maxNamesInStringInfo)),
                emails.Count > _maxNamesInStringInfo ? "..." : string.Empty);
        }
    }
}
