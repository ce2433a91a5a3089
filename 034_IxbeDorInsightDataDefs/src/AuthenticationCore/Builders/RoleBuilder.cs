/*
 * Keeps role documents consistent with the rest of the storage. Deleting a role strips its id from
 * every InsightUser's UserRoles and saves those users again. FillReferences lists what a role
 * depends on: its theme, its connection, three per-device default projects and its access-rights
 * projects. UpdateReferences maps those ids through the resolver and sets the role's priority one
 * above all stored roles. It also rewrites access-right keys whose leading project id changed,
 * merging any key clashes.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.StylesAndThemes;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Builders
{
    internal class RoleBuilder : BaseInsightObjectBuilder<Role>
    {
        public override void AfterDelete(IDocumentStorage storage, Guid id, User currentUser)
        {
            base.AfterDelete(storage, id, currentUser);
            DeleteRoleFromUsers(storage, id, currentUser);
        }

        private static void DeleteRoleFromUsers(IDocumentStorage storage, Guid id, User currentUser)
        {
            // The query is lazy. Each matching user loses the role id and is saved with
            // currentUser; users without the role are not written.
            var users = storage.GetAllDocuments<InsightUser>().Where(u => u.UserRoles.Contains(id));

            foreach (var user in users)
            {
                user.UserRoles.Remove(id);
                storage.SaveDocument(user, currentUser);
            }
        }

        public override void FillReferences(Role role, ReferenceResolver referenceResolver)
        {
            if (role == null)
            {
                throw new ArgumentNullException(nameof(role));
            }
            if (referenceResolver == null)
            {
                throw new ArgumentNullException(nameof(referenceResolver));
            }
            base.FillReferences(role, referenceResolver);

            referenceResolver.AddReference<DashboardTheme>(role.DefaultThemeId);
            referenceResolver.AddReference<Connection>(role.SourceId);
            referenceResolver.AddReference<ProjectDefinition>(role.DefaultForPC.ProjectId);
            referenceResolver.AddReference<ProjectDefinition>(role.DefaultForPhone.ProjectId);
            referenceResolver.AddReference<ProjectDefinition>(role.DefaultForPad.ProjectId);
            // A project is referenced when its plain id string is a key of AccessRights.
            referenceResolver.AddReferences<ProjectDefinition>(project => role.AccessRights.ContainsKey(project.Id.ToString()));
        }

        public override void UpdateReferences(Role role, ReferenceResolver referenceResolver)
        {
            if (role == null)
            {
                throw new ArgumentNullException(nameof(role));
            }
            if (referenceResolver == null)
            {
                throw new ArgumentNullException("referenceResolver");
            }
            base.UpdateReferences(role, referenceResolver);
            var storage = referenceResolver.Storage;
            var roles = storage.GetAllDocuments<Role>();
            // Priority is one above the highest stored priority, or 0 when no roles are stored:
            // stored priorities 2 and 5 give 6.
            role.Priority = roles.Length > 0 ? roles.Max(r => r.Priority) + 1 : 0;

            role.DefaultThemeId = referenceResolver.GetReferenceId<DashboardTheme>(role.DefaultThemeId);
            role.SourceId = referenceResolver.GetReferenceId<Connection>(role.SourceId);
            role.DefaultForPC.ProjectId = referenceResolver.GetProjectReferenceId(role.DefaultForPC.ProjectId);
            role.DefaultForPhone.ProjectId = referenceResolver.GetProjectReferenceId(role.DefaultForPhone.ProjectId);
            role.DefaultForPad.ProjectId = referenceResolver.GetProjectReferenceId(role.DefaultForPad.ProjectId);
            SetAccessRightReferences(role, referenceResolver);
        }

        private void SetAccessRightReferences(Role role, ReferenceResolver referenceResolver)
        {
            HashSet<Guid> oldProjectIds = new HashSet<Guid>();
            foreach (var key in role.AccessRights.Keys)
            {
                Guid projectId;
                // Only the text before the first ':' is parsed, and a key whose first segment is
                // not a Guid is ignored. The set keeps each project once even when several keys
                // share it.
                if (Guid.TryParse((key.Split(':'))[0], out projectId))
                {
                    oldProjectIds.Add(projectId);
                }
            }

            foreach (var oldProjectId in oldProjectIds)
            {
                // ReplaceProjectId ignores an id that maps to itself or to Guid.Empty, so those
                // keys stay as they are.
                var newProjectId = referenceResolver.GetDocumentId(oldProjectId);
                ReplaceProjectId(role, oldProjectId, newProjectId);
            }
        }

        private static void ReplaceProjectId(Role role, Guid oldProjectId, Guid newProjectId)
        {
            if (oldProjectId == newProjectId || newProjectId == Guid.Empty)
            {
                return;
            }

            string oldKey = oldProjectId.ToString();
            // Matches every key that contains the old id text anywhere, and copies the matches to
            // a list because the loop below adds and removes dictionary entries.
            var projectRights = role.AccessRights.Where(right => right.Key.Contains(oldKey)).ToList();
            foreach (var projectRight in projectRights)
            {
                if (role.AccessRights.ContainsKey(projectRight.Key))
                {
                    // Every occurrence of the old id text is replaced and the rest of the key
                    // stays: "old:x" becomes "new:x".
                    string newKey = projectRight.Key.Replace(oldKey, newProjectId.ToString());
                    int value = role.AccessRights[projectRight.Key];
                    if (role.AccessRights.TryGetValue(newKey, out int existValue))
                    {
                        // On a clash with an existing new key, && binds before ||. An existing
                        // ViewOnly always stays, and an existing Execute stays unless the moved
                        // value is ViewOnly; any other existing value is overwritten. So a moved
                        // Execute landing on ViewOnly keeps ViewOnly, and a moved ViewOnly landing
                        // on Execute writes ViewOnly.
                        if (existValue == (int)Role.RoleAccessRight.ViewOnly || existValue == (int)Role.RoleAccessRight.Execute && value != (int)Role.RoleAccessRight.ViewOnly)
                        {
                            value = existValue;
                        }
                    }

                    role.AccessRights[newKey] = value;
                    role.AccessRights.Remove(projectRight.Key);
                }
            }
        }
    }
}
