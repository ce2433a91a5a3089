/*
 * Validates and completes user accounts before save, maps imported users and their roles onto the
 * target storage, and blocks deletion of the default administrator. Role ids that no longer exist
 * are dropped from a user on save and on import.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Builders
{
    internal class InsightUserBuilder : BaseInsightObjectBuilder<InsightUser>
    {
        protected override void InternalBeforeSave(InsightUser user, IDocumentStorage storage, User currentUser, StorageContext context)
        {
            base.InternalBeforeSave(user, storage, currentUser, context);

            // Role ids are gathered by type name, and unknown ones are removed before the checks
            // below, so the role list is pruned even when the save then throws.
            HashSet<Guid> roles = storage.GetAllDocuments("Role").Select(r => r.Id).ToHashSet();
            user.UserRoles.RemoveAll(r => !roles.Contains(r));

            if (string.IsNullOrEmpty(user.Login))
            {
                throw new Exception("Login can't be empty.");
            }

            // All users are loaded once and used for both the id lookup and the login lookup.
            var allUsers = storage.GetAllDocuments<InsightUser>();
            InsightUser existingUser = allUsers.FirstOrDefault(u => u.Id == user.Id);
            InsightUser userWithNewLogin = allUsers.FirstOrDefault(u => u.Login == user.Login);
            if (userWithNewLogin != null)
            {
                // A login clash fails when the user is new or another user owns the login.
                // Example: user X renamed to X's own current login passes; renaming it to user Y's
                // login throws.
                if (existingUser == null || existingUser.Id != userWithNewLogin.Id)
                {
                    throw new Exception("The user '" + user.Login + "' already exists.");
                }
            }

            // A new user must have a password; an existing user saved with an empty password keeps
            // the stored password and user type.
            if (existingUser == null)
            {
                if (string.IsNullOrEmpty(user.Password))
                {
                    throw new Exception("Password can't be empty.");
                }
            }
            else
            {
                if (string.IsNullOrEmpty(user.Password))
                {
                    user.Password = existingUser.Password;
                    user.UserType = existingUser.UserType;
                }
            }
        }

        public override void FillReferences(InsightUser user, ReferenceResolver referenceResolver)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            if (referenceResolver == null)
            {
                throw new ArgumentNullException("referenceResolver");
            }

            base.FillReferences(user, referenceResolver);
            user.UserRoles.ForEach(roleId => referenceResolver.AddReference<Role>(roleId));
        }

        public override void UpdateReferences(InsightUser user, ReferenceResolver referenceResolver)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            if (referenceResolver == null)
            {
                throw new ArgumentNullException("referenceResolver");
            }

            base.UpdateReferences(user, referenceResolver);

            IDocumentStorage storage = referenceResolver.Storage;

            InsightUser userWithTheSameLogin = storage.GetAllDocuments<InsightUser>()
                                                      .FirstOrDefault(u => u.Login == user.Login);

            // An imported user whose login matches a stored user with a different id takes that
            // stored id, so the import updates the existing account.
            if (userWithTheSameLogin != null && userWithTheSameLogin.Id != user.Id) //this user is only renamed in the source
            {
                user.Id = userWithTheSameLogin.Id;
            }

            // Each role id is remapped; ids the resolver maps to Guid.Empty are dropped.
            user.UserRoles =
                user.UserRoles.Select(roleId => referenceResolver.GetReferenceId<Role>(roleId))
                    .Where(roleId => roleId != Guid.Empty).ToList();
        }

        public override void BeforeDelete(IDocumentStorage storage, Guid id, User user)
        {
            // Only the fixed default administrator id is protected; other users go on to the base
            // check.
            if (id == AdministratorUser.DefaultStudioUserId)
            {
                throw new IxbedorSecurityException("Default administrator can not be deleted.");
            }
            base.BeforeDelete(storage, id, user);
        }
    }
}
