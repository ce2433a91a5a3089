/*
 * Sends a report by e-mail: SendReport passes the recipients, name, report text and attachments,
 * in that order, to the inherited SendEMail, and the settings go to the base constructor.
 */
using System.Collections.Generic;
using System.Net.Mail;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs
{
    public class ReportEMailNotificationManager : BaseEMailNotificationManager
    {
        public ReportEMailNotificationManager(EMailNotificationsSettings settings) : base(settings) { }

        public void SendReport(string name, string report, IList<string> recipientEMails, List<Attachment> attachments)
        {
            SendEMail(recipientEMails, name, report, attachments);
        }
    }
}
