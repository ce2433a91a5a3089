/*
 * Builds and sends notification e-mails for derived managers, using the mail settings given to the
 * constructor. SendEMail drops blank recipients and returns early if none are left. Otherwise it
 * builds the message with CreateMessage, gets an SMTP client for the settings from
 * EMailDeliveryTool and sends. Send failures are rethrown as EMailDeliveryException, with the
 * original exception kept as the inner one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Mail;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Notifications;
using log4net;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Base of the managers that send notification e-mails through the mail server of the
    /// settings, from the administrator address.
    /// </summary>
    [DataContract]
    [Serializable]
    public abstract class BaseEMailNotificationManager
    {
        protected readonly ILog _logger;
        private readonly EMailNotificationsSettings _settings;

        protected BaseEMailNotificationManager(EMailNotificationsSettings settings)
        {
            // GetType gives the runtime type, so each derived manager logs under its own class
            // name rather than this base class.
            _logger = LogManager.GetLogger(GetType());
            _settings = settings;
        }

        protected EMailNotificationsSettings Settings
        {
            get { return _settings; }
        }

        /// <summary>
        /// Builds the message: from the administrator address, one To per non-empty recipient,
        /// UTF-8 subject and body, the attachments.
        /// </summary>
        protected MailMessage CreateMessage(IEnumerable<string> recipients, string subject, string body,
            IEnumerable<Attachment> attachments, bool isBodyHtml = false)
        {
            // A null settings object fails here too. Without an administrator address there is no
            // From address, so no message can be built.
            if (_settings == null || string.IsNullOrEmpty(_settings.AdminEmail))
                throw new EMailDeliveryException("Administrator e-mail is not defined.");

            // A null subject or body becomes an empty string. UTF-8 keeps non-ASCII text intact.
            var message = new MailMessage
            {
                From = new MailAddress(_settings.AdminEmail),
                Subject = subject ?? string.Empty,
                SubjectEncoding = Encoding.UTF8,
                Body = body ?? string.Empty,
                BodyEncoding = Encoding.UTF8,
                IsBodyHtml = isBodyHtml
            };
            // Null and whitespace-only entries are skipped and the rest are trimmed, so three
            // entries where one is blank and one is null give a single To.
            foreach (var recipient in (recipients ?? Enumerable.Empty<string>()).Where(r => !string.IsNullOrWhiteSpace(r)))
                message.To.Add(recipient.Trim());
            // The message takes the attachments, and disposing the message in SendEMail disposes
            // them as well.
            foreach (var attachment in attachments ?? Enumerable.Empty<Attachment>())
                message.Attachments.Add(attachment);
            return message;
        }

        /// <summary>
        /// Sends one e-mail to all recipients; nothing is sent when there is no recipient.
        /// Failures come back as EMailDeliveryException.
        /// </summary>
        protected void SendEMail(IEnumerable<string> recipients, string subject, string body,
            List<Attachment> attachments, bool isBodyHtml = false)
        {
            // Filtered here as well so the empty case is found and logged before any message or
            // SMTP client is created.
            var addresses = (recipients ?? Enumerable.Empty<string>()).Where(r => !string.IsNullOrWhiteSpace(r)).ToList();
            if (addresses.Count == 0)
            {
                _logger.Info("No recipients, e-mail is not sent.");
                return;
            }

            // The message and the client are both disposed when sending ends, whether it succeeded
            // or threw.
            using (var message = CreateMessage(addresses, subject, body, attachments, isBodyHtml))
            using (var client = EMailDeliveryTool.GetSMTPClient(_settings))
            {
                try
                {
                    client.Send(message);
                    _logger.InfoFormat("E-mail \"{0}\" sent to {1}.", message.Subject, string.Join(", ", addresses));
                }
                catch (InvalidOperationException e)
                {
                    // SmtpClient.Send throws InvalidOperationException when no host is set, so
                    // that case is reported as a missing server.
                    throw new EMailDeliveryException("SMTP server is not defined.", e);
                }
                catch (SmtpFailedRecipientException e)
                {
                    // SmtpFailedRecipientException derives from SmtpException, so it must be
                    // caught before the broader handler to keep its own message.
                    throw new EMailDeliveryException("The message could not be delivered to one or more of the recipients", e);
                }
                catch (SmtpException e)
                {
                    throw new EMailDeliveryException("The connection to the SMTP server failed.", e);
                }
            }
        }
    }
}
