using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AlertMessages;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Builders
{
    /// <summary>
    /// Sends alert messages by e-mail through the base manager; whether anything is sent is fixed
    /// at construction from the settings.
    /// </summary>
    public class AlertMessageEMailNotificationManager : BaseEMailNotificationManager
    {
        private readonly bool _sendAlert;
        private readonly string _viewerURL;

        public AlertMessageEMailNotificationManager(EMailNotificationsSettings settings)
            : base(settings)
        {
            _sendAlert = settings.SentEMailOnAlertMessage;
            _viewerURL = settings.ViewerUrl;
        }

        /// <summary>
        ///     This method creates and returns alert message EMail Notification Manager.
        /// </summary>
        public static AlertMessageEMailNotificationManager CreateManager(EMailNotificationsSettings settings)
        {
            return new AlertMessageEMailNotificationManager(settings);
        }

        /// <summary>
        ///     This method sends alert message to the distribution list described in
        ///     alert message settings.
        /// </summary>
        /// <param name="alertMessage"> Alert message description. </param>
        public void SendAlertMessage(BaseAlertMessage alertMessage)
        {
            // When alert e-mails are disabled in settings the call only logs and returns, so
            // callers need no check of their own.
            if (!_sendAlert)
            {
                _logger.Info("Send alert is disabled.");
                return;
            }

            // The subject is the alert name followed by the optional subject addon; a null addon
            // adds nothing.
            SendEMail(alertMessage.EMailSettings.SendToEmails,
                      alertMessage.Name + (alertMessage.EMailSettings.AddonToSubject ?? string.Empty), GetBody(alertMessage),
                      new List<Attachment>());
        }

        /// <summary>
        /// Sends several alerts in one e-mail to the group's delivery addresses; the subject is
        /// taken from the first alert only.
        /// </summary>
        public void SendAlertMessages(GroupAlertMessage alertMessage)
        {
            if (!_sendAlert)
            {
                _logger.Info("Send alert is disabled.");
                return;
            }

            // An empty group sends nothing, which also keeps the index of the first alert below
            // valid.
            if (alertMessage.AlertMessages.Count == 0)
                return;

            // Bodies are separated by one blank line.
            SendEMail(alertMessage.DeliveryAdresses, alertMessage.AlertMessages[0].Name,
                      string.Join($"{Environment.NewLine}{Environment.NewLine}", alertMessage.AlertMessages.Select(GetBody)),
                      new List<Attachment>());
        }

        /// <summary>
        ///     This method generate body of MAIL from alert message.
        /// </summary>
        private string GetBody(BaseAlertMessage alertMessage)
        {
            // Placeholders in the template are written as the field name in square brackets, for
            // example "[Status]" or "[MessageUrl]", and each is replaced by its value.
            var alertMessageList = new List<WSCallFieldParam>
            {
                new WSCallFieldParam {Name = EWSAlertFields.Status.ToString(), Value = alertMessage.State.ToString()},
                new WSCallFieldParam
                {
                    Name = EWSAlertFields.MessageUrl.ToString(),
                    Value =
                        $"{_viewerURL}AlertMessageView.aspx?AlertMessageId={alertMessage.Id.ToString("N")}&AlertType={alertMessage.AlertType}"
                },
                new WSCallFieldParam {Name = EWSAlertFields.ViewerUrl.ToString(), Value = _viewerURL + "Default.aspx"},
                new WSCallFieldParam {Name = EWSAlertFields.Reason.ToString(), Value = alertMessage.EMailSettings.Reason}
            };

            // Replacements run in list order, each on the output of the previous one, so a value
            // that itself holds a bracketed field name is replaced again by a later entry.
            return alertMessageList.Aggregate(alertMessage.Template,
                                              (current, alertMessageParam) => current.Replace("[" + alertMessageParam.Name + "]", alertMessageParam.Value));
        }
    }
}
