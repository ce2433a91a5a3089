/*
 * Builds and mails plain-text reports on how a scheduler execution plan ended, sending them to
 * recipients stored in the solution configuration. The constructor loads that configuration once
 * from storage. Both public send methods read it and return silently when it is missing or has no
 * matching recipient. SendInfoMessage groups the per-document results into sections through
 * InsertInfo, and InsertInfo's error flag decides between the errors recipient and the general
 * one. SendErrorMessage reports an exception that stopped the plan. Both bodies start with the
 * same header: plan name, local time, machine name and the address from GetIp.
 */
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using IxbeDor.Insight.ApplicationResources;

namespace IxbeDor.Insight.DashboardServer
{
    public class BatchResultsNotificationTool : BaseEMailNotificationManager
    {
        private readonly IReadDocumentStorage _storage;
        private readonly ConfigurationSettings _configurationSettings;


        public BatchResultsNotificationTool(IReadDocumentStorage storage, EMailNotificationsSettings settings) : base(settings)
        {
            _storage = storage;
            // A null storage leaves _configurationSettings null, which turns both send methods
            // into no-ops, so InsertInfo never reads a null _storage.
            if (storage != null)
            {
                _configurationSettings = _storage.LoadOrCreateDocument<SolutionConfiguration>().Configuration;
            }
        }

        public void SendInfoMessage(string aExecutionPlanName, IEnumerable<InfoContainer> events, string projectName, bool emptyRow = false)
        {
            if (_configurationSettings != null)
            {
                // Continue when either recipient is set; which one actually gets the mail is
                // decided after the body is built.
                if (!string.IsNullOrEmpty(_configurationSettings.DataLoadEmailRecipient) ||
                    !string.IsNullOrEmpty(_configurationSettings.DataLoadErrorsEmailRecipient))
                {

                    var body = new StringBuilder();

                    // Local server time, printed with the current culture's short date and short
                    // time patterns.
                    var dt = DateTime.Now;
                    body.AppendLine(string.Format("Execution plan: \"{0}\" \nDate: {1}, {2}", aExecutionPlanName, dt.ToShortDateString(), dt.ToShortTimeString()));
                    body.AppendLine(string.Format("Server Name: {0} \nip: {1}", Environment.MachineName, GetIp()));
                    body.AppendLine(string.Format("Project Name: {0}", projectName));

                    // The events are materialised once so the three FindAll passes below enumerate
                    // them only once. Document types other than Record, Metric and FileParser are
                    // left out of the body.
                    var eventsList = events.ToList();
                    var recordInfo = eventsList.FindAll(container => container.DocumentType == EExecuteObject.Record);
                    // Set when any section reports an entry with an error.
                    var errorExist = false;
                    if (recordInfo.Count > 0)
                    {
                        body.AppendLine("Records:");
                        if (InsertInfo(body, recordInfo))
                            errorExist = true;
                    }
                    var metricInfo = eventsList.FindAll(container => container.DocumentType == EExecuteObject.Metric);
                    if (metricInfo.Count > 0)
                    {
                        body.AppendLine("Metric:");
                        if (InsertInfo(body, metricInfo))
                            errorExist = true;
                    }
                    var fileParserInfo = eventsList.FindAll(container => container.DocumentType == EExecuteObject.FileParser);
                    if (fileParserInfo.Count > 0)
                    {
                        body.AppendLine("FileParser:");
                        if (InsertInfo(body, fileParserInfo))
                            errorExist = true;
                    }

                    // Errors go only to the errors recipient. If errors exist but that recipient
                    // is empty, control falls to the else branch, and the general recipient gets
                    // the mail with the success subject and the INFO MESSAGE prefix.
                    if (errorExist && !string.IsNullOrEmpty(_configurationSettings.DataLoadErrorsEmailRecipient))
                    {
                        var subj = string.Format("Insight scheduler notification [Execution plan \"{0}\" was completed with errors]", aExecutionPlanName);
                        SendEMail(new[] {_configurationSettings.DataLoadErrorsEmailRecipient}, subj, "ERROR MESSAGE\n" + body, new List<Attachment>(), false);
                    }
                    else if (!string.IsNullOrEmpty(_configurationSettings.DataLoadEmailRecipient))
                    {
                        var subj = string.Format("Insight scheduler notification [Execution plan \"{0}\" was completed successful]", aExecutionPlanName);
                        // emptyRow only changes the subject; the body is the same.
                        if (emptyRow)
                        {
                            subj = string.Format("Insight scheduler notification [Execution plan \"{0}\" was completed successfully - the checking query didn't return any data]", aExecutionPlanName);
                        }
                        SendEMail(new[] { _configurationSettings.DataLoadEmailRecipient }, subj, "INFO MESSAGE\n" + body, new List<Attachment>(), false);
                    }
                }
            }
        }

