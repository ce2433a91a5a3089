/*
 * Decides whether a role applies to a user and keeps per-view role rights in step between the
 * ROLEACCESSRIGHTS table and the cached Role documents. Check tries the role's SQL queries against
 * every sub-connection of its source in parallel, and accepts the role on a non-null scalar
 * result; when it has no queries or the queries fail, it falls back to the role's fixed
 * conditions. SetRights holds the cache write lock while it pairs each table delete or insert with
 * the same change in the role's AccessRights. FillReferences records names for the ids a role
 * refers to, and UpdateReferences later uses those names to resolve the ids back to local objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.DBCore.SQLLayer;


namespace IxbeDor.Insight.InsightDataBaseManager.Authentication
{
    public class RoleRightsUtils : BaseDocumentHelper<Role>
    {
        private const string RIGHTS_TABLE = "ROLEACCESSRIGHTS";
        /// <summary>
        /// Column order matches the values InsertRoleRightInDb adds: role id, component id, then
        /// right value. The delete filters use index 0 for the role and index 1 for the component.
        /// </summary>
        private static readonly string[] RIGHTS_TABLE_COLUMNS = new[] { "ROLEID", "COMPONENTID", "RIGHT" };

        /// <summary>
        /// The read lock keeps this enumeration from overlapping SetRights, which changes role
        /// documents under the write lock. ToList materialises the result before the lock is
        /// released.
        /// </summary>
        public static List<Role> FindInsightUserRoles(InsightServiceCache cache, InsightUser insightUser)
        {
            using (cache.CacheLock.LockRead())
                return cache.Storage.GetAllDocuments<Role>().Where(role => insightUser.UserRoles.Contains(role.Id)).ToList();
        }

        /// <summary>
        /// Only these three authentication types consult the role's queries; any other type goes
        /// straight to the fixed conditions. An empty SourceId or a missing or empty connection
        /// returns false without trying the fixed conditions. No queries, or an exception, falls
        /// through to them.
        /// </summary>
        public static bool Check(Role role, ParametersDictionary parameters, List<Connection> connections, EAuthenticationType authenticationType)
        {
            if (authenticationType == EAuthenticationType.ProjectParameters || authenticationType == EAuthenticationType.SingleSignOn ||
                authenticationType == EAuthenticationType.SSOwithProjectParameters)
            {
                if (role.SourceId == Guid.Empty)
                {
                    Session.Logger.DebugFormat("Role \"{0}\" skipped: DB source is empty", role.Name);
                    return false;
                }
                Connection connection = connections.Find(candidate => candidate.Id == role.SourceId);
                if (connection == null || connection.Connections.Count == 0)
                {
                    Session.Logger.DebugFormat("Role \"{0}\" skipped: There are no connections with specified sourceId", role.Name);
                    return false;
                }

                try
                {
                    if (role.Queries.Count > 0)
                    {
                        // One task per sub-connection. They are created unstarted so that all of
                        // them can be started together below.
                        List<Task<object>> tasks = new List<Task<object>>();
                        CancellationTokenSource cts = new CancellationTokenSource();
                        CancellationToken ct = cts.Token;

                        foreach (var conn in connection.Connections)
                        {
                            tasks.Add(new Task<object>(o =>
                            {
                                // The query text is picked by the connection's database type, and
                                // then the parameter values are substituted into it.
                                string query = QueryParser.Parse(role.Queries.GetQuery(conn.Connection.DatabaseType), parameters.Dictionary);

                                var context = new SQLExecutionContext(conn.Connection, query);
                                try
                                {
                                    // Every query shares the same token, so cancelling cts reaches
                                    // all running executions.
                                    context.CancellationToken = ct;
                                    Task<object> queryTask = SQLQueryExecutor.ExecuteScalarAsync(context);
                                    Task.WaitAny(queryTask);
                                    return queryTask.GetResultAndExceptionWithCancel();
                                }
                                finally
                                {
                                    // The connection is closed whether the query succeeded, failed
                                    // or was cancelled.
                                    context.Connection?.Close();
                                }
                            }, ct));
                        }

                        tasks.ForEach(task => task.Start());

                        // GetFirstValue receives cts, whose token all tasks and queries share. A
                        // null value means no query produced a result, and the role is rejected.
                        var queryResult = tasks.GetFirstValue(cts);

                        bool accepted = queryResult != null;
                        Session.Logger.DebugFormat(accepted ? "Role \"{0}\" accepted." : "Role \"{0}\" skipped by query result", role.Name);
                        return accepted;
                    }
                }
                catch (Exception e)
                {
                    Session.Logger.Error(string.Format("Couldn't check role \"{0}\".", role.Name), e);
                }
            }

            // All fixed conditions must hold. A role with no fixed conditions is rejected, not
            // accepted by default.
            bool fixedAccepted = role.FixedRules.Count > 0 && role.FixedRules.All(fixedRule => ConditionCheck(fixedRule, parameters));
            Session.Logger.DebugFormat(fixedAccepted ? "Role \"{0}\" accepted." : "Role \"{0}\" skipped by fixed conditions", role.Name);
            return fixedAccepted;
        }
        
        /// <summary>
        /// Values are compared with case-insensitive ordinal comparison. Equal, NotEqual and In
        /// look only at the first parameter value, and return false when the parameter has no
        /// values, even for NotEqual. In and Include split condition.Value on commas and trim each
        /// entry. For example, Value "Sales, HR" with values ["hr"] matches "HR" and returns true.
        /// Include accepts if any value matches. Other operations return false.
        /// </summary>
        private static bool ConditionCheck(Condition condition, ParametersDictionary parameters)
        {
            var values = parameters.GetValues(condition.Property);
            switch (condition.Operation)
            {
                case EOperation.Equal:
                    return values.Count > 0 && StringComparer.OrdinalIgnoreCase.Compare(values[0], condition.Value) == 0;
                case EOperation.NotEqual:
                    return values.Count > 0 && StringComparer.OrdinalIgnoreCase.Compare(values[0], condition.Value) != 0;
                case EOperation.In:
                    return values.Count > 0 && Array.Find(condition.Value.Split(','), cv => StringComparer.OrdinalIgnoreCase.Compare(cv.Trim(), values[0]) == 0) != null;
                case EOperation.Include:
                    return values.Any(v => Array.Find(condition.Value.Split(','), cv => StringComparer.OrdinalIgnoreCase.Compare(cv.Trim(), v) == 0) != null);
            }

            return false;
        }

        /// <summary>
        /// Removes every role's row for the view, whether it is stored under the bare viewId or
        /// under the project-qualified id.
        /// </summary>
        private static void DeleteViewRightsFromDb(InsightServiceCache cache, Guid projectId, string viewId)
        {
            var delete = new Delete(RIGHTS_TABLE);
            delete.Where = new SQLMathExpression(GetDeleteRightsOperands(delete, projectId, viewId));
            SQLQueryExecutor.ExecuteNonQuery(cache.ConnectionInformation, delete);
        }

        /// <summary>
        /// Builds COMPONENTID = viewId OR COMPONENTID = generated id. Callers that add more
        /// conditions must bracket these operands.
        /// </summary>
        private static ISQLOperand[] GetDeleteRightsOperands(Delete delete, Guid projectId, string viewId)
        {
            return new ISQLOperand[]
            {
                new SQLColumn(delete.From, RIGHTS_TABLE_COLUMNS[1]), SQLOperator.Equal, new SQLConstant(viewId),
                SQLOperator.Or,
                new SQLColumn(delete.From, RIGHTS_TABLE_COLUMNS[1]), SQLOperator.Equal,
                new SQLConstant(AccessRightsHelper.GenerateId(projectId.ToString(), viewId))
            };
        }

        /// <summary>
        /// The component is always written as the project-qualified id, not the bare viewId.
        /// </summary>
        private static void InsertRoleRightInDb(InsightServiceCache cache, Guid projectId, string viewId, KeyValuePair<Guid, int> roleRight)
        {
            var insert = new Insert(RIGHTS_TABLE, RIGHTS_TABLE_COLUMNS);
            insert.Values.Add(new SQLConstant(roleRight.Key));
            insert.Values.Add(new SQLConstant(AccessRightsHelper.GenerateId(projectId.ToString(), viewId)));
            insert.Values.Add(new SQLConstant(Convert.ToInt32(roleRight.Value)));
            SQLQueryExecutor.ExecuteNonQuery(cache.ConnectionInformation, insert);
        }

        /// <summary>
        /// The brackets make the filter ROLEID = key AND (A OR B). Without them, AND would bind
        /// first, and rows of other roles matching the generated id would also be deleted.
        /// </summary>
        private static void DeleteRoleRightFromDb(InsightServiceCache cache, Guid projectId, string viewId, KeyValuePair<Guid, int> roleRight)
        {
            var delete = new Delete(RIGHTS_TABLE);
            delete.Where = new SQLMathExpression(new ISQLOperand[]
            {
                new SQLColumn(delete.From, RIGHTS_TABLE_COLUMNS[0]), SQLOperator.Equal, new SQLConstant(roleRight.Key),
                SQLOperator.And, SQLOperator.LeftBracket
            });
            delete.Where.AddOperands(GetDeleteRightsOperands(delete, projectId, viewId));
            delete.Where.AddOperands(new ISQLOperand[] {SQLOperator.RightBracket });
            SQLQueryExecutor.ExecuteNonQuery(cache.ConnectionInformation, delete);
        }

        /// <summary>
        /// A null dictionary clears the view's rights for every role, both in the table and in the
        /// cache. Otherwise each listed role has its old right deleted. A nonzero value is then
        /// written back, and zero leaves the right removed. For example, {A: 3, B: 0} leaves A with
        /// right 3 and B with none. Ids with no role in storage are skipped.
        /// </summary>
        public static void SetRights(Session session, InsightServiceCache cache, Guid projectId, string viewId, Dictionary<Guid, int> rolesRight)
        {
            using (cache.CacheLock.LockWrite())
            {
                if(rolesRight == null)
                {
                    DeleteViewRightsFromDb(cache, projectId, viewId);
                    DeleteViewRights(session.User, cache, projectId, viewId);
                    return;
                }
                foreach (var roleRight in rolesRight)
                {
                    var role = cache.Storage.LoadDocument<Role>(roleRight.Key);
                    if (role != null)
                    {
                        DeleteRoleRightFromDb(cache, projectId, viewId, roleRight);
                        role.AccessRights.RemoveObjectRight(projectId.ToString(), viewId);
                        if (roleRight.Value != 0)
                        {
                            InsertRoleRightInDb(cache, projectId, viewId, roleRight);
                            role.AccessRights[AccessRightsHelper.GenerateId(projectId.ToString(), viewId)] = roleRight.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies to the cached roles the same removal that DeleteViewRightsFromDb made in the
        /// table.
        /// </summary>
        private static void DeleteViewRights(User user, InsightServiceCache cache, Guid projectId, string viewId)
        {
            foreach (var role in cache.Storage.GetAllDocuments<Role>())
            {
                role.AccessRights.RemoveObjectRight(projectId.ToString(), viewId);
            }
        }

        /// <summary>
        /// Besides the fixed references, project names are recorded only for projects whose id
        /// string is itself a key in the role's AccessRights.
        /// </summary>
        protected override void FillReferences(User user, InsightServiceCache cache, Role role, Dictionary<Guid, string> idsToName)
        {
            base.FillReferences(user, cache, role, idsToName);

            idsToName[role.DefaultThemeId] = InsightObjectFactory.GetObjectName<DashboardTheme>(user, cache, role.DefaultThemeId);
            idsToName[role.SourceId] = InsightObjectFactory.GetObjectName<Connection>(user, cache, role.SourceId);
            idsToName[role.DefaultForPC.ProjectId] = InsightObjectFactory.GetObjectName<ProjectDefinition>(user, cache, role.DefaultForPC.ProjectId);
            idsToName[role.DefaultForPhone.ProjectId] = InsightObjectFactory.GetObjectName<ProjectDefinition>(user, cache, role.DefaultForPhone.ProjectId);
            idsToName[role.DefaultForPad.ProjectId] = InsightObjectFactory.GetObjectName<ProjectDefinition>(user, cache, role.DefaultForPad.ProjectId);
            foreach (var projectDefinition in InsightObjectFactory.GetAll<ProjectDefinition>(user, cache))
            {
                if (role.AccessRights.ContainsKey(projectDefinition.Id.ToString()))
                {
                    idsToName[projectDefinition.Id] = projectDefinition.Name;
                }
            }
        }
        
        protected override void UpdateReferences(User user, InsightServiceCache cache, Role role, Dictionary<Guid, string> idsToName, HashSet<Guid> importedObjectIds)
        {
            base.UpdateReferences(user, cache, role, idsToName, importedObjectIds);

            var allRoles = GetAll(user, cache);
            // The role is placed after all existing priorities. For example, existing 0, 2 and 5
            // give 6, and with no roles the priority is 0.
            role.Priority = allRoles.Count > 0 ? allRoles.Max(r => r.Priority) + 1 : 0;
            role.DefaultThemeId = InsightObjectFactory.GetReferenceId<DashboardTheme>(user, cache, role.DefaultThemeId, idsToName, importedObjectIds);
            role.SourceId = InsightObjectFactory.GetReferenceId<Connection>(user, cache, role.SourceId, idsToName, importedObjectIds);
            role.DefaultForPC.ProjectId = InsightObjectFactory.GetReferenceId<ProjectDefinition>(user, cache, role.DefaultForPC.ProjectId, idsToName, importedObjectIds);
            role.DefaultForPhone.ProjectId = InsightObjectFactory.GetReferenceId<ProjectDefinition>(user, cache, role.DefaultForPhone.ProjectId, idsToName, importedObjectIds);
            role.DefaultForPad.ProjectId = InsightObjectFactory.GetReferenceId<ProjectDefinition>(user, cache, role.DefaultForPad.ProjectId, idsToName, importedObjectIds);

            // Runs after the base class and the references above have been resolved, so idsToName
            // is complete here.
            SetAccessRightReferences(user, cache, role, idsToName, importedObjectIds);
        }

        /// <summary>
        /// Handles access-right keys that name a project id absent locally. The recorded name is
        /// looked up among local projects, and each key containing the old id is rewritten to use
        /// the local project's id.
        /// </summary>
        private void SetAccessRightReferences(User user, InsightServiceCache cache, Role role, Dictionary<Guid, string> idsToName, HashSet<Guid> importedObjectIds)
        {
            var projectsDictionaryByName = InsightObjectFactory.GetAll<ProjectDefinition>(user, cache).ToDictionary(definition => definition.Name);
            foreach (var pair in idsToName)
            {
                if (role.AccessRights.ContainsKey(pair.Key.ToString())
                    && InsightObjectFactory.GetById<ProjectDefinition>(user, cache, pair.Key) == null
                    && pair.Value != null && 
                    projectsDictionaryByName.TryGetValue(pair.Value, out var project))
                {
                    // The ToList snapshot lets keys be added and removed while iterating, which
                    // enumerating the dictionary directly would not allow.
                    foreach (var right in role.AccessRights.Where(right => right.Key.Contains(pair.Key.ToString())).ToList())
                    {
                        if (role.AccessRights.ContainsKey(right.Key))
                        {
                            // Copies the value to the rewritten key, then drops the old key. For
                            // example, a key "old-id" with value 3 becomes "new-id" with value 3.
                            role.AccessRights[right.Key.Replace(pair.Key.ToString(), project.Id.ToString())] = role.AccessRights[right.Key];
                            role.AccessRights.Remove(right.Key);
                        }
                    }
                }
            }
        }
    }
}
