/*
 * Lists, under the alert-message read lock, every stored alert message that is not Resolved and
 * that BaseAlertMessage.CheckAlert accepts for the user. Each message is wrapped in its own
 * NotResolvedAlertMessage.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.InsightDataBaseManager.AlertMessages
{
	public class NotResolvedAlertMessageHelper : LockInsightObjectHelper<NotResolvedAlertMessage>
	{
		public override List<NotResolvedAlertMessage> GetAll(User user, InsightServiceCache cache)
		{
			using (cache.AlertMessagesLock.LockRead())
			{
				// Messages are not grouped by AlertId here, so one alert can appear several times.
				return GetAllAlertMessages(cache.Storage)
					.Where(message => message.State != EAlertStatus.Resolved && BaseAlertMessage.CheckAlert(message, user))
					.Select(message => new NotResolvedAlertMessage { AlertMessage = message })
					.ToList();
			}
		}

		private static IEnumerable<BaseAlertMessage> GetAllAlertMessages(IDocumentStorage storage)
		{
			return storage.GetAllDocuments<BaseAlertMessage>();
		}
	}
}