        /// <summary>
        /// Appends one block per entry and returns true when at least one entry carries an Error.
        /// Record entries name their data source, and Metric entries give their result count. Other
        /// types, such as FileParser, add only their error block or a blank line.
        /// </summary>
        private bool InsertInfo(StringBuilder body, List<InfoContainer> collection)
        {
            bool result = false;
            foreach (var info in collection)
            {
                if (info.DocumentType == EExecuteObject.Record)
                {
                    // The data source is looked up by the entry's connection id and name. When the
                    // lookup fails, the text falls back to a placeholder instead of throwing.
                    var temoResult = _storage.TryLoadDocument(info.ConnectionId, info.Name, out DataSource source);
                    var sourceName = temoResult ? string.Format("'{0}' ({1})", source.Name, source.Connection) : "Unknown connection string";
                    body.AppendLine(string.Format(Resource.EMailSingleRecordFormattingString, info.Name, sourceName, info.ResultCount));

                }
                else if (info.DocumentType == EExecuteObject.Metric)
                {
                    body.AppendLine(string.Format(Resource.EMailSingleMetricFormattingString, info.Name, info.ResultCount));
                }

                // An entry with an error ends with the error text and a dashed separator, and
                // continue skips the blank line that otherwise closes each block.
                if (info.Error != null)
                {
                    body.AppendLine("Error: " + info.Error);
                    result = true;
                    body.AppendLine("----------------------------------------------------------------------");
                    continue;
                }

                body.AppendLine();
            }

            return result;
        }

        /// <summary>
        /// Sent only to the errors recipient; with no such recipient nothing is sent. The body ends
        /// with exception.ToString(), so the exception type, message and stack trace all appear in
        /// the mail.
        /// </summary>
        public void SendErrorMessage(string aExecutionPlanName, Exception exception, string projectName, bool emptyRow = false)
        {
            if (_configurationSettings != null && !string.IsNullOrEmpty(_configurationSettings.DataLoadErrorsEmailRecipient))
            {
                var body = new StringBuilder();
                body.AppendLine("ERROR MESSAGE");
                var dt = DateTime.Now;
                body.AppendLine(string.Format("Execution plan: \"{0}\" \nDate: {1}, {2}", aExecutionPlanName, dt.ToShortDateString(), dt.ToShortTimeString()));
                body.AppendLine(string.Format("Server Name: {0} \nip: {1}", Environment.MachineName, GetIp()));
                body.AppendLine(string.Format("Project Name: {0}", projectName));
                body.AppendLine(exception.ToString());

                var subj = string.Format("Insight scheduler notification [Execution plan \"{0}\" was not completed]", aExecutionPlanName);
                // emptyRow selects a longer subject; the body and recipient stay the same.
                if (emptyRow)
                {
                    subj = string.Format("Insight scheduler notification [Execution plan \"{0}\" was not completed. Error during the plan processing]", aExecutionPlanName);
                }

                SendEMail(new[] { _configurationSettings.DataLoadErrorsEmailRecipient }, subj, body.ToString(), new List<Attachment>(), false);
            }
        }

        /// <summary>
        /// Resolves this machine's own host name and returns the last IPv4 address in the list, or
        /// "?" when there is none; IPv6 addresses are skipped. A DNS failure raised by
        /// Dns.GetHostEntry escapes into the calling send method.
        /// </summary>
        private string GetIp()
        {
            string result = "?";
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    result = ip.ToString();
                }
            }
            return result;
        }
    }
}
