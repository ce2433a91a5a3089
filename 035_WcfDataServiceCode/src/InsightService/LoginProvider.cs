/*
 * Authenticates a login request and builds the session a client uses from then on. Login picks a
 * cloud path, which hands the work to the cloud provider and registers the cache it returns, or a
 * local path. On the local path GetUser resolves the user by the configured authentication type,
 * merges role rights and defaults, and fills per-filter user properties before projects are
 * attached. Both paths then apply SAML overrides, check the ID and projects, repair the default
 * project and store the session, optionally writing a login log record. Detailed dumps of login
 * data are switched by the LogLoginData app setting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Query2;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataBaseManager.SQLLayer;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;
using IxbeDor.Insight.InsightDataBaseManager.Code.Authentication;
using IxbeDor.Insight.Storage.Repository;
using log4net;
using Session = IxbeDor.Insight.InsightDataBaseManager.Session;

namespace WcfDataService.Code.InsightService
{
    internal class LoginProvider
    {
        /// <summary>
        /// Shared by all instances; the static password helpers also write to it.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(LoginProvider));

        private readonly InsightServiceProvider _serviceProvider;
        /// <summary>
        /// Static, so every new LoginProvider overwrites it with the current LogLoginData setting,
        /// and LogUser and GetUser read the same flag.
        /// </summary>
        private static bool _logLoginDataEnabled;

        internal LoginProvider(InsightServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            // A missing or non-boolean LogLoginData value leaves the detailed login-data logging
            // switched off.
            if (!bool.TryParse(ConfigurationManager.AppSettings["LogLoginData"], out _logLoginDataEnabled))
            {
                _logLoginDataEnabled = false;
            }
        }

        /// <summary>
        /// Returns the new session's id and hands back the resolved user. Any exception is logged
        /// and rethrown unchanged, so callers see the original failure, such as
        /// WrongPasswordException or PasswordExpiredException.
        /// </summary>
        internal Guid Login(ParametersDictionary parameters, out User user)
        {
            try
            {
                // Tags the start and end debug lines of this call so that concurrent logins can be
                // told apart in the log.
                string id = string.Format("[{0}:{1}]", MethodBase.GetCurrentMethod().Name, Counter.GetNext());
                _logger.DebugFormat("{0} Trying to login...", id);

                if (_logLoginDataEnabled)
                {
                    // Dumps the raw request parameters, including whatever credentials they carry,
                    // when detailed login logging is on.
                    _logger.InfoFormat("Login parameters are: {0}{1}", Environment.NewLine,  parameters);
                }

                Session session;
                if (_serviceProvider.IsCloud)
                {
                    DirectDocumentStorage cache;
                    // The cloud provider builds the session and its own document cache; that cache
                    // is registered under the session's CacheId so later calls in this session
                    // resolve to it.
                    session = InsightCloudServiceProvider.Instance.Login(parameters, out cache);
                    _serviceProvider.AddServiceCache(cache, session.CacheId);
                    user = session.User;

                    _serviceProvider.LicenseProvider.CheckPermissions(parameters.ApplicationType);
                }
                else
                {
                    // GetUser throws when authentication fails, so the licence and permission
                    // checks only run for a resolved user. Administrators are passed false to
                    // CheckLicence.
                    user = GetUser(parameters);
                    _serviceProvider.LicenseProvider.CheckLicence(!user.IsAdmin);
                    _serviceProvider.LicenseProvider.CheckPermissions(parameters.ApplicationType);

                    InsightServiceCache cache = _serviceProvider.GetServiceCache(null);
                    List<ProjectDefinition> projects = cache.Projects.Values.ToList();
                    // Projects are attached only after GetUser has filled the rights, because
                    // AddProjects filters on user.GetRight.
                    AddProjects(user, projects, parameters.ApplicationType);

                    // A session id supplied by the caller is reused; otherwise a fresh one is
                    // generated. Local sessions always use the default cache.
                    Guid sessionId = parameters.SessionId != Guid.Empty ? parameters.SessionId : Guid.NewGuid();
                    session = new Session(sessionId, user, InsightServiceCache.DefaultCacheId);
                }

                // Runs after both paths, so a SAML identity replaces the resolved ID before the
                // empty-ID check below.
                AddDataFromDictionary(parameters, user);

                if (string.IsNullOrEmpty(user.ID))
                {
                    throw new Exception("ID for user was not mapped.");
                }
                // Studio and DataReports cannot work without a project; for Studio, AddProjects
                // adds none unless at least one project grants Full rights.
                if (parameters.ApplicationType == EApplicationType.Studio || parameters.ApplicationType == EApplicationType.DataReports)
                {
                    if (user.Projects.Count == 0)
                    {
                        throw new Exception("There are no projects enabled for this user.");
                    }
                }
                Guid defaultProjectId = user.DefaultForPC.ProjectId;
                // Falls back to the first project when the default is empty or no longer among the
                // user's projects. For example, a default of project P with only Q and R available
                // becomes Q.
                if (user.Projects.Count > 0 &&
                    (user.DefaultForPC.ProjectId == Guid.Empty || 
                     user.Projects.FirstOrDefault(item => (item.ProjectId == defaultProjectId)) == null))
                {
                    user.DefaultForPC.ProjectId = user.Projects[0].ProjectId;
                }

                session.ApplicationType = parameters.ApplicationType;
                user.FinancialYearStart = user.ReadFinancialYearStart();

                LogUser(user, session);

                // The session must be cached before the log record is written so that later
                // session lookups by id succeed.
                SessionHelper.AddSessionToCache(session);

                if (AddInsightLoginLog(parameters.ApplicationType))
                {
                    // The log value is the number of cached sessions of logged application types,
                    // taken at this moment.
                    _serviceProvider.AddInsightLog(session.Id, new InsightLogRecord()
                    {
                        User = user,
                        Event = InsightLogRecord.EventType.Login,
                        Value = GetUsersCount().ToString()
                    });
                }

                _logger.DebugFormat("{0}-END", id);
                return session.Id;
            }
            catch (Exception e)
            {
                _logger.Error("Couldn't login.", e);
                throw;
            }
        }

        /// <summary>
        /// Application types for which a login is written to the insight log and counted by
        /// GetUsersCount; every other type returns false.
        /// </summary>
        private bool AddInsightLoginLog(EApplicationType type)
        {
            switch (type)
            {
                case EApplicationType.Administration:
                case EApplicationType.ThemeManager:
                case EApplicationType.Studio:
                case EApplicationType.DataFileWizard:
                case EApplicationType.DataReports:
                    return true;
                default:
                    return false;
            }
        }

        private int GetUsersCount()
        {
            // Enumerates every entry in the ASP.NET runtime cache and counts only the Session
            // objects whose application type is logged, so other cached values are ignored.
            return HttpRuntime.Cache.Cast<DictionaryEntry>().Count(cacheValue =>
            {
                Session cacheSession = cacheValue.Value as Session;
                return cacheSession != null && AddInsightLoginLog(cacheSession.ApplicationType);
            });
        }

        /// <summary>
        /// Writes the mapped ID, parameters, projects, properties, theme and marker settings only
        /// when detailed logging is on, so the theme lookup costs nothing otherwise.
        /// </summary>
        private void LogUser(User user, Session session)
        {
            if (_logLoginDataEnabled)
            {
                _logger.InfoFormat("User ID is {0}", user.ID);
                _logger.InfoFormat("Mapped parameters for the user are: {0}{1}", Environment.NewLine, string.Join(Environment.NewLine, user.Parameters.Select(parameter => string.Format("\t{0}\t{1}", parameter.Key, parameter.Value)).ToArray()));
                _logger.InfoFormat("User projects: {0}", string.Join(", ", user.Projects.Select(definition => definition.Name)));
                _logger.InfoFormat("User properties are: {0}{1}", Environment.NewLine, user.UserProperties);

                DashboardTheme theme = InsightObjectFactory.GetById<DashboardTheme>(session, _serviceProvider.GetServiceCache(session), user.DashboardThemeId);
                _logger.InfoFormat("{0}", theme != null ? string.Format("User theme is: {0}", theme.Name) : "User theme is null.");

                _logger.InfoFormat("User marker filtering settings is: {0}", user.MarkerFilteringSettings);
            }
        }

        /// <summary>
        /// Resolves the local user by authentication type. No-auth, or service auth with a matching
        /// key, yields a fixed administrator with all roles. The SSO type checks the built-in user
        /// store. Every other type maps the user from request parameters and keeps the roles whose
        /// RoleHelper.Check passes.
        /// </summary>
        private User GetUser(ParametersDictionary parameters)
        {
            List<Role> roles;
            User user;

            EAuthenticationType authenticationType = _serviceProvider.GetAuthenticationType().GetAuthenticationType(parameters.ApplicationType);
            InsightServiceCache cache = _serviceProvider.GetServiceCache(null);
            List<Connection> connections = cache.Connections.Values.ToList();
            // CheckKey throws on a wrong key instead of returning false, so a failed service key
            // ends the login here and never falls through to mapping.
            if (authenticationType == EAuthenticationType.NoAuth || 
                (authenticationType == EAuthenticationType.Service && CheckKey(parameters.Password)))
            {
                user = new User { ID = "{0707A12A-F458-4d9a-B006-2DF98FC0B246}", IsAdmin = true };
                roles = cache.Roles.Values.ToList();
            }
            else if (authenticationType == EAuthenticationType.IxbedorSso)
            {
                user = LoginInsightUser(parameters, out roles);
            }
            else
            {
                user = GetMappedUser(parameters, connections);
                roles = cache.Roles.Values.Where(role => RoleHelper.Check(role, parameters, connections, authenticationType)).ToList();
            }

            // Administrators may log in without roles; anyone else needs at least one matching
            // role.
            if (!user.IsAdmin && roles.Count == 0)
            {
                throw new Exception("Login failed.");
            }

            user.MemberOf.AddRange(roles.Select(role => role.Id));
            if (_logLoginDataEnabled)
            {
                _logger.InfoFormat("Roles for the user are: {0}", string.Join(", ", roles.OrderBy(role => role.Priority).Select(role => role.Name).ToArray()));
            }
            
            // Rights are merged from the unordered role list, while role defaults are taken in
            // ascending Priority order, so the lowest Priority value wins.
            FillRights(user, roles);
            FillRoleProperties(user, roles.OrderBy(role => role.Priority), parameters.ApplicationType);

            // With no authentication there is no identity to substitute into filter queries, so
            // user properties are left unset.
            if (authenticationType != EAuthenticationType.NoAuth)
            {
                FillUserProperties(parameters, connections, user);
            }

            GeoDatabaseObject geoObject = GeoDatabaseHelper.GetGeoObject(cache);
            // The geo database object is attached only when one exists and is switched on.
            if (geoObject != null && geoObject.UseGeoDb)
            {
                user.GeoDatabaseObject = geoObject;
            }

            return user;
        }

        /// <summary>
        /// Compares the supplied password case-insensitively with the encrypted ServiceKey app
        /// setting, and either throws WrongPasswordException or returns true.
        /// </summary>
        private bool CheckKey(string password)
        {
            string key = ConfigurationManager.AppSettings["ServiceKey"];
            if (StringComparer.OrdinalIgnoreCase.Compare(password, CryptoManager.Crypt(key)) != 0)
            {
                throw new WrongPasswordException("Incorrect password.");
            }
            return true;
        }
        
        /// <summary>
        /// Takes display defaults (themes, currency, marker filtering, default projects) from the
        /// first role in the given order only, while ORing together the application rights of all
        /// roles. With no roles the user keeps empty marker settings and the default rights.
        /// </summary>
        private void FillRoleProperties(User user, IEnumerable<Role> roles, EApplicationType type)
        {
            ApplicationRights rights = new ApplicationRights();
            bool isFirst = true;

            user.MarkerFilteringSettings = new MarkerFilteringSettings();
            foreach (Role role in roles)
            {
                if (isFirst)
                {
                    user.MarkerFilteringSettings = role.MarkerFilteringSettings;
                    user.DashboardThemeId = role.DefaultThemeId;
                    user.DashboardTabletThemeId = role.DefaultTabletThemeId;
                    user.DashboardPhoneThemeId = role.DefaultPhoneThemeId;
                    user.CurrencySymbol = role.CurrencySymbol;
                    user.DefaultForPC = role.DefaultForPC;
                    user.DefaultForPhone = role.DefaultForPhone;
                    user.DefaultForPad = role.DefaultForPad;
                    isFirst = false;
                }

                rights |= role.ApplicationRights;
            }

            CheckApplicationRight(user, rights, type);
        }

        /// <summary>
        /// Administrators bypass the check. Application types without a case here, such as
        /// DataReports, are always allowed.
        /// </summary>
        private void CheckApplicationRight(User user, ApplicationRights rights, EApplicationType type)
        {
            if (user.IsAdmin)
            {
                return;
            }

            bool allow = true;
            switch (type)
            {
                case EApplicationType.Administration:
                    allow = rights.Administration;
                    break;
                case EApplicationType.ThemeManager:
                    allow = rights.ThemeManager;
                    break;
                case EApplicationType.DataFileWizard:
                    allow = rights.DataLoadManager;
                    break;
                case EApplicationType.Studio:
                    allow = rights.Studio;
                    break;
            }

            if (!allow)
            {
                throw new Exception(string.Concat("Couldn't login to the ", type));
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Brien
        /// becomes O''Brien; null passes through as null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds a per-filter value list for the user. Each filter first gets a null entry, then
        /// its query, with user placeholders substituted, decides the outcome: the entry is
        /// removed, left as is, or given the distinct values the query returns. A failing filter is
        /// logged and skipped, keeping its null entry, so one bad filter does not stop the rest.
        /// </summary>
        private void FillUserProperties(ParametersDictionary parameters, List<Connection> connections, User user)
        {
            LoginDataMap userProperties = new LoginDataMap();
            IList<string> memberOfValues = parameters.GetValues("memberOf");
            // Despite the name, this holds every request parameter except memberOf; each is
            // substituted into queries as its values joined with semicolons.
            List<KeyValuePair<string, List<string>>> memberOfItems = parameters.Dictionary.Where(item => !string.Equals(item.Key, "memberOf", StringComparison.InvariantCultureIgnoreCase)).ToList();

            foreach (IxbeDor.Insight.DataDefs.AuthenticationCore.Filter filter in _serviceProvider.GetServiceCache(null).Filters.Values)
            {
                try
                {
                    userProperties.Add(filter, null);

                    _logger.InfoFormat("Getting values of property '{0}'.", filter.Name);
                    Guid sourceId = filter.SourceId;
                    // A filter with a query but no source, or whose source connection is unknown,
                    // is skipped and keeps only its null entry.
                    if (sourceId == Guid.Empty && !string.IsNullOrEmpty(filter.Query))
                    {
                        continue;
                    }

                    Connection auSource = connections.Find(candidate => candidate.Id == sourceId);
                    ConnectionInformation auConnection = auSource != null ? auSource.ConnectionInformation : null;
                    if (auConnection == null && !string.IsNullOrEmpty(filter.Query))
                    {
                        continue;
                    }

                    string userNamePar = QueryUtils.GetParameterName("UserName");
                    string loginPar = QueryUtils.GetParameterName("Login");
                    string memberOfPar = QueryUtils.GetParameterName("memberOf");
                    // Placeholders are replaced by plain text substitution; a null user name or
                    // login removes its placeholder from the text.
                    StringBuilder sb = new StringBuilder(filter.Query);
                    sb.Replace(userNamePar, EscapeSqlValue(user.Name));
                    sb.Replace(loginPar, EscapeSqlValue(user.Login));
                    foreach (KeyValuePair<string, List<string>> item in memberOfItems)
                    {
                        string itemName = QueryUtils.GetParameterName(item.Key);
                        string itemValue = EscapeSqlValue(string.Join(";", item.Value));
                        sb.Replace(itemName, itemValue);
                    }
                    string queryText = sb.ToString();

                    // Reads the first column of every row as formatted text. An empty query skips
                    // the database and yields the single wildcard "*", so a filter without a query
                    // ends up removed from the map.
                    Func<string, IList<string>> read = queryText2 =>
                    {
                        if (string.IsNullOrEmpty(queryText2))
                        {
                            return new[] { "*" };
                        }
                        using (ReaderWrapper wrapper = SQLQueryExecutor.ExecuteReader(auConnection, queryText2))
                        {
                            List<string> items = new List<string>();
                            while (wrapper.DataReader.Read())
                            {
                                object value = wrapper.DataReader.GetValue(0).ToString();
                                string item = ValueFormatAssistant.FormatValueByDefault(value);
                                items.Add(item);
                            }
                            return items;
                        }
                    };
                    // Classifies a result: exactly one empty value gives false (no values added),
                    // exactly one "*" or "__ALL__" gives true (filter removed), and anything else
                    // gives null (values are added).
                    Func<IList<string>, bool?> test = items =>
                    {
                        if (items == null || items.Count != 1)
                        {
                            return null;
                        }
                        string item = items[0];
                        if (string.IsNullOrEmpty(item))
                        {
                            return false;
                        }
                        else if (item == "*" || item == "__ALL__")
                        {
                            return true;
                        }
                        return null;
                    };
                    Action<string> add = queryText2 =>
                    {
                        const bool success = true;

                        IList<string> items = read(queryText2);
                        bool? result = test(items);

                        if (result.HasValue)
                        {
                            if (!result.Value)
                                return;
                            else if (result.Value == success)
                            {
                                // Dropping the filter from the map, rather than adding values, is
                                // how an all-values result is recorded.
                                userProperties.Map.Remove(filter);
                                return;
                            }
                        }

                        // Duplicate rows are collapsed before adding.
                        foreach (string item in items.Distinct())
                        {
                            userProperties.Add(filter, item);
                        }
                    };

                    // When the query mentions memberOf it runs once per memberOf value, each run
                    // adding to the same filter entry. With no memberOf values it does not run at
                    // all, leaving the null entry.
                    if (queryText.Contains(memberOfPar))
                    {
                        foreach (string item in memberOfValues)
                        {
                            string versionedQueryText = queryText.Replace(memberOfPar, EscapeSqlValue(item));
                            add(versionedQueryText);
                        }
                    }
                    else
                    {
                        add(queryText);
                    }
                }
                catch (Exception e)
                {
                    _logger.ErrorFormat("Couldn't get values of property '{0}'. Reason: {1}", filter.Name, e);
                }
            }

            user.UserProperties = userProperties;
        }

        /// <summary>
        /// Builds the user from the mapping rules in a fixed order: e-mail first, then display name
        /// (copied from e-mail when UseEmailAsUserName is set), then ID (copied from the display
        /// name when UseUserNameAsUserId is set). Each step relies on the one before it.
        /// </summary>
        private User GetMappedUser(ParametersDictionary parameters, List<Connection> connections)
        {
            User user = new User();
            MappingRules mappingRules = MappingRuleHelper.GetMappingRules(_serviceProvider.GetServiceCache(null), null);
            MappingRule emailRule = mappingRules.Rules.FirstOrDefault(r => r.Key == User.SerializableParameter.EMail.ToString());
            MappingRule displayNameRule = mappingRules.Rules.FirstOrDefault(r => r.Key == User.SerializableParameter.DisplayName.ToString());
            MappingRule idRule = mappingRules.Rules.FirstOrDefault(r => r.Key == User.SerializableParameter.ID.ToString());
            // Each key is removed before it is added, so Add never meets an existing key.
            user.Parameters.Remove(User.SerializableParameter.EMail.ToString());
            if (emailRule != null)
            {
                user.Parameters.Add(emailRule.Key, MappingRuleHelper.GetValue(emailRule, parameters, connections));
            }
            user.Parameters.Remove(User.SerializableParameter.DisplayName.ToString());
            if (mappingRules.UseEmailAsUserName)
            {
                if (user.Parameters.ContainsKey(User.SerializableParameter.EMail.ToString()))
                {
                    user.Parameters.Add(User.SerializableParameter.DisplayName.ToString(),
                        user.Parameters[User.SerializableParameter.EMail.ToString()]);
                }
            }
            else if (displayNameRule != null)
            {
                user.Parameters.Add(displayNameRule.Key, MappingRuleHelper.GetValue(displayNameRule, parameters, connections));
            }
            // Cleared so that only a rule, or the display name, can supply the ID; an unresolved
            // ID fails the login below.
            user.ID = null;
            if (mappingRules.UseUserNameAsUserId)
            {
                if (user.Parameters.ContainsKey(User.SerializableParameter.DisplayName.ToString()))
                {
                    user.ID = user.Parameters[User.SerializableParameter.DisplayName.ToString()];
                }
            }
            else if (idRule != null)
            {
                user.ID = MappingRuleHelper.GetValue(idRule, parameters, connections);
            }

            if (!string.IsNullOrEmpty(parameters.Login))
            {
                user.Parameters.Remove(User.SerializableParameter.Login.ToString());
                user.Parameters.Add(User.SerializableParameter.Login.ToString(), parameters.Login);
            }
            
            // Fails when no ID was mapped, or when undefined users are denied and no name was
            // resolved.
            if (string.IsNullOrEmpty(user.ID) || (mappingRules.DenyUndefinedUsers && string.IsNullOrEmpty(user.Name)))
            {
                throw new Exception("Login failed");
            }
            
            return user;
        }

        /// <summary>
        /// Merges numeric access rights across roles. A 0 is kept only when every role lists that
        /// key as 0. Otherwise 1 beats any other value, 2 replaces other non-1 values, and other
        /// values keep whatever came first. Example: roles with X=0 and X=2 give 2; roles with X=2
        /// and X=1 give 1.
        /// </summary>
        private static void FillRights(User user, List<Role> roles)
        {
            foreach (Role role in roles)
            {
                foreach (KeyValuePair<string, int> right in role.AccessRights)
                {
                    if (right.Value == 0)
                    {
                        // The all-zero check stops a 0 from being stored when another role grants
                        // a non-zero value for the same key, which the non-zero branch could then
                        // not override cleanly.
                        if (!user.AccessRights.ContainsKey(right.Key) &&
                            roles.All(r => r.AccessRights.ContainsKey(right.Key) && 
                                           r.AccessRights[right.Key] == 0))
                        {
                            user.AccessRights.Add(right.Key, right.Value);
                        }
                    }
                    else
                    {
                        if (user.AccessRights.ContainsKey(right.Key))
                        {
                            if (user.AccessRights[right.Key] == 1 || right.Value == 1)
                            {
                                user.AccessRights[right.Key] = 1;
                            }
                            else if (right.Value == 2)
                            {
                                user.AccessRights[right.Key] = 2;
                            }
                        }
                        else
                        {
                            user.AccessRights.Add(right.Key, right.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For Studio, a user without Full rights on any project gets no projects at all. Otherwise
        /// every project with a real id and any right other than None is added.
        /// </summary>
        private static void AddProjects(User user, List<ProjectDefinition> projects, EApplicationType applicationType) 
        {
            if (applicationType == EApplicationType.Studio && projects.FirstOrDefault(prj => user.GetRight(prj.ProjectId) == ERight.Full) == null)
            {
                return;
            }

            foreach (ProjectDefinition projectDefinition in projects)
            {
                if (projectDefinition.ProjectId != Guid.Empty && user.GetRight(projectDefinition.ProjectId) != ERight.None)
                {
                    user.Projects.Add(projectDefinition);
                }
            }
        }

        /// <summary>
        /// Logs in against the built-in user store. An empty login fails at once, and a known
        /// client IP that LoginLog no longer allows is recorded as blocked and rejected before any
        /// password check.
        /// </summary>
        private User LoginInsightUser(ParametersDictionary parameters, out List<Role> roles)
        {
            string login = parameters.Login;
            if (string.IsNullOrEmpty(login))
            {
                throw new Exception(@"User with empty login is not found.");
            }

            InsightServiceCache cache = _serviceProvider.GetServiceCache(null);
            string ip = parameters.UserHostAddress;
            if (!string.IsNullOrEmpty(ip) && !LoginLog.Allow(cache, login, ip))
            {
                LoginLog.Log(cache, login, ip, false, "Blocked");
                throw new Exception(@"Unsuccessful login rate limit exceeded.");
            }

            return GetInsightUser(cache, parameters, login, ip, out roles);
        }

        /// <summary>
        /// An unknown login and a wrong password log different reasons but throw the same message,
        /// so the caller cannot tell which one failed.
        /// </summary>
        private User GetInsightUser(
            InsightServiceCache cache, 
            ParametersDictionary parameters, 
            string login, 
            string ip, 
            out List<Role> roles)
        {
            InsightUser insightUser = InsightUserHelper.FindByLoginWithLock(cache, login);
            if (insightUser == null)
            {
                LoginLog.Log(cache, login, ip, false, string.Format("The user '{0}', was not found.", login));
                throw new WrongPasswordException("Incorrect username/password combination.");
            }
            
            if (!ComparePassword(parameters.Password, insightUser.Password))
            {
                LoginLog.Log(cache, login, ip, false, "Incorrect username/password combination.");
                throw new WrongPasswordException("Incorrect username/password combination.");
            }
            
            // Success is logged before the expiry check, so an expired password appears as both a
            // correct attempt and a failed "Password has expired." entry.
            LoginLog.Log(cache, login, ip, true, "Correct");
            
            CheckPasswordExpiration(cache, insightUser, login, ip);

            // Copies identity fields into the parameter keys that the rest of the code reads; the
            // roles come from the user's stored membership.
            User user = new User { ID = insightUser.Id.ToString(), IsAdmin = insightUser.IsAdmin, CanChangePassword = insightUser.CanChangePassword };
            user.Parameters.Add("Login", insightUser.Login);
            user.Parameters.Add("DisplayName", insightUser.Name);
            user.Parameters.Add("EMail", insightUser.EMail);
            roles = RoleHelper.FindInsightUserRoles(cache, insightUser);

            return user;
        }

        /// <summary>
        /// Adds the period for the user's frequency to the last change time and compares it with
        /// local time. For example, Weekly with a change on the 1st at 10:00 expires from the 8th
        /// at 10:00 on, because equality counts as expired. An unknown frequency throws.
        /// </summary>
        private static void CheckPasswordExpiration(InsightServiceCache cache, InsightUser insightUser, string login, string ip)
        {
            if (insightUser.PasswordChangeFrequency != EPasswordChangeFrequency.Never)
            {
                bool addLoginProblem;
                switch (insightUser.PasswordChangeFrequency)
                {
                    case EPasswordChangeFrequency.Weekly:
                        addLoginProblem = insightUser.LastChangeTime.AddDays(7) <= DateTime.Now;
                        break;
                    case EPasswordChangeFrequency.Monthly:
                        addLoginProblem = insightUser.LastChangeTime.AddMonths(1) <= DateTime.Now;
                        break;
                    case EPasswordChangeFrequency.TriMonthly:
                        addLoginProblem = insightUser.LastChangeTime.AddMonths(4) <= DateTime.Now;
                        break;
                    case EPasswordChangeFrequency.Yearly:
                        addLoginProblem = insightUser.LastChangeTime.AddYears(1) <= DateTime.Now;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                if (addLoginProblem)
                {
                    LoginLog.Log(cache, login, ip, false, "Password has expired.");
                    throw new PasswordExpiredException();
                }
            }
        }

        /// <summary>
        /// The presence of the UseSAMLIdentity key alone, whatever its value, makes the request's
        /// UserId replace the resolved ID; a display name replaces the mapped one only when
        /// supplied.
        /// </summary>
        private void AddDataFromDictionary(ParametersDictionary parameters, User user)
        {
            if (parameters.Dictionary.ContainsKey("UseSAMLIdentity"))
            {
                user.ID = parameters.UserId;
                if (!string.IsNullOrEmpty(parameters.GetValue("DisplayName")))
                {
                    user.Parameters[User.SerializableParameter.DisplayName.ToString()] = parameters.GetValue("DisplayName");
                }
            }
        }
        
        /// <summary>
        /// Accepts the stored value when it matches, case-insensitively, either the CryptoManager
        /// hash or the MD5 hash of the password. Any exception while hashing is logged and treated
        /// as a mismatch.
        /// </summary>
        internal static bool ComparePassword(string password, string correctPassword)
        {
            try
            {
                return StringComparer.OrdinalIgnoreCase.Compare(GetPasswordHash(password), correctPassword) == 0 ||
                       StringComparer.OrdinalIgnoreCase.Compare(MD5Hash.GetHash(password), correctPassword) == 0;
            }
            catch (Exception e)
            {
                _logger.Error("Couldn't compare passwords.", e);
                return false;
            }
        }

        internal static string GetPasswordHash(string text)
        {
            return CryptoManager.GetHash(text);
        }
    }
}
