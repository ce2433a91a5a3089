/*
 * Hooks alert-message saves so that EMailSettings is null while the document is stored and an
 * e-mail can be sent afterwards. Before the save, the settings are parked in TempEMailSettings.
 * After the save, they are put back; if the reason is listed in AlertReasons and recipients are
 * set, SendAlert mails the alert and both fields are cleared. Sending errors are logged and
 * swallowed, so a failed mail never fails the save. No document references are reported for alert
 * messages.
 */
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using System;
using System.Collections.Generic;

using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Builders;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.Common;
using log4net;

namespace IxbeDor.Insight.DataDefs.AlertMessages.Builders
{
    public class AlertMessageBuilder : DocumentBuilderBase<BaseAlertMessage>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(BaseAlertMessage document, IDocumentStorage storage, StorageContext context)
        {
            return new List<DocumentReferenceInfo>();
        }

        protected override void InternalBeforeSave(BaseAlertMessage document, IDocumentStorage storage, User user, StorageContext context)
        {
            document.TempEMailSettings = document.EMailSettings;
            document.EMailSettings = null;
            // Stamped only on the first save in the Resolved state, using local time; later saves
            // keep the original value.
            if (document.State == EAlertStatus.Resolved && document.ResolvedTime == null)
            {
                document.ResolvedTime = DateTime.Now;
            }
        }

        protected override void InternalAfterSave(BaseAlertMessage document, IDocumentStorage storage, User user)
        {
            // Restored before the check so NeedSendAlert can read it; when no mail is needed, the
            // in-memory document keeps its settings.
            document.EMailSettings = document.TempEMailSettings;
            if (!NeedSendAlert(document))
            {
                return;
            }

            SendAlert(user, storage, document);
            // Clearing both copies makes the settings drive one mail only: a later save of this
            // same instance finds null settings and sends nothing.
            document.EMailSettings = null;
            document.TempEMailSettings = null;
        }

        /// <summary>
        /// Static and public, so it can also be called outside a save. Any exception from loading
        /// the settings, building the manager or sending is logged with the alert id and not
        /// rethrown.
        /// </summary>
        public static void SendAlert(User user, IDocumentStorage cache, BaseAlertMessage alertMessage)
        {
            try
            {
                Logger.InfoFormat("AlertMessage sending: {{Id={0}}}", alertMessage.Id);
                var settings = cache.LoadOrCreateDocument<EMailNotificationsSettings>();
                var manager = AlertMessageEMailNotificationManager.CreateManager(settings);
                manager.SendAlertMessage(alertMessage);
                Logger.InfoFormat("AlertMessage sended: {{Id={0}}}", alertMessage.Id);
            }
            catch (Exception ex)
            {
                Logger.Error($"AlertMessage send error: {{Id={alertMessage.Id}}}", ex);
            }
        }

        private static bool NeedSendAlert(BaseAlertMessage alertMessage)
        {
            var settings = alertMessage.EMailSettings;
            if (settings != null)
            {
                if (Logger.IsInfoEnabled)
                {
                    Logger.InfoFormat("AlertMessage: {{Id={0},Reason={1}}}", alertMessage.Id, settings.Reason);
                }

                // Exact, case-sensitive match: Reason "Escalated" sends when SendToEmails is set,
                // while "escalated" or a null Reason does not.
                return Array.IndexOf(AlertReasons, settings.Reason) >= 0 && settings.SendToEmails != null;
            }

            return false;
        }

        /// <summary>
        /// Protected, so derived builders can log through the same log4net logger.
        /// </summary>
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(AlertMessageBuilder));
        private static readonly string[] AlertReasons = { "Reassigned", "Escalated" };

    }
}
