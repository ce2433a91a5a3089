/*
 * Limits the roles a non-admin user sees to those they belong to, and handles a role's cross
 * references for export and import. FillReferences records names for the theme, connection,
 * default projects and access-right projects a role points to. On import, UpdateReferences gives
 * the role a new top priority, remaps each of those ids to local objects, and then rewrites
 * access-right keys whose project must be matched by name.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.InsightDataBaseManager.Authentication
{
    public class RoleHelper : BaseDocumentHelper<Role>
    {
        /// <summary>
        /// Admins see every document the base filter passes; others see only roles whose Id is in
        /// their MemberOf.
        /// </summary>
        internal override IEnumerable<Role> FilterDocuments(User user, IEnumerable<Role> documents)
        {
            var res = base.FilterDocuments(user, documents);
            return user.IsAdmin ? res : res.Where(role => user.MemberOf.Contains(role.Id));
        }

        public override List<Role> GetAll(User user, InsightServiceCache cache)
        {
            // Applies the same membership filter to the base list, so callers of GetAll such as
            // UpdateReferences see only the user's roles unless the user is an admin.
            var res = base.GetAll(user, cache);
            if (!user.IsAdmin)
                res = res.Where(role => user.MemberOf.Contains(role.Id)).ToList();
            return res;
        }

        protected override void FillReferences(User user, InsightServiceCache cache, Role role, Dictionary<Guid, string> idsToName)
        {
            base.FillReferences(user, cache, role, idsToName);
            idsToName[role.DefaultThemeId] = InsightObjectFactory.GetObjectName<DataDefs.StylesAndThemes.DashboardTheme>(user, cache, role.DefaultThemeId);
            idsToName[role.SourceId] = InsightObjectFactory.GetObjectName<Connection>(user, cache, role.SourceId);
            idsToName[role.DefaultForPC.ProjectId] = InsightObjectFactory.GetObjectName<ProjectDefinition>(user, cache, role.DefaultForPC.ProjectId);
            idsToName[role.DefaultForPhone.ProjectId] = InsightObjectFactory.GetObjectName<ProjectDefinition>(user, cache, role.DefaultForPhone.ProjectId);
            idsToName[role.DefaultForPad.ProjectId] = InsightObjectFactory.GetObjectName<ProjectDefinition>(user, cache, role.DefaultForPad.ProjectId);
            // Only project definitions named by an access-right key are added to the map, with the
            // key matched against the id's string form.
            foreach (var definition in InsightObjectFactory.GetAll<ProjectDefinition>(user, cache))
            {
                if (role.AccessRights.ContainsKey(definition.Id.ToString()))
                {
                    idsToName[definition.Id] = definition.Name;
                }
            }
        }

        protected override void UpdateReferences(User user, InsightServiceCache cache, Role role, Dictionary<Guid, string> idsToName, HashSet<Guid> importedObjectIds)
        {
            base.UpdateReferences(user, cache, role, idsToName, importedObjectIds);
            var roles = GetAll(user, cache);
            // The imported role ranks above all roles visible to this user: existing priorities 0,
            // 3 and 5 give 6, and no roles give 0.
            role.Priority = roles.Count > 0 ? roles.Max(r => r.Priority) + 1 : 0;
            role.DefaultThemeId = InsightObjectFactory.GetReferenceId<DataDefs.StylesAndThemes.DashboardTheme>(user, cache, role.DefaultThemeId, idsToName, importedObjectIds);
            role.SourceId = InsightObjectFactory.GetReferenceId<Connection>(user, cache, role.SourceId, idsToName, importedObjectIds);
            role.DefaultForPC.ProjectId = InsightObjectFactory.GetReferenceId<ProjectDefinition>(user, cache, role.DefaultForPC.ProjectId, idsToName, importedObjectIds);
            role.DefaultForPhone.ProjectId = InsightObjectFactory.GetReferenceId<ProjectDefinition>(user, cache, role.DefaultForPhone.ProjectId, idsToName, importedObjectIds);
            role.DefaultForPad.ProjectId = InsightObjectFactory.GetReferenceId<ProjectDefinition>(user, cache, role.DefaultForPad.ProjectId, idsToName, importedObjectIds);

            SetAccessRightReferences(user, cache, role, idsToName, importedObjectIds);
        }

        private void SetAccessRightReferences(User user, InsightServiceCache cache, Role role, Dictionary<Guid, string> idsToName, HashSet<Guid> importedObjectIds)
        {
            // ToDictionary throws if two project definitions share a name.
            var definitionByName = InsightObjectFactory.GetAll<ProjectDefinition>(user, cache).ToDictionary(definition => definition.Name);
            foreach (var pair in idsToName)
            {
                // An id is remapped only if it is an access-right key, has no local project
                // definition, and carries a name that matches a local definition.
                if (role.AccessRights.ContainsKey(pair.Key.ToString()) && InsightObjectFactory.GetById<ProjectDefinition>(user, cache, pair.Key) == null && pair.Value != null && definitionByName.TryGetValue(pair.Value, out var projectDefinition))
                {
                    // The matching rights are copied to a list first because the dictionary is
                    // modified inside the loop.
                    foreach (var right in role.AccessRights.Where(right => right.Key.Contains(pair.Key.ToString())).ToList())
                    {
                        if (role.AccessRights.ContainsKey(right.Key))
                        {
                            // The value moves to a key in which the old id text is replaced by the
                            // local definition's id, and then the old key is dropped.
                            role.AccessRights[right.Key.Replace(pair.Key.ToString(), projectDefinition.Id.ToString())] = role.AccessRights[right.Key];
                            role.AccessRights.Remove(right.Key);
                        }
                    }
                }
            }
        }
    }
}
