/*
 * Makes each user's UserRoles agree with a RoleUsers document, which pairs a role id with the ids
 * of the users who hold it. After a save, the role is removed from every user and added back only
 * for listed users. The same sync runs after a delete. A user is saved again only when their role
 * count changes.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Builders
{
    internal class RoleUsersBuilder :
        BaseInsightObjectBuilder<RoleUsers>
    {
        protected override void InternalAfterSave(RoleUsers document, IDocumentStorage storage, User currentUser)
        {
            base.InternalAfterSave(document, storage, currentUser);
            UpdateUserRoles(document, storage, currentUser);
        }

        public override void AfterDelete(IDocumentStorage storage, System.Guid id, User currentUser)
        {
            base.AfterDelete(storage, id, currentUser);
            // Runs only if the document can still be loaded after deletion (the storage's cache
            // still holds it); its role is then taken from every user, as from an empty list.
            if (storage.TryLoadDocument(id, out RoleUsers document))
            {
                UpdateUserRoles(new RoleUsers { RoleId = document.RoleId }, storage, currentUser);
            }
        }

        private static void UpdateUserRoles(RoleUsers document, IDocumentStorage storage, User currentUser)
        {
            var userIds = document.UserIds.ToHashSet();
            var users = storage.GetAllDocuments<InsightUser>();
            foreach (var user in users)
            {
                // Comparing counts detects a change: a user who already has the role and is still
                // listed is removed and re-added, ends with the same count, and is not saved.
                int count = user.UserRoles.Count;
                user.UserRoles.Remove(document.RoleId);
                if (userIds.Contains(user.Id))
                {
                    user.UserRoles.Add(document.RoleId);
                }

                if (count != user.UserRoles.Count)
                {
                    storage.SaveDocument(user, currentUser);
                }
            }
        }
    }
}
