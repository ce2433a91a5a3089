/*
 * Builds the User record for a login request: the static entry points pick a concrete builder from
 * tenant mode, authentication type and a setting, then run it. Build calls the subclass's Login
 * first and then fills the user through virtual hooks in a fixed order, because later steps read
 * what earlier ones stored. Examples are the user ID checked by licensing, and the access rights
 * that filter themes and projects. The default role-based hooks read Roles, which nothing here
 * assigns, so a subclass must set it by the time Login returns or override those hooks. User
 * properties and the financial-year month come from SQL queries run in parallel tasks over every
 * sub-connection of a stored Connection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Query2;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataService.Code.InsightService
{
	internal abstract class UserBuilder
	{
		/// <summary>
		/// Resolves the authentication type for the given tenant and application and builds the
		/// user with the matching builder. If a MappedUserBuilder fails under AD or LDAP
		/// authentication, it retries once with an InsightUserBuilder over the same parameters.
		/// </summary>
		public static User GetUser(InsightServiceProvider serviceProvider, ParametersDictionary parameters,
			string tenantId)
		{
			EAuthenticationType type = serviceProvider.GetAuthenticationType(tenantId, parameters.ApplicationType,
				parameters.ApplicationName);
			_logger.DebugFormat("Authentication type is {0}", type);

			UserBuilder builder = CreateBuilder(serviceProvider, parameters, tenantId, type);
			try
			{
				return builder.Build();
			}
			catch
			{
				// The catch takes any exception from Build, including licence and
				// application-right failures, so those also trigger the fallback when the mapped
				// path was used; every other case rethrows.
				if ((type == EAuthenticationType.AD || type == EAuthenticationType.LDAP) && builder is MappedUserBuilder)
				{
					_logger.Debug("User mapping failed.");
					var insightBuilder = new InsightUserBuilder(serviceProvider, parameters);
					return insightBuilder.Build();
				}

				throw;
			}
		}

		/// <summary>
		/// Calls only the builder's GetUserId, without Login or Build, and turns any failure into
		/// null. The base implementation returns an empty string.
		/// </summary>
		public static string GetUserId(InsightServiceProvider serviceProvider, ParametersDictionary parameters,
			string tenantId)
		{
			EAuthenticationType type = serviceProvider.GetAuthenticationType(tenantId, parameters.ApplicationType,
				parameters.ApplicationName);

			UserBuilder builder = CreateBuilder(serviceProvider, parameters, tenantId, type);
			try
			{
				return builder.GetUserId();
			}
			catch
			{
				return null;
			}
		}

		private static UserBuilder CreateBuilder(InsightServiceProvider serviceProvider, ParametersDictionary parameters,
			string tenantId, EAuthenticationType authenticationType)
		{
			if (serviceProvider == null)
			{
				throw new ArgumentNullException("serviceProvider");
			}

			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}

			// The InsightUsers fallback applies only when the setting is true and a password was
			// supplied.
			bool tryInsightUsers = SettingsManager.GetBoolSettings(GlobalServiceProvider.GetService<ISettingsManager>(),
										   TryInsightUsersSettingKey, false) &&
								   parameters.Password != null;

			// Order matters: a multi-tenant request with no tenant always gets the tenant admin
			// builder, whatever the authentication type; anything not caught by the three checks
			// falls through to the mapped builder.
			if (serviceProvider.IsMultiTenantMode && string.IsNullOrEmpty(tenantId))
			{
				return new TenantAdminBuilder(serviceProvider, parameters);
			}

			if (authenticationType == EAuthenticationType.Insight)
			{
				return new InsightAdminBuilder(serviceProvider, parameters);
			}

			if (authenticationType == EAuthenticationType.InsightUsers || tryInsightUsers)
			{
				return new InsightUserBuilder(serviceProvider, parameters);
			}

			return new MappedUserBuilder(serviceProvider, parameters);
		}

		/// <summary>
		/// The tenant is read again from the parameters rather than taken from the static callers'
		/// tenantId, and the authentication type is looked up again for it. An unknown tenant
		/// becomes an empty string before storage is fetched.
		/// </summary>
		protected UserBuilder(InsightServiceProvider serviceProvider, ParametersDictionary parameters)
		{
			ServiceProvider = serviceProvider ?? throw new ArgumentNullException("serviceProvider");
			Parameters = parameters ?? throw new ArgumentNullException("parameters");

			TenantId = ServiceProvider.GetTenantId(parameters) ?? string.Empty;
			Storage = ServiceProvider.GetStorage(TenantId);

			ApplicationType = Parameters.ApplicationType;
			ApplicationName = Parameters.ApplicationName;
			AuthenticationType = ServiceProvider.GetAuthenticationType(TenantId, ApplicationType, ApplicationName);

			ParametersProjectId = GetProjectIdFromParameters(Parameters, Storage);

			// memberOf is split out, matched case-insensitively, because Read substitutes it
			// specially: as a whole list or once per value. All other parameters are plain text
			// replacements.
			WithOutMemberOfValues =
				Parameters.Dictionary.Where(item =>
											   !string.Equals(item.Key, "memberOf", StringComparison.InvariantCultureIgnoreCase))
					.ToReadOnlyDictionary();
			MemberOfValues = Parameters.GetValues("memberOf").AsReadOnly();

			var settings = Storage.LoadOrCreateDocument<DashboardSettings>();
			// An empty FilterProjectId turns off project filtering in GetProjectDocuments, so
			// roles and filters from every project are used.
			FilterProjectId = settings.UseDefaultProjectToAuthenticate ? ParametersProjectId : Guid.Empty;

			// A missing or unparsable LogLoginData setting leaves role logging off.
			if (!bool.TryParse(SettingsManager.GetSetting(LogLoginDataSettingKey), out _logLoginDataEnabled))
			{
				_logLoginDataEnabled = false;
			}
		}

		protected InsightServiceProvider ServiceProvider { get; }
		protected ParametersDictionary Parameters { get; }

		protected string TenantId { get; }
		protected IDocumentStorage Storage { get; }

		protected EApplicationType ApplicationType { get; }
		protected string ApplicationName { get; }
		protected EAuthenticationType AuthenticationType { get; }

		protected Guid ParametersProjectId { get; }

		protected IReadOnlyDictionary<string, List<string>> WithOutMemberOfValues { get; }
		protected IReadOnlyList<string> MemberOfValues { get; }

		/// <summary>
		/// Not cached: every access reloads all Connection documents from storage.
		/// </summary>
		protected ICollection<Connection> Connections => Storage.GetAllDocuments<Connection>();

		protected Guid FilterProjectId { get; }

		protected IReadOnlyCollection<Role> Roles { get; set; }

		/// <summary>
		/// Login must run first, since it establishes the state the hooks read. The user ID is
		/// needed by licensing, and access rights must be on the user before themes, projects and
		/// the test-session flag, which all read them.
		/// </summary>
		public User Build()
		{
			Login();

			var user = new User
			{
				ID = GetUserId(),
				IsAdmin = GetIsAdmin(),
				TenantId = GetTenantId(),
				Password = GetPassword(),
				CanChangePassword = GetCanCahngePassword(),
				EnforcePasswordPolicy = GetEnforcePasswordPolicy()
			};

			// Licensing may throw instead of returning; the returned flag only reports expiry for
			// the Admin application.
			user.IsLicenseExpired = CheckLicenses(user);

			if (!user.IsAdmin)
			{
				// Admins skip the application-right check entirely.
				CheckApplicationRight();
			}

			IEnumerable<KeyValuePair<string, string>> userParams = GetUserParameters();
			user.Parameters.Add(userParams);

			IEnumerable<Guid> membersOf = GetMembersOf();
			user.MemberOf.AddRange(membersOf);

			IEnumerable<KeyValuePair<string, int>> accessRights = GetAccessRights();
			user.AccessRights.Add(accessRights);

			Role mainRole = GetMainRole();
			if (mainRole != null)
			{
				user.MarkerFilteringSettings = mainRole.MarkerFilteringSettings;
				user.DashboardThemeId = mainRole.DefaultThemeId;
				user.DashboardTabletThemeId = mainRole.DefaultTabletThemeId;
				user.DashboardPhoneThemeId = mainRole.DefaultPhoneThemeId;
				user.CurrencySymbol = mainRole.CurrencySymbol;

				user.DefaultForPC = mainRole.DefaultForPC;
				user.DefaultForPhone = mainRole.DefaultForPhone;
				user.DefaultForPad = mainRole.DefaultForPad;
			}

			// The financial-year query and user properties are skipped for Insight authentication.
			if (AuthenticationType != EAuthenticationType.Insight)
			{
				user.FinancialYearStartFromQuery = ReadFinancialYearStartQuery(user);

				user.UserProperties = GetUserProperties(user);
			}

			var themes = GetThemes(user).ToDictionary(theme => theme.Id, theme => theme.Name);
			user.AllowedThemes = new SerializableDictionary<Guid, string>(themes);

			IEnumerable<ProjectDefinition> userProjects = GetUserProjects(user);
			user.Projects.Add(userProjects);

			// Only Web and Studio logins fail when no project is visible; other application types
			// may get a user with no projects.
			if (ApplicationType == EApplicationType.Web || ApplicationType == EApplicationType.Studio)
			{
				if (user.Projects.Count == 0)
				{
					throw new Exception("There are no projects enabled for this user.");
				}
			}

			// Overwrites the PC default view's project with the chosen default, which may come
			// from the request parameters.
			user.DefaultForPC.ProjectId = GetDefaultProject(user);
			user.IsTestProjectSessionStarted = GetTestSessionStarted(user);

			return user;
		}

		protected virtual string GetUserId()
		{
			return "";
		}

		/// <summary>
		/// Admin if any role is an admin role; empty Roles gives false.
		/// </summary>
		protected virtual bool GetIsAdmin()
		{
			return Roles.Any(role => role.IsAdmin);
		}

		protected virtual string GetTenantId()
		{
			return TenantId;
		}

		protected virtual string GetPassword()
		{
			return null;
		}

		protected virtual bool GetCanCahngePassword()
		{
			return false;
		}

		protected virtual bool GetEnforcePasswordPolicy()
		{
			return false;
		}

		protected virtual IEnumerable<KeyValuePair<string, string>> GetUserParameters()
		{
			return Sequence.EmptyReadOnlyDictionary<string, string>();
		}

		protected abstract void Login();

		/// <summary>
		/// For Admin, expiry is reported as a flag when the licence is unverified or expired; other
		/// applications call CheckLicence instead. Named-user and permission checks run for every
		/// application. The concurrent-user check runs only for Web requests with no session ID,
		/// which is a new web session.
		/// </summary>
		protected virtual bool CheckLicenses(User user)
		{
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}

			bool isLicenseExpired;
			if (ApplicationType == EApplicationType.Admin)
			{
				isLicenseExpired = !ServiceProvider.IsLicenseVerified(user) || ServiceProvider.IsLicenseExpired(user);
			}
			else
			{
				isLicenseExpired = false;
				ServiceProvider.CheckLicence(user);
			}

			ServiceProvider.LicenseProvider.CheckNamedUser(TenantId, user.ID);

			if (ApplicationType == EApplicationType.Web && Parameters.SessionId == Guid.Empty)
			{
				ServiceProvider.LicenseProvider.CheckConcurrentUser(TenantId, user.ID, ApplicationType);
			}

			ServiceProvider.LicenseProvider.CheckPermissions(TenantId, ApplicationType);

			return isLicenseExpired;
		}

		protected virtual void CheckApplicationRight()
		{
			// Rights are OR-combined across roles, so a user with one Studio role and one
			// Administration role gets both; with no roles the default ApplicationRights is
			// checked.
			var applicationRights = Roles.Aggregate(new ApplicationRights(),
				(current, role) => current | role.ApplicationRights);
			CheckApplicationRight(applicationRights, ApplicationType);
		}

		/// <summary>
		/// Role names are logged only when the LogLoginData setting is true.
		/// </summary>
		protected virtual IEnumerable<Guid> GetMembersOf()
		{
			if (_logLoginDataEnabled)
				_logger.InfoFormat("Roles for the user are: {0}",
								   string.Join(", ", (Roles.Select(role => role.Name)).ToArray()));
			return Roles.Select(role => role.Id);
		}

		/// <summary>
		/// Merges each role's rights per key. A zero value survives only if every role lists the
		/// key with zero, so {X:0} plus {X:Read} yields X=Read. Among non-zero values ReadWrite
		/// always wins; otherwise an incoming Read overwrites the stored value. Any other value is
		/// kept from the first role that supplied the key.
		/// </summary>
		protected virtual IEnumerable<KeyValuePair<string, int>> GetAccessRights()
		{
			var rightDictionary = new Dictionary<string, int>();
			foreach (Role role in Roles)
			{
				foreach (KeyValuePair<string, int> right in role.AccessRights)
				{
					if (right.Value == 0)
					{
						// Once a key holds a non-zero value, a later zero never replaces it, and
						// the All check also rejects it.
						if (!rightDictionary.ContainsKey(right.Key) &&
							Roles.All(
								r => r.AccessRights.ContainsKey(right.Key) && r.AccessRights[right.Key] == 0))
						{
							rightDictionary.Add(right.Key, right.Value);
						}
					}
					else
					{
						if (rightDictionary.ContainsKey(right.Key))
						{
							if (rightDictionary[right.Key] == (int)ERight.ReadWrite ||
								right.Value == (int)ERight.ReadWrite)
							{
								rightDictionary[right.Key] = (int)ERight.ReadWrite;
							}
							else if (right.Value == (int)ERight.Read)
							{
								rightDictionary[right.Key] = (int)ERight.Read;
							}
						}
						else
						{
							rightDictionary.Add(right.Key, right.Value);
						}
					}
				}
			}

			return rightDictionary;
		}

		protected virtual Role GetMainRole()
		{
			// The main role is the non-admin role with the lowest Priority; OrderBy is stable, so
			// ties keep storage order. Returns null if every role is an admin role.
			return Roles.OrderBy(role => role.Priority).FirstOrDefault(role => !role.IsAdmin);
		}

		/// <summary>
		/// For Studio the user must have ReadWrite on at least one project, looked up by
		/// project.Id, or no projects are returned. Otherwise projects with a non-empty ProjectId
		/// are kept unless that ProjectId is Denied. The result is lazy and is evaluated when Build
		/// adds it.
		/// </summary>
		protected virtual IEnumerable<ProjectDefinition> GetUserProjects(User user)
		{
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}

			var projects = Storage.GetAllDocuments<ProjectDefinition>().ToList();
			if (Parameters.ApplicationType == EApplicationType.Studio &&
				projects.All(
					project => user.GetRight(project.Id) != ERight.ReadWrite))
			{
				return Enumerable.Empty<ProjectDefinition>();
			}

			return
				projects.Where(
					project =>
						project.ProjectId != Guid.Empty && user.GetRight(project.ProjectId) != ERight.Denied);
		}

		/// <summary>
		/// Each filter is first added with a null value, so the map keeps filter order even when a
		/// filter later yields nothing. A failure on one filter is logged and the loop goes on to
		/// the next.
		/// </summary>
		protected virtual LoginDataMap GetUserProperties(User user)
		{
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}

			var userProperties = new LoginDataMap();
			userProperties.SAPSSO2Ticket = Parameters.GetValue("SAPSSO2Ticket");
			foreach (Filter filter in GetProjectDocuments<Filter>().ToList())
			{
				try
				{
					userProperties.Add(filter, null); //to save properties order
					_logger.InfoFormat("Getting values of property '{0}'.", filter.Name);

					Guid sourceId = filter.SourceId;
					// Filters with neither a source nor a query keep only their null entry. So do
					// filters whose connection is missing or has no sub-connections, which also
					// stops Read from being called with nothing to run.
					if (sourceId != Guid.Empty || filter.HasQuery())
					{
						Connection connection =
							Connections.FirstOrDefault(
								candidate => candidate.Id == sourceId);
						if (connection == null || connection.Connections.Count == 0)
						{
							continue;
						}

						Add(userProperties, filter, connection, user, WithOutMemberOfValues, MemberOfValues,
							AuthenticationType);
					}
				}
				catch (Exception exception)
				{
					_logger.ErrorFormat("Could not get values of property '{0}'. Reason: {1}",
						filter.Name, exception);
				}
			}

			return userProperties;
		}

		/// <summary>
		/// A theme is hidden only when an access right keyed by its ID string is Denied; themes
		/// with no entry stay visible.
		/// </summary>
		protected virtual IEnumerable<DashboardTheme> GetThemes(User user)
		{
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}

			IEnumerable<DashboardTheme> rawThemes = Storage.GetAllDocuments<DashboardTheme>();
			return rawThemes.Where(theme =>
				!user.AccessRights.TryGetValue(theme.Id.ToString(), out int access) ||
				access != (int)ERight.Denied
			);
		}

		/// <summary>
		/// Falls back to the existing PC default project ID when the user has no projects at all.
		/// </summary>
		protected virtual Guid GetDefaultProject(User user)
		{
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}

			ProjectDefinition defaultProject = GetDefaultProject(user.Projects, user.DefaultForPC);
			return defaultProject?.Id ?? user.DefaultForPC.ProjectId;
		}

		protected ProjectDefinition GetDefaultProject(ICollection<ProjectDefinition> projects,
			DefaultViewPath defaultViewPath)
		{
			if (projects == null)
			{
				throw new ArgumentNullException("projects");
			}

			// A project ID from the request parameters takes precedence over the view's stored
			// default. If neither matches a project, the first project in the collection is used,
			// and null is returned when it is empty.
			Guid defaultProjectId = ParametersProjectId != default(Guid) ? ParametersProjectId : defaultViewPath.ProjectId;
			return projects.FirstOrDefault(project => project.Id == defaultProjectId) ?? projects.FirstOrDefault();
		}

		protected virtual bool? GetTestSessionStarted(User user)
		{
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}

			// Returns false when the TestCase right passes CheckRight, otherwise null, never true.
			return AccessRightsHelper.CheckRight(user.GetRight("TestCase"), false) ? false : (bool?)null;
		}

		/// <summary>
		/// Application types not listed in the switch need no specific right and always pass.
		/// </summary>
		private static void CheckApplicationRight(ApplicationRights rights, EApplicationType type)
		{
			var hasRight = true;
			switch (type)
			{
				case EApplicationType.Admin:
					hasRight = rights.Administration;
					break;
				case EApplicationType.ThemeManager:
					hasRight = rights.ThemeManager;
					break;
				case EApplicationType.DataLoadManager:
					hasRight = rights.DataLoadManager;
					break;
				case EApplicationType.Studio:
					hasRight = rights.Studio;
					break;
			}

			if (!hasRight)
			{
				var exception = new UserRightsException(
					string.Format("User doesn't have access rights to application {0}", type));
				throw new FaultException<UserRightsException>(exception, exception.Message);
			}
		}

		/// <summary>
		/// Runs the financial-year query with mergeValues false, so only the first non-empty result
		/// set is used, and SingleOrDefault throws if it holds more than one row. A value that
		/// parses as a date in the default culture gives its month; otherwise a plain integer such
		/// as "7" is returned as 7; anything else gives null.
		/// </summary>
		private int? ReadFinancialYearStartQuery(User user)
		{
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}

			var financialYear = Storage.LoadOrCreateDocument<FinancialYear>();
			if (financialYear.FinancialYearIsDefinedByQuery)
			{
				Connection connection =
					Connections.FirstOrDefault(
						candidate => candidate.Id == financialYear.QuerySourceId);
				if (connection != null && connection.Connections.Any())
				{
					string value =
						Read(financialYear.GetFinancialYearQuery, connection, user, WithOutMemberOfValues, MemberOfValues,
							 AuthenticationType, false).SingleOrDefault();
					if (DateTime.TryParse(value, Constants.DefaultCulture, DateTimeStyles.NoCurrentDateDefault,
										  out DateTime date))
					{
						return date.Month;
					}

					if (int.TryParse(value, out int monthValue))
					{
						return monthValue;
					}
				}
			}

			return null;
		}

		private static Guid GetProjectIdFromParameters(ParametersDictionary parameters, IDocumentStorage storage)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}

			if (storage == null)
			{
				throw new ArgumentNullException("storage");
			}

			// An explicit ProjectId wins; otherwise the TestProjectName parameter is matched by
			// exact name against stored projects, giving an empty Guid when the parameter is
			// absent or nothing matches.
			if (parameters.ProjectId != Guid.Empty)
			{
				return parameters.ProjectId;
			}

			string testProjectName = parameters.GetValue("TestProjectName");
			if (string.IsNullOrEmpty(testProjectName))
			{
				return default(Guid);
			}

			return
				(storage.GetAllDocuments<ProjectDefinition>()
					 .FirstOrDefault(item => item.Name == testProjectName)
				)?.Id ?? default(Guid);
		}

		private static void Add(LoginDataMap userProperties, Filter filter, Connection connection, User user,
			IEnumerable<KeyValuePair<string, List<string>>> withOutMemberOfValues, IEnumerable<string> memberOfValues,
			EAuthenticationType type)
		{
			IList<string> values = Read(filter, connection, user, withOutMemberOfValues, memberOfValues, type);

			// No rows, or a single empty row, leaves the filter's null entry from
			// GetUserProperties in place.
			if (values.Count == 0 || (values.Count == 1 && string.IsNullOrEmpty(values[0])))
			{
				return;
			}

			// When every value is "*" or "__ALL__", including the "*" that Read returns for an
			// empty query, the filter is removed from the map altogether.
			if (values.All(value => value == "*" || value == "__ALL__"))
			{
				userProperties.Map.Remove(filter);
				return;
			}

			// Duplicate values returned by several rows or connections are added only once.
			foreach (string valueAsStr in (values.Distinct()))
			{
				userProperties.Add(filter, valueAsStr);
			}
		}

		private static IList<string> Read(Filter filter, Connection auConnection, User user,
			IEnumerable<KeyValuePair<string, List<string>>> withOutMemberOfValues, IEnumerable<string> memberOfValues,
			EAuthenticationType type)
		{
			if (filter == null)
			{
				throw new ArgumentNullException("filter");
			}

			return Read(filter.FindQuery, auConnection, user, withOutMemberOfValues, memberOfValues, type, filter.MergeValues);
		}

		/// <summary>
		/// Starts one task per sub-connection. Each task fills in the UserName, Login and other
		/// request parameters, with multi-valued parameters joined by ";", and returns the first
		/// column of every row. With mergeValues false, the first completed non-empty result is
		/// returned. With mergeValues true, all successful results are concatenated. Faulted tasks
		/// are dropped without being reported.
		/// </summary>
		private static IList<string> Read(Func<EDatabaseType, EAuthenticationType, string> findQuery, Connection auConnection, User user,
			IEnumerable<KeyValuePair<string, List<string>>> withOutMemberOfValues, IEnumerable<string> memberOfValues,
			EAuthenticationType type, bool mergeValues)
		{
			if (findQuery == null)
			{
				throw new ArgumentNullException("findQuery");
			}

			if (auConnection == null)
			{
				throw new ArgumentNullException("auConnection");
			}

			List<string> queryResult = new List<string>();
			List<Task<List<string>>> connectionTasks = new List<Task<List<string>>>();

			CancellationTokenSource cancelTask = new CancellationTokenSource();
			CancellationToken cancelToken = cancelTask.Token;


			foreach (var conn in auConnection.Connections)
			{
				connectionTasks.Add(new Task<List<string>>(
				() =>
				{
					string userNameParamName = QueryUtils.GetParameterName("UserName");
					string loginParamName = QueryUtils.GetParameterName("Login");
					string memberOfParamName = QueryUtils.GetParameterName("memberOf");
					string memberOfListParamName = QueryUtils.GetParameterName("memberOfList");

					string query = findQuery(conn.Connection.DatabaseType, type);

					// A connection type with no query counts as the wildcard "*" rather than as no
					// data.
					if (string.IsNullOrEmpty(query))
					{
						return new List<string>{"*"};
					}

					StringBuilder preparingQuery =
						new StringBuilder(query);

					preparingQuery.Replace(userNameParamName, QueryParser.EscapeQueryParameter(user.Name));
					preparingQuery.Replace(loginParamName, QueryParser.EscapeQueryParameter(user.Login));

					foreach (var valuesPair in withOutMemberOfValues)
					{
						string key = QueryUtils.GetParameterName(valuesPair.Key);
						string values = string.Join(";", valuesPair.Value.Select(QueryParser.EscapeQueryParameter));

						preparingQuery.Replace(key, values);
					}

					string queryAsStr = preparingQuery.ToString();
					List<SqlExecutionContext> queriesToExec = new List<SqlExecutionContext>();

					// memberOfList puts every group into one query. memberOf runs the query once
					// per group, so with no memberOf values it runs nothing and yields an empty
					// list.
					if (queryAsStr.Contains(memberOfListParamName))
					{
						queryAsStr = QueryParser.InsertMemberListToQuery(queryAsStr, memberOfValues);
						var sqlContext =
							new SqlExecutionContext(conn.Connection, queryAsStr, null, null, null);
						queriesToExec.Add(sqlContext);
					}
					else if (queryAsStr.Contains(memberOfParamName))
					{
						foreach (string memberOfValue in memberOfValues)
						{
							string singleMemberQuery = queryAsStr.Replace(memberOfParamName, QueryParser.EscapeQueryParameter(memberOfValue));
							var sqlContext = new SqlExecutionContext(conn.Connection, singleMemberQuery, null, null, null);
							queriesToExec.Add(sqlContext);
						}
					}
					else
					{
						var sqlContext = new SqlExecutionContext(conn.Connection, queryAsStr, null, null, null);
						queriesToExec.Add(sqlContext);
					}

					List<string> queryResultMember = new List<string>();
					foreach (SqlExecutionContext sql in queriesToExec)
					{
						using (ReaderWrapper readerWrapper = SqlQueryExecutor.ExecuteReader(sql))
						{
							while (readerWrapper.Read())
							{
								string filterValue = readerWrapper.GetValue(0).ToString();
								queryResultMember.Add(ValueFormatAssistant.FormatValueByDefault(filterValue));
							}
						}
					}

					return queryResultMember;
				}, cancelToken));
			}

			connectionTasks.ForEach(task => task.Start());
			Task<List<string>>[] tasksArray = connectionTasks.ToArray();
			// Blocks until at least one task finishes before scanning, so the loop does not spin.
			Task.WaitAny(tasksArray);

			int i = 0;
			while (tasksArray.Length != 0)
			{
				Task<List<string>> curTask = connectionTasks[i];
				if (curTask.IsCompleted)
				{
					if (curTask.IsFaulted)
					{
						connectionTasks.RemoveAt(i);
						// Stepping i back after RemoveAt makes the i++ below revisit the same
						// slot, which now holds the next task.
						i--;
					}
					else
					{
						List<string> result = curTask.GetResultAndExceptionWithCancel();
						if (result.Count > 0 && !mergeValues)
						{
							// Signals the token and returns at once; the remaining tasks' results
							// are discarded.
							cancelTask.Cancel();
							return result;
						}
						queryResult.AddRange(result);
						connectionTasks.RemoveAt(i);
						i--;
					}
				}

				i++;
				// After a full pass the array is rebuilt from the tasks still pending and the loop
				// waits again. It ends when every task has been removed.
				if (i > connectionTasks.Count - 1)
				{
					tasksArray = connectionTasks.ToArray();
					i = 0;

					Task.WaitAny(tasksArray);
				}
			}

			return queryResult;
		}

		/// <summary>
		/// Returns the roles visible under the project filter, optionally narrowed by the
		/// predicate, as a materialized read-only list.
		/// </summary>
		protected ReadOnlyCollection<Role> GetRoles(Func<Role, bool> filter = null)
		{
			IEnumerable<Role> roles = GetProjectDocuments<Role>();

			return (filter == null ? roles : roles.Where(filter)).ToReadOnlyList();
		}

		/// <summary>
		/// Limits documents to those owned by FilterProjectId when authentication is scoped to the
		/// default project.
		/// </summary>
		private IEnumerable<T> GetProjectDocuments<T>() where T : InsightObject
		{
			var documents = Storage.GetAllDocuments<T>();
			return FilterProjectId == Guid.Empty
				? (IEnumerable<T>)documents
				: documents.Where(document => document.OwnerProjectId == FilterProjectId);
		}

		private const string TryInsightUsersSettingKey = "Insight.DataService.TryInsightUsers";
		private const string LogLoginDataSettingKey = "Insight.DataService.LogLoginData";

		private readonly bool _logLoginDataEnabled;
		/// <summary>
		/// The logger is created for the LoginProvider type, so this class's messages appear under
		/// that logger's name.
		/// </summary>
		protected static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(WcfDataService.Code.InsightService.LoginProvider));
	}
}
