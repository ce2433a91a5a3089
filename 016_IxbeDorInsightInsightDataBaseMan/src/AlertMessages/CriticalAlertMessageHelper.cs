/*
 * Lists the open critical alerts a user may see. Under a read lock on the alert cache it scans
 * every stored BaseAlertMessage, keeps those with Critical severity, a non-Resolved state and a
 * passing CheckAlert for the user, and wraps each one in a new CriticalAlertMessage.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.InsightDataBaseManager.AlertMessages
{
    public class CriticalAlertMessageHelper : LockInsightObjectHelper<CriticalAlertMessage>
    {
        public override List<CriticalAlertMessage> GetAll(User user, InsightServiceCache cache)
        {
            // ToList runs inside the using block, so the whole lazy query is evaluated while the
            // read lock is held.
            using (cache.AlertMessagesLock.LockRead())
            {
                // Any alert state except Resolved counts as open here.
                return cache.Storage.GetAllDocuments<BaseAlertMessage>().Where(message => message.State != EAlertStatus.Resolved 
                && message.Severity == EAlertSeverityType.Critical && BaseAlertMessage.CheckAlert(message, user))
                        .Select(message => new CriticalAlertMessage() { AlertMessage = message } ).ToList();
            }
        }

        public override CriticalAlertMessage GetById(User user, InsightServiceCache cache, Guid id)
        {
            throw new NotImplementedException();
        }

        public override void Save(User user, InsightServiceCache cache, CriticalAlertMessage obj)
        {
            throw new NotImplementedException();
        }
    }
}
