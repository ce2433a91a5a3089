/*
 * Lists alerts that are visible to the user, still in the Created state and past their escalation
 * time, wrapping each one in an EscalationAlertMessage. Saving writes the wrapped alert back
 * through the generic factory.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;

namespace IxbeDor.Insight.InsightDataBaseManager.AlertMessages
{
    public class EscalationAlertMessageHelper : LockInsightObjectHelper<EscalationAlertMessage>
    {
        public override List<EscalationAlertMessage> GetAll(User user, InsightServiceCache cache)
        {
            using (cache.AlertMessagesLock.LockRead())
            {
                // Taken once so every alert is compared with the same local-time instant; an
                // escalation time equal to it is not yet due.
                var now = DateTime.Now;
                return cache.Storage.GetAllDocuments<BaseAlertMessage>().Where(message => message.EscalationTime < now 
                && message.State == EAlertStatus.Created && BaseAlertMessage.CheckAlert(message, user))
                        .Select(message => new EscalationAlertMessage() { AlertMessage = message }).ToList();
            }
        }

        public override EscalationAlertMessage GetById(User user, InsightServiceCache cache, Guid id)
        {
            throw new NotImplementedException();
        }

        public override void Save(User user, InsightServiceCache cache, EscalationAlertMessage obj)
        {
            // Only the inner BaseAlertMessage is stored; the wrapper itself is not persisted.
            InsightObjectFactory.Save<BaseAlertMessage>(user, cache, obj.AlertMessage);
        }
    }
}
