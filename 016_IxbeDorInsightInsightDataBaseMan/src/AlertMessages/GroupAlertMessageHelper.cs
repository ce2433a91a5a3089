/*
 * Reads, saves and deletes alert messages grouped by their AlertId, under the cache's
 * alert-message read/write lock. Each group is built on the fly from every stored
 * BaseAlertMessage, so groups themselves are never stored. Before a save, CheckCount keeps the
 * store within MaxCount by deleting the oldest messages, or all of them. After the write lock is
 * released, the new messages are handed to the e-mail notification manager. They are also sent
 * through the base helper when they list recipient addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.AlertMessages.Builders;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Builders;
using IxbeDor.Insight.InsightDataBaseManager.Code.AlertMessages;
using log4net;

namespace IxbeDor.Insight.InsightDataBaseManager.AlertMessages
{
	public class GroupAlertMessageHelper : LockInsightObjectHelper<GroupAlertMessage>
	{
	    /// <summary>
	    /// Read once when the type is initialised; it falls back to 1000 when the setting does not
	    /// parse as an integer.
	    /// </summary>
	    private static readonly int MaxCount = ReadMaxCount();

		public override List<GroupAlertMessage> GetAll(User user, InsightServiceCache cache)
		{
			using (cache.AlertMessagesLock.LockRead())
			{
				// Every stored message is loaded and grouped by AlertId; a group's Name comes from
				// its first message, which always exists because groups are non-empty.
				return GetAllAlertMessages(cache.Storage)
					.GroupBy(message => message.AlertId)
					.Select(messages => new GroupAlertMessage
					{
						Id = messages.Key,
						Name = messages.FirstOrDefault().Name,
						AlertMessages = messages.ToList()
					})
					.ToList();
			}
		}

	    private static int ReadMaxCount()
	    {
	        int result;
	        if (!Int32.TryParse(SettingsManager.GetSetting("Insight.Alerts.MaxNumberOfAlertMessages"), out result))
	            result = 1000;

	        return result;
	    }

		private static IEnumerable<BaseAlertMessage> GetAllAlertMessages(IDocumentStorage storage)
		{
			return storage.GetAllDocuments<BaseAlertMessage>();
		}

		public override GroupAlertMessage GetById(User user, InsightServiceCache cache, Guid id)
		{
			using (cache.AlertMessagesLock.LockRead())
			{
				// Only Id and the matching messages are set; an id with no messages yields a group
				// with an empty list.
				var messages = GetAllAlertMessages(cache.Storage).Where(message => message.AlertId == id);
				return new GroupAlertMessage
				{
					Id = id,
					AlertMessages = messages.ToList()
				};
			}
		}

		public override void Save(User user, InsightServiceCache cache, GroupAlertMessage alertMessage)
		{
			// Pruning runs before the write lock is taken, so stored plus new messages stay within
			// MaxCount.
			CheckCount(user, cache, alertMessage.AlertMessages.Count);

			using (cache.AlertMessagesLock.LockWrite())
			{
				foreach (var message in alertMessage.AlertMessages)
					cache.Storage.SaveDocument(message, user);
			}
			// Send failures are logged and swallowed; the messages saved above stay saved.
			try
			{
				AlertMessageEMailNotificationManager.CreateManager(InsightObjectFactory.GetAll<EMailNotificationsSettings>(user, cache).FirstOrDefault()).SendAlertMessages(alertMessage);

			    foreach (var message in alertMessage.AlertMessages)
			    {
			        if (message.EMailSettings?.SendToEmails != null && message.EMailSettings.SendToEmails.Count > 0)
			            BaseAlertMessageHelper<BaseAlertMessage>.SendAlert(user, cache, message);
			    }
			}
		    catch (Exception e)
			{
		        Session.Logger.Error("Cann't send e-mail.", e);
			}
		}

		public override void Delete(User user, InsightServiceCache cache, Guid id)
		{
			using (cache.AlertMessagesLock.LockWrite())
			{
				DeleteByAlertId(cache.Storage, user, id);
			}
		}

		public static void DeleteByAlertId(IDocumentStorage storage, User user, Guid alertId)
		{
			var alerts = GetAllAlertMessages(storage).Where(alert => alert.AlertId == alertId);

			foreach (var message in alerts)
				storage.Delete(message.Id, user);
		}

		public static void CheckCount(User user, InsightServiceCache cache, int countToSave)
		{
			// Example with MaxCount 1000: saving 1000 or more clears the whole store; with 990
			// stored and 20 to save, the 10 oldest are removed.
			if (countToSave >= MaxCount)
			{
				RemoveAllAlerts(cache.Storage, user);
				return;
			}
			if (cache.Storage.GetAllDocuments<BaseAlertMessage>().Length + countToSave > MaxCount)
				RemoveOldAlertMessages(cache.Storage, user, cache.Storage.GetAllDocuments<BaseAlertMessage>().Length + countToSave - MaxCount);
		}

		private static void RemoveAllAlerts(IDocumentStorage storage, User user)
		{
			Session.Logger.Info("Saving alert messages count more than max count. Removing all current alert messages...");
			foreach (var alertMessage in GetAllAlertMessages(storage))
			{
				storage.Delete(alertMessage.Id, user);
			}
		}

		private static void RemoveOldAlertMessages(IDocumentStorage storage, User user, int countToDelete)
		{
			var sortedAlerts = GetAllAlertMessages(storage).ToList();
			// Sorted ascending by Moment, so Take picks the oldest messages first.
			sortedAlerts.Sort(Comparer<BaseAlertMessage>.Create((m1, m2) => DateTime.Compare(m1.Moment, m2.Moment)));
			foreach (var alert in sortedAlerts.Take(countToDelete))
			{
				storage.Delete(alert.Id, user);
			}
		}
	}
}
