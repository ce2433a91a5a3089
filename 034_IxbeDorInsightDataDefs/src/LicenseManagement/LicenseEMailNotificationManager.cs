/*
 * Builds fixed English notification texts and sends each one to the addresses in the licence
 * notification setting through the base class's SendEMail. Every message goes out under the same
 * subject and without attachments. Each public method only formats its text and hands it to Send,
 * which splits the setting into recipients.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.LicenseManagement
{
    /// <summary>
    /// Mails the licence notification address (one or more, separated by ';' or ',') about the
    /// licence: over, about to end, more users than licensed.
    /// </summary>
    public class LicenseEMailNotificationManager : BaseEMailNotificationManager
    {
        private const string Subject = "Insight license notification";

        public LicenseEMailNotificationManager(EMailNotificationsSettings settings)
            : base(settings)
        {
        }

        public void SendLicenseExpired()
        {
            Send("Your license has expired.");
        }

        /// <summary>
        /// A days value of 0 or below reads as "expires today"; 3 gives "Your license expires in 3
        /// day(s)."
        /// </summary>
        public void SendLicenseExpiredInDays(int days)
        {
            Send(days <= 0
                ? "Your license expires today."
                : string.Format(CultureInfo.InvariantCulture, "Your license expires in {0} day(s).", days));
        }

        public void SendMaximumNamedUsersExceeds(int maximum, int count)
        {
            Send(string.Format(CultureInfo.InvariantCulture,
                "The number of named users ({0}) exceeds the maximum of your license ({1}).", count, maximum));
        }

        public void SendMaximumConcurrentUsersExceeds(int maximum, int count, DateTime time)
        {
            // The invariant culture keeps the numbers and the yyyy-MM-dd HH:mm time the same
            // whatever the server's culture is.
            Send(string.Format(CultureInfo.InvariantCulture,
                "The number of concurrent users ({0}, reached at {1:yyyy-MM-dd HH:mm}) exceeds the maximum of your license ({2}).",
                count, time, maximum));
        }

        private void Send(string text)
        {
            // A null setting gives no recipients; "A; B,C" gives A, B and C, each one trimmed.
            var recipients = (Settings.LicenseNotificationEmail ?? string.Empty)
                .Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(address => address.Trim())
                .ToList();
            SendEMail(recipients, Subject, text, new List<Attachment>());
        }
    }
}
