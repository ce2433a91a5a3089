/*
 * Logs a user in and records the attempt. Login ends any earlier session named in the parameters,
 * builds the user, loads the tenant's SQL function documents into the query template loader, and
 * caches a new session under a fresh id. It then writes a login record for selected application
 * types. On any failure it writes a rejection or failed-login record and rethrows. The static
 * verbose-logging flag, read from settings in the constructor, decides whether parameters and user
 * details are logged. ComparePassword checks a plain password against a user's stored hash.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using log4net;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.InsightDataBaseManager.Code;
using IxbeDor.Insight.InsightDataBaseManager.Code.CommonInsightSettings;

namespace WcfDataService.Code.InsightService
{
	using IxbeDor.Insight.DataService.Code.InsightService;

	/// <summary>
	/// This class used for login users during login phase.
	/// </summary>
	internal class LoginProvider
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(LoginProvider));
		private readonly InsightServiceProvider _serviceProvider;
		/// <summary>
		/// Static, so each new provider rereads the setting and overwrites the value for every
		/// instance.
		/// </summary>
		private static bool _logLoginDataEnabled;

		internal LoginProvider(InsightServiceProvider serviceProvider)
		{
			_serviceProvider = serviceProvider;
			// A missing setting, or text that is not "true" or "false", leaves verbose logging
			// off.
			if (!bool.TryParse(SettingsManager.GetSetting("Insight.DataService.LogLoginData"), out _logLoginDataEnabled))
				_logLoginDataEnabled = false;
		}

		internal Guid Login(ParametersDictionary parameters, out User user)
		{
			user = null;
			// Stays Guid.Empty if a failure happens before a new id is made, so the catch block
			// then logs against an empty session.
			var sessionId = Guid.Empty;

			// Resolved outside the try so the catch block can use it; if this call throws, no
			// failure record is written.
			var tenantId = _serviceProvider.GetTenantId(parameters);
			try
			{
				var methodName = MethodBase.GetCurrentMethod().Name;
				var count = Counter.GetNext();
				// Gives an id such as "[Login:7]", so the start and END debug lines of one call
				// can be matched.
				var id = string.Format("[{0}:{1}]", methodName, count);
				_logger.DebugFormat("{0} Trying to login...", id);
				if (_logLoginDataEnabled)
					_logger.DebugFormat("Login parameters are: {0}{1}", Environment.NewLine, parameters);

				// A caller that sends an existing session id has that session ended before a new
				// one is created.
				if (parameters.SessionId != Guid.Empty)
				{
					_serviceProvider.Logout(parameters, parameters.SessionId,tenantId);
				}

				sessionId = Guid.NewGuid();
				var cache = _serviceProvider.GetStorage(tenantId);
				// If this throws, user is still null, and the generic failure record in the catch
				// block gets a null user.
				user = UserBuilder.GetUser(_serviceProvider, parameters,tenantId);

				FillSQLFunctions(cache,tenantId);
				// The new session id is also placed in the user's parameters.
				user.Parameters.Add("SessionId", sessionId.ToString());

				// add session to sessions cache
				var session = new Session(sessionId, user)
				    { TenantId = user.TenantId, ApplicationType = parameters.ApplicationType };
				_serviceProvider.AddSessionToCache(session);

				LogUser(user);

				//Add Insight Login Logs
				if (AddInsightLoginLog(parameters.ApplicationType))
				{
					int usersCount;
					if (_serviceProvider.LoadBalancingEnabled)
					{
						DateTime lastRecordedTime;
						// Takes the count from the tenant storage and adds one to include this
						// login.
						usersCount = LogSettingsHelper.GetConcurrentUserCount(cache, parameters.ApplicationType,out lastRecordedTime) + 1;
					}
					else
						usersCount = _serviceProvider.LicenseProvider.GetConcurrentUserCount(parameters.ApplicationType);
					var insightLogRecord = InsightLogRecord.Create(user,
						InsightLogRecord.EventType.Login,"", usersCount.ToString(), parameters, true);
					
					_serviceProvider.AddInsightLog(sessionId, tenantId, insightLogRecord, false);
				}

				_logger.DebugFormat("{0}-END", id);
				return sessionId;
			}
			catch (Exception ex)
			{
				if (ex is FaultException<MaximumNamedUsersException>)
				{
					// The user is looked up again by id, since the built user may be null when the
					// named-user limit is hit.
					var userId = UserBuilder.GetUserId(_serviceProvider, parameters, tenantId);
					var concurrentUserCount = _serviceProvider.LicenseProvider.GetConcurrentUserCount(parameters.ApplicationType).ToString();
					var insightLogRecord = new InsightLogRecord(parameters.Login,
						userId,
						InsightLogRecord.EventType.UserIsRejected,
						parameters.ApplicationType,
						concurrentUserCount,
						"",
						tenantId,
						true);

					_serviceProvider.AddInsightLog(sessionId, tenantId, insightLogRecord, true);
				}
				else
				{
					_serviceProvider.AddInsightLog(sessionId, tenantId,
							new InsightLogRecord(user,
								InsightLogRecord.EventType.Login, string.Empty,
								_serviceProvider.LicenseProvider.GetConcurrentUserCount(parameters.ApplicationType).ToString(),
								parameters, false), true);
				}

				_logger.Error("Could not login.", ex);
				// Rethrows with the original stack, so callers still see the failure after it is
				// logged.
				throw;
			}
		}

		private bool AddInsightLoginLog(EApplicationType type)
		{
			// Only these five application types get a login record.
			return (type == EApplicationType.DInsight || type == EApplicationType.RInsight || type == EApplicationType.ExportImport ||
				type == EApplicationType.MaterialLicense || type == EApplicationType.FuelPurchaseSummary);
		}

		private void LogUser(User user)
		{
			if (_logLoginDataEnabled)
			{
				_logger.InfoFormat("User ID is {0}", user.ID);

				_logger.InfoFormat("Mapped parameters for the user are: {0}{1}", Environment.NewLine,
					string.Join(Environment.NewLine, user.Parameters.Select(parameter => string.Format("\t{0}\t{1}", parameter.Key, parameter.Value)).ToArray()));

				_logger.InfoFormat("User projects: {0}", string.Join(", ", user.Projects.Select(definition => definition.Name)));


				_logger.InfoFormat("User properties are: {0}{1}", Environment.NewLine, user.UserProperties);

				DashboardTheme dashboardTheme = null;
				// For this fixed id no theme is loaded, so the log reports "User theme is null.".
				if (user.ID != "{0707A12A-F458-4d9a-B006-2DF90707A12A}")
				{
					_serviceProvider.GetStorage(user.TenantId).TryLoadDocument(user.DashboardThemeId, out dashboardTheme);
				}

				_logger.InfoFormat("{0}", dashboardTheme != null ? string.Format("User theme is: {0}", dashboardTheme.Name) : "User theme is null.");

				_logger.InfoFormat("User marker filtering settings is: {0}", user.MarkerFilteringSettings);
			}
		}

		private static void FillSQLFunctions(IDocumentStorage cache,string userTenantId)
		{
			if (cache == null)
				throw new ArgumentNullException("cache");
			var sqlFunctionDocuments = cache.GetAllDocuments<SQLFunctionDocument>();

			QueryTemplateLoader.Instance.SetAdditionSQlFunction(sqlFunctionDocuments, userTenantId);
		}

		internal static bool ComparePassword(string password, InsightUser user)
		{
			try
			{
				// Hashes the given password with the user's id and type, then compares it to the
				// stored hash ignoring case.
				return String.Compare(CryptoManager.GetHash(password, user.Id, user.UserType), user.Password, StringComparison.OrdinalIgnoreCase) == 0;
			}
			catch (Exception ex)
			{
				_logger.Error("Could not compare passwords.", ex);
				// Any error counts as a mismatch, so the login is refused rather than the
				// exception spreading.
				return false;
			}
		}
	}
}
