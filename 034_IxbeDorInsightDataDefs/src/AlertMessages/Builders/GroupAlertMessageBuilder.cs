/*
 * When a group alert message is deleted, every BaseAlertMessage whose AlertId equals the deleted
 * id is deleted too, on behalf of the same user. No document references are reported for group
 * alerts.
 */
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.AlertMessages.Builders
{
    public class GroupAlertMessageBuilder : DocumentBuilderBase<GroupAlertMessage>
    {
        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(GroupAlertMessage document, IDocumentStorage storage, StorageContext context)
        {
            return new List<DocumentReferenceInfo>();
        }

        public override void AfterDelete(IDocumentStorage storage, System.Guid id, User user)
        {
            // ToList snapshots all alert messages before the loop starts deleting from the storage
            // they came from.
            foreach (var alert in storage.GetAllDocuments<BaseAlertMessage>().ToList().Where(alert => alert.AlertId == id))
            {
                storage.Delete(alert.Id, user);
            }
        }
    }
}
