/*
 * Groups the user's unresolved process alerts by process id. GetAll scans all stored alerts under
 * the alert read lock, keeps ProcessAlertMessage instances that are not Resolved and pass
 * CheckAlert, and builds one group per ProcessId. GetById applies the same filter for a single
 * process.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.InsightDataBaseManager.AlertMessages
{
    public class GroupProcessAlertMessageHelper : LockInsightObjectHelper<GroupProcessAlertMessage>
    {
        public override List<GroupProcessAlertMessage> GetAll(User user, InsightServiceCache cache)
        {
            using (cache.AlertMessagesLock.LockRead())
            {
                // For example, open alerts on processes A, A and B give two groups: A with two
                // alerts and B with one. Each group takes its Name from its first alert.
                return cache.Storage.GetAllDocuments<BaseAlertMessage>()
                    .Where(message => message is ProcessAlertMessage
                    && message.State != EAlertStatus.Resolved
                    && BaseAlertMessage.CheckAlert(message, user))
                    .GroupBy(message => ((ProcessAlertMessage)message).ProcessId)
                    .Select(messages => new GroupProcessAlertMessage {
                        Id = messages.Key,
                        Name = messages.FirstOrDefault()?.Name,
                        AlertMessages = messages.ToList() }).ToList();
            }
        }

        public override GroupProcessAlertMessage GetById(User user, InsightServiceCache cache, Guid id)
        {
            using (cache.AlertMessagesLock.LockRead())
            {
                var messages = cache.Storage.GetAllDocuments<BaseAlertMessage>()
                   .Where(message => message is ProcessAlertMessage
                   && message.State != EAlertStatus.Resolved
                   && ((ProcessAlertMessage)message).ProcessId == id
                   && BaseAlertMessage.CheckAlert(message, user));
                // A group is returned even when no alert matches, with an empty list and no Name
                // set.
                return new GroupProcessAlertMessage { Id = id, AlertMessages = messages.ToList() };
            }
        }

        public override void Save(User user, InsightServiceCache cache, GroupProcessAlertMessage obj)
        {
            throw new NotImplementedException("Cann't save group prosecc alert message");
        }
    }
}
