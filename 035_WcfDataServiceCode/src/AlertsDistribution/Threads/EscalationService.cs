/*
 * Escalates alert messages. It loads every EscalationAlertMessage and, for each, closes the inner
 * message with a "Correlated" comment. It then redirects delivery to the escalation roles and to
 * the escalation e-mails plus owner addresses when an escalation service is set, using escalation
 * subject text. All messages are saved in one call after the loop.
 */
namespace WcfDataService.Code.AlertsDistribution.Threads
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataDefs.AlertMessages;
    using IxbeDor.Insight.DataDefs.Alerts;
    using IxbeDor.Insight.DataDefs.AuthenticationCore;
    using IxbeDor.Insight.DataDefs.DocumentModels;

    using WcfDataService.Code.AlertsDistribution.Code;
    using WcfDataService.Code.ReportGenerator;

    internal class EscalationService
    {
        internal static void ProcessEscalatedAlerts(AutoSession session)
        {
            try
            {
                AlertDistributionLog.Logger.Info("Processing escalated alerts...");

                var escalatedAlertMessagees = ServiceProvider.Instance.LoginService.GetAllObjects<EscalationAlertMessage>(session.SessionId);
                AlertDistributionLog.Logger.InfoFormat("Found {0} escalated alert messages.", escalatedAlertMessagees.Count);

                foreach (var escalatedAlertMessage in escalatedAlertMessagees)
                {
                    escalatedAlertMessage.AlertMessage.State = EAlertStatus.Closed;
                    escalatedAlertMessage.AlertMessage.AddComments("Correlated", null);

                    // A new list, so adding owner addresses leaves the message's EscalationEmails
                    // unchanged.
                    var emailRecipients = new List<string>(escalatedAlertMessage.AlertMessage.EscalationEmails);
                    if (!string.IsNullOrEmpty(escalatedAlertMessage.AlertMessage.EscalationService))
                    {
                        emailRecipients.AddRange(AlertOwnerService.Instance.GetEmailsForAlert(escalatedAlertMessage.AlertMessage));
                    }

                    // The original delivery roles are replaced, not extended.
                    escalatedAlertMessage.AlertMessage.DeliverToRoles = escalatedAlertMessage.AlertMessage.EscalationRoles;

                    escalatedAlertMessage.AlertMessage.EMailSettings = new EMailSettings(
                        emailRecipients, "Alert message is escalated.", " - [Escalated]");
                }

                // The single save comes after the loop, so an exception for any message skips the
                // save for the whole batch; the catch below only logs it.
                ServiceProvider.Instance.LoginService.SaveObjects(session.SessionId, escalatedAlertMessagees.Cast<InsightObject>().ToList());

                AlertDistributionLog.Logger.Info("Escalated alerts processed.");
            }
            catch (Exception ex)
            {
                AlertDistributionLog.Logger.Error("Escalated alerts processed error", ex);
            }
        }
    }
}
