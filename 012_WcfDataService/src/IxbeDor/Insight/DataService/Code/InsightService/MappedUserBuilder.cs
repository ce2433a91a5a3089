/*
 * Resolves the signed-in user's id and profile values once roles are known. Login keeps the roles
 * accepted by RoleRightsUtils.Check, then looks up a UserMapping for the application, first
 * without a project and then for the default project chosen from the main role. Each mapping's
 * rules fill the shared UserParameters dictionary with EMail, DisplayName and Login values and
 * produce the user id. A rule reads either a session property or a scalar query run against every
 * connection of the rule's source. GetUserId and GetUserParameters only return what the last Login
 * stored, so they are meaningful only after it has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Security;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataBaseManager;

using IxbeDor.Insight.InsightDataBaseManager.Authentication;

namespace IxbeDor.Insight.DataService.Code.InsightService
{
    internal class MappedUserBuilder : UserBuilder
    {
        internal MappedUserBuilder(InsightServiceProvider serviceProvider, ParametersDictionary parameters) : base(serviceProvider, parameters)
        {
        }

        /// <summary>
        /// Cleared and refilled on every mapping attempt, so after a fallback it holds the values
        /// of the last mapping tried, even when that attempt yielded no id.
        /// </summary>
        private Dictionary<string, string> UserParameters { get; } = new Dictionary<string, string>();

        private string UserId { get; set; }

        /// <summary>
        /// Throws before any user mapping is done when no role passes the check, leaving UserId
        /// unset.
        /// </summary>
        protected override void Login()
        {
            _logger.Debug("Start roles mapping...");
            Roles = GetRoles(x => RoleRightsUtils.Check(x, Parameters, Connections.ToList(), AuthenticationType));
            if (Roles.Count == 0)
            {
                throw new Exception("Login failed. No roles found.");
            }

            UserId = GetMappedUser();
        }

        private string GetMappedUser()
        {
            // Loaded once here and shared by both lookups made through GetMapping.
            var userMappings = Storage.LoadOrCreateDocument<UserMappingsObject>();

            UserMapping GetMapping(ProjectDefinition project)
            {
                var projectMsg = project == null ? "" : $" Project: {project.Name}";
                _logger.DebugFormat("Start user mapping. Application type: {0}. Application name: {1}.{2}", ApplicationType, ApplicationName, projectMsg);
                // A null project is looked up under Guid.Empty, which is the key used for the
                // application-wide mapping.
                var mapping = userMappings.GetMappingOrDefault(ApplicationType, ApplicationName, project?.Id ?? Guid.Empty);

                if (mapping == null)
                {
                    _logger.DebugFormat("Mapping is not found for the application {0}{1}{2}", ApplicationType, string.IsNullOrEmpty(ApplicationName) ? "" : " (" + ApplicationName + ")", projectMsg);
                }
                return mapping;
            }

            var userMappingSimp = GetMapping(project: null);
            // Errors from this first attempt are swallowed so that the default-project mapping can
            // still be tried.
            if (!TryGetMappedUser(userMappingSimp, out var userId))
            {
                _logger.DebugFormat("Login failed. User Id is empty. Trying to get mapping by default project.");
                var projects = Storage.GetAllDocuments<ProjectDefinition>();
                var mainRole = GetMainRole();
                // With no main role, a default DefaultViewPath is passed to GetDefaultProject.
                var defaultProject = GetDefaultProject(projects, mainRole == null ? default(DefaultViewPath) : mainRole.DefaultForPC);
                if (defaultProject == null)
                {
                    _logger.DebugFormat("Could not find default project");
                }
                else
                {
                    userMappingSimp = GetMapping(defaultProject);
                    // Called directly rather than through TryGetMappedUser, so a rule failure here
                    // propagates instead of reaching the empty-id exception below.
                    userId = GetMappedUser(userMappingSimp);
                }
            }

            if (string.IsNullOrEmpty(userId))
            {
                throw new Exception("Login failed. User Id is empty.");
            }

            return userId;
        }

        private bool TryGetMappedUser(UserMapping userMapping, out string userId)
        {
            try
            {
                userId = GetMappedUser(userMapping);
                return !string.IsNullOrEmpty(userId);
            }
            catch (Exception ex) when (!ex.IsCriticalException())
            {
                userId = "";
                return false;
            }
        }

        /// <summary>
        /// Returns null when there is no mapping, and string.Empty when the mapping yields no id
        /// or, with DenyUndefinedUsers set, no display name.
        /// </summary>
        private string GetMappedUser(UserMapping userMapping)
        {
            if (userMapping == null)
            {
                return null;
            }

            UserParameters.Clear();

            if (userMapping.UserEmailRule != null)
            {
                _logger.DebugFormat("Check Email rule");
                UserParameters.Add("EMail", MappingRuleGetValue(userMapping.UserEmailRule));
            }

            // Copies the email only if an email rule ran; otherwise DisplayName stays absent.
            if (userMapping.UseEmailAsUserName)
            {
                if (UserParameters.ContainsKey("EMail"))
                {
                    UserParameters.Add("DisplayName", UserParameters["EMail"]);
                }
            }
            else if (userMapping.UserNameRule != null)
            {
                _logger.DebugFormat("Check User Name rule");
                UserParameters.Add("DisplayName", MappingRuleGetValue(userMapping.UserNameRule));
            }

            string userId = null;
            if (userMapping.UseUserNameAsUserId)
            {
                if (UserParameters.ContainsKey("DisplayName"))
                {
                    userId = UserParameters["DisplayName"];
                }
            }
            else if (userMapping.UserIdRule != null)
            {
                _logger.Debug("Check User Id rule");
                userId = MappingRuleGetValue(userMapping.UserIdRule);
            }

            if (!string.IsNullOrEmpty(Parameters.Login))
            {
                // Removing the key first keeps Dictionary.Add from throwing on a duplicate key.
                UserParameters.Remove("Login");
                UserParameters.Add("Login", Parameters.Login);
            }

            var displayName = UserParameters.GetValueOrDefault("DisplayName");
            if (string.IsNullOrEmpty(userId) || (userMapping.DenyUndefinedUsers && string.IsNullOrEmpty(displayName)))
            {
                return string.Empty;
            }

            return userId;
        }

        /// <summary>
        /// Returns null when the source connection is missing or has no inner connections, and an
        /// empty string for a rule with no session property.
        /// </summary>
        private string MappingRuleGetValue(MappingRule rule)
        {
            try
            {
                if (rule.RuleType == EMappingRuleType.DatabaseQuery)
                {
                    var connection = Connections.FirstOrDefault(candidate => candidate.Id == rule.SourceId);
                    if (connection == null || connection.Connections.Count == 0)
                    {
                        return null;
                    }

                    var tasks = new List<System.Threading.Tasks.Task<object>>();
                    var ts = new System.Threading.CancellationTokenSource();
                    var ct = ts.Token;

                    foreach (var conn in connection.Connections)
                    {
                        // Creates one unstarted task per inner connection. Each task parses the
                        // query text for its database type with the session parameters and closes
                        // its connection when done. All tasks share the token from ts.
                        tasks.Add(new System.Threading.Tasks.Task<object>(o =>
                        {
                            var query = QueryParser.Parse(TypedQueryHelper.GetQuery(rule.Queries, conn.Connection.DatabaseType), Parameters.Dictionary);
                            var context = new SqlExecutionContext(conn.Connection, query) { CancellationToken = ct };
                            try
                            {
                                return SqlQueryExecutor.ExecuteScalar(context);
                            }
                            finally
                            {
                                context.Connection?.Close();
                            }
                        }, ct));
                    }

                    tasks.ForEach(task => task.Start());
                    // A null scalar result stays null instead of becoming a string.
                    return tasks.GetFirstValue(ts)?.ToString();
                }

                return rule.SessionProperty != null ? Parameters.GetValue(rule.SessionProperty) : string.Empty;
            }
            catch (Exception ex)
            {
                _logger.Error("MappingRuleGetValue failed. ", ex);
                throw new Exception("Mapping rule failed.");
            }
        }

        /// <summary>
        /// Returns null until Login has run.
        /// </summary>
        protected override string GetUserId()
        {
            return UserId;
        }

        protected override IEnumerable<KeyValuePair<string, string>> GetUserParameters()
        {
            return UserParameters;
        }
    }
}
