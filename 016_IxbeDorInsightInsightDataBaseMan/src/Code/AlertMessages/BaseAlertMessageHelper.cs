/*
 * Saves alert messages through the base document helper, then emails the message when its email
 * settings give a reason of Reassigned or Escalated and list recipients. After that attempt the
 * settings are cleared on the object. Send failures are logged, not thrown, so a save still
 * completes when mail fails.
 */
using System;
using System.Linq;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Builders;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;

namespace IxbeDor.Insight.InsightDataBaseManager.Code.AlertMessages
{
	class BaseAlertMessageHelper<T>: BaseDocumentHelper<T> where T: BaseAlertMessage
	{
		/// <summary>
		/// Only these two reasons trigger an email. Array.IndexOf matches them exactly and is
		/// case-sensitive.
		/// </summary>
		private static readonly string[] AlertReasons = {"Reassigned", "Escalated"};
        
		public override void Save(User user, InsightServiceCache cache, T alertMessage)
		{
			base.Save(user, cache, alertMessage);
			if (!NeedSendAlert(alertMessage)){
				return;
			}
            SendAlert(user, cache, alertMessage);
		    // SendAlert catches every exception, so this line runs after any send attempt,
		    // successful or not.
		    alertMessage.EMailSettings = null;
		}


		public static void SendAlert(User user, InsightServiceCache cache, T alertMessage) 
        {
			try
			{
				Session.Logger.InfoFormat("AlertMessage sending: {{Id={0}}}", alertMessage.Id);

				// FirstOrDefault yields null when no EMailNotificationsSettings object exists.
				// That null is passed straight to CreateManager.
				AlertMessageEMailNotificationManager notificationManager = AlertMessageEMailNotificationManager.CreateManager(
					InsightObjectFactory.GetAll<EMailNotificationsSettings>(user, cache).FirstOrDefault());

				notificationManager.SendAlertMessage(alertMessage);

				Session.Logger.InfoFormat("AlertMessage sended: {{Id={0}}}", alertMessage.Id);
			}
			catch (Exception exc)
			{
				Session.Logger.Error(string.Format("AlertMessage send error: {{Id={0}}}", alertMessage.Id), exc);
			}
		}

		private static bool NeedSendAlert(T alertMessage)
		{
			EMailSettings settings = alertMessage.EMailSettings;
			if (settings == null)
			{
				return false;
			}
			if (Session.Logger.IsInfoEnabled)
			{
				Session.Logger.InfoFormat("AlertMessage: {{Id={0},Reason={1}}}", alertMessage.Id, settings.Reason);
			}
			// Both conditions must hold: a matching reason with null SendToEmails still returns
			// false.
			return Array.IndexOf(AlertReasons, settings.Reason) >= 0 && settings.SendToEmails != null;
		}
	}
}
