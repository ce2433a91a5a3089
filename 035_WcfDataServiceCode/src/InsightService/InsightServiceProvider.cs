/*
 * Hosts the service's data operations: sessions, license checks, Insight object CRUD, dashboard
 * audit logging and a full-text project index. Nearly every public operation first validates the
 * session, usually also the license, then resolves the per-session InsightServiceCache and
 * delegates to helper classes. The constructor's order matters: the license decides cloud mode,
 * and only non-cloud mode creates the default cache, so anything that calls GetServiceCache()
 * without a session needs non-cloud mode. Audit records are queued in a static list by
 * AddInsightLog and written in batches by a static timer shared across instances.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Tools;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataBaseManager.SQLLayer;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Query;
using IxbeDor.Insight.DataBaseManager.SQLLayer.QueryElements;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DatabaseUpdater.Core.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer.Expressions;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.InsightDataBaseManager.Code.CommonInsightSettings;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;
using IxbeDor.Insight.Storage.Repository;
using log4net;

namespace WcfDataService.Code.InsightService
{
	internal class InsightServiceProvider:IDisposable
		{
			/// <summary>
			/// Interval of the audit flush timer; the first tick fires immediately, then every 30
			/// seconds.
			/// </summary>
			private static readonly TimeSpan DashboardAuditFrequency = TimeSpan.FromSeconds(30);

			private static readonly ILog _logger = LogManager.GetLogger(typeof(InsightServiceProvider));

			/// <summary>
			/// Distinct-document threshold for Search; the read loop stops after the document that
			/// pushes the count past this value.
			/// </summary>
			private const int SearchResultCount = 100;

			/// <summary>
			/// common cache
			/// </summary>
			private readonly Dictionary<Guid, InsightServiceCache> _cacheObjects = new Dictionary<Guid, InsightServiceCache>();
			private readonly object _cacheObjectsLock = new object();

			internal readonly bool IsCloud;

			private readonly ConnectionInformation _connectionInformation;

			private readonly IDocumentStorage _storage;

			/// <summary>
			/// Static, so the first instance that creates it owns the only audit timer; its
			/// callback captures that instance's members.
			/// </summary>
			private static Timer s_auditTimer;
			/// <summary>
			/// Pending audit records shared by all instances; the list itself is the lock object
			/// for both producers and the timer flush.
			/// </summary>
			private static readonly List<InsightLogRecord> s_AuditRecords = new List<InsightLogRecord>(); 

			#region Constructors

			public InsightServiceProvider()
			{
				_logger.Info("Created new Insight Service Provider. 5.0");

				// The license is read before the storage and cache setup because IsCloud, derived
				// from it, decides which of the following steps run.
				ConnectionManager.InitDatabaseLogger(ConfigurationManager.AppSettings, "Authentication Service");

				SessionTimeout = GetSessionExpiration();

				AdminDbImportExportProvider = new AdminDbImportExportProvider(this);
				LoginProvider = new LoginProvider(this);
				LicenseProvider = new LicenseProvider();

				IsCloud = LicenseProvider.License.HasActionPermission(LicenseManagement.ActionCategory.Cloud);
				_connectionInformation = ConnectionManager.CreateConnInfoFromAppSettings(ConfigurationManager.AppSettings);
				_storage = new DirectDocumentStorage(_connectionInformation, EStorageType.Default);

				if(!IsCloud)
				{
					// Database upgrade, default cache, license data and audit timer exist only in
					// non-cloud mode; SetLicenseData needs the default cache added just before it.
					DBVersionUpdater.SimpleUpdateInsightBase(_connectionInformation);
					AddServiceCache(_storage, InsightServiceCache.DefaultCacheId);
					LicenseProvider.SetLicenseData(GetServiceCache());

					CreateDashboardUsageLogTimer();
				}

				// Sessions are initialised with the configured timeout and then reloaded from
				// storage, so existing session ids stay valid across a provider restart.
				SessionHelper.Initialize(_connectionInformation, SessionTimeout);

				SessionHelper.RestoreAllSessions();
			}

			#endregion

			#region Properties

			internal AdminDbImportExportProvider AdminDbImportExportProvider { get; private set; }
			internal LoginProvider LoginProvider { get; private set; }
			internal LicenseProvider LicenseProvider { get; private set; }

			public TimeSpan SessionTimeout { get; private set; }

			/// <summary>
			/// Reads the timeout in whole minutes from app settings: "45" gives 45 minutes, while a
			/// missing or non-integer value such as "abc" falls back to the default constant.
			/// </summary>
			private TimeSpan GetSessionExpiration()
			{
				var expirationTime = ConfigurationManager.AppSettings[Constants.ServiceSessionTimeOutSettingsKey];
				
				int expirationTimeInMinutes;

				if (expirationTime != null && int.TryParse(expirationTime, out expirationTimeInMinutes))
				{
					return TimeSpan.FromMinutes(expirationTimeInMinutes);
				}

				return TimeSpan.FromMinutes(Constants.ServiceSessionDefaultTimeOut); // default session timeout
			}

			#endregion

			#region Authentication and Session Update Methods

			internal AuthenticationType GetAuthenticationType()
			{
				try
				{
					_logger.Debug("Getting authentication type...");

					// Cloud mode never consults the default cache, which is not created in that
					// mode; GetServiceCache() would throw there.
					if(IsCloud)
					{
						return new AuthenticationType(EAuthenticationType.SystemAuthentication, false);
					}

					return AuthenticationTypeHelper.GetAuthenticationType(GetServiceCache());
				}
				catch (Exception exc)
				{
					_logger.Error("Couldn't get authentication type.", exc);
					throw;
				}
			}

			/// <summary>
			/// Validates the session before the license, whereas GetSession checks the license
			/// first; both throw on failure.
			/// </summary>
			internal void CheckSession(Guid sessionId, bool checkLicence)
			{
				SessionHelper.CheckSession(sessionId);

				if (checkLicence)
				{
					LicenseProvider.CheckLicence();
				}
			}

			internal Session GetSession(Guid sessionId, bool checkLicence)
			{
				if (checkLicence)
				{
					LicenseProvider.CheckLicence();
				}

				return SessionHelper.GetSession(sessionId);
			}

			/// <summary>
			/// Any exception from session lookup is swallowed; on false the out value is null.
			/// </summary>
			internal bool TryGetSession(Guid sessionId, out Session session)
			{
				session = null;

				try
				{
					session = SessionHelper.GetSession(sessionId);
					return true;
				}
				catch
				{
				}

				return false;
			}
			#endregion

			#region DashBoard methods

			/// <summary>
			/// The session and license are validated before the cloud-mode check, so an invalid
			/// session fails first even outside cloud mode.
			/// </summary>
			internal void UpdateCloudView(Guid sessionId, Guid projectId, Guid viewId, string name, bool delete)
			{
				try
				{
					_logger.DebugFormat("Updating cloud view... Name: {0}", name);

					CheckSession(sessionId, true);

					if (!IsCloud)
					{
						throw new Exception("Cloud view can be updated only in the cloud mode.");
					}

					if (delete)
					{
						// The user comes from the ASP.NET runtime cache entry stored under the
						// session id string, not from SessionHelper.
						InsightCloudServiceProvider.Instance.UnregisterDashboard(GetCacheObject<Session>(sessionId).User, viewId);
					}
					else
					{
						InsightCloudServiceProvider.Instance.RegisterDashboard(GetCacheObject<Session>(sessionId).User, projectId, viewId,
																			   name);
					}
				}
				catch (Exception exc)
				{
					_logger.Error("Couldn't update cloud view.", exc);
					throw;
				}
			}

			/// <summary>
			/// Rights are only stored in non-cloud mode and apply to the cache that the session
			/// points to.
			/// </summary>
			internal void SetRights(Guid sessionId, Guid projectId, string viewId, Dictionary<Guid, int> rolesRight)
			{
				try
				{
					_logger.DebugFormat("Set rights... View id: {0}", viewId);
					var session = GetSession(sessionId, true);

					if (IsCloud)
					{
						throw new Exception("Couldn't set rights in the cloud mode.");
					}

					RoleHelper.SetRights(session, GetServiceCache(session), projectId, viewId, rolesRight);
				}
				catch (Exception exc)
				{
					_logger.Error("Couldn't set rights.", exc);
					throw;
				}
			}

			#endregion

			/// <summary>
			/// Logout and close session.
			/// </summary>
			internal void Logout(Guid sessionId)
			{
				try
				{
					_logger.Debug("Trying to logout...");

					// The license is not checked, so a user can log out even when the license
					// check would fail.
					var session = GetSession(sessionId, false);

					// The logout record must be queued before the session is deleted, because
					// AddInsightLog looks the session up again.
					AddInsightLog(sessionId, new InsightLogRecord { User = session.User, Event = InsightLogRecord.EventType.Logout });

					SessionHelper.DeleteSession(sessionId);
				}
				catch(Exception exc)
				{
					_logger.Error("Couldn't logout.", exc);
					throw;
				}
			}

			/// <summary>
			/// Verifies the old password from parameters against the stored hash, stores the hash
			/// of the new one, then logs in. It throws in cloud mode, on a wrong old password, or
			/// when the user may not change passwords.
			/// </summary>
			internal Guid ChangePassword(ParametersDictionary parameters, string password, out User user)
			{
				if(IsCloud)
				{
					throw new Exception("Cannot change passwor in cloud mode.");
				}

				var login = parameters.Login;
				var serviceCache = GetServiceCache();
				// Looked up under lock, presumably so the check and update below act on a
				// consistent user record.
				var insightUser = InsightUserHelper.FindByLoginWithLock(serviceCache, login);

				if(insightUser.CanChangePassword)
				{
					if(!LoginProvider.ComparePassword(parameters.Password, insightUser.Password))
					{
						throw new Exception("Incorrect username/password combination.");
					}

					InsightUserHelper.ChangePassword(serviceCache, insightUser, LoginProvider.GetPasswordHash(password));
					// After the change, Login receives the new plain text password the caller
					// entered.
					parameters.Password = password;
					return LoginProvider.Login(parameters, out user);
				}

				throw new Exception("User cannot change password");
			}

			#region Insight Objects methods

			/// <summary>
			/// Collects objects of each requested type name through its factory helper, appending
			/// results in the order the types are given. A null type list still requires a valid
			/// session and license, then yields an empty list.
			/// </summary>
			internal List<InsightObject> GetAllObjects(Guid sessionId, IEnumerable<string> objectTypes)
			{
				try
				{
					// Tag used to pair the BEGIN and END debug lines of one call, e.g.
					// "[GetAllObjects:17]".
					string strPerfID = string.Format("[{0}:{1}]", MethodInfo.GetCurrentMethod().Name, Counter.GetNext());
					_logger.DebugFormat("{0}-BEGIN Getting objects...", strPerfID);

					var session = GetSession(sessionId, true);

					if(objectTypes == null)
					{
						return new List<InsightObject>();
					}

					var insightObjects = new List<InsightObject>();

					foreach(var type in objectTypes)
					{
						_logger.DebugFormat("Getting objects... Type: {0}", type);

						insightObjects.AddRange(InsightObjectFactory.GetHelper(type).GetAll(GetCacheObject<Session>(sessionId),
																						GetServiceCache(session)));
					}
					_logger.DebugFormat("{0}-END", strPerfID);
					return insightObjects;
				}
				catch(Exception exc)
				{
					_logger.Error("Couldn't get objects.", exc);
					throw;
				}
			}

			internal InsightObject GetObject(Guid sessionId, string objectType, Guid id)
			{
				try
				{
					_logger.DebugFormat("Getting object... Type: {0}, Id: {1}", objectType, id);
					var session = GetSession(sessionId, true);
					return InsightObjectFactory.GetHelper(objectType).GetById(session, GetServiceCache(session), id);
				}
				catch (Exception exc)
				{
					_logger.Error("Couldn't get objects.", exc);
					throw;
				}
			}

			internal void SaveObject(Guid sessionId, InsightObject obj)
			{
				try
				{
					_logger.DebugFormat("Saving object... Type: {0}, Id: {1}", obj.GetType().Name, obj.Id);

					var session = GetSession(sessionId, true);

					var insightServiceCache = GetServiceCache(session);

					InsightObjectFactory.Save(session, insightServiceCache, obj);

					// Notifies the cache only after a successful save; if Save throws, OnChanged
					// is not raised.
					insightServiceCache.OnChanged();
				}
				catch (Exception exc)
				{
					_logger.Error("Couldn't save object.", exc);
					throw;
				}
			}

			/// <summary>
			/// Null or empty input returns without validating the session. Each object goes through
			/// SaveObject, which re-checks session and license and raises OnChanged per object; the
			/// first failure stops the loop, leaving earlier objects already saved.
			/// </summary>
			internal void SaveObjects(Guid sessionId, List<InsightObject> objects)
			{
				if(objects == null || objects.Count == 0)
				{
					return;
				}

				try
				{
					_logger.DebugFormat("Saving objects...");

					CheckSession(sessionId, true);

					foreach (var insightObject in objects)
					{
						SaveObject(sessionId, insightObject);
					}
				}
				catch (Exception exc)
				{
					_logger.Error("Couldn't save object.", exc);
					throw;
				}
			}

			internal void DeleteObjectById(Guid sessionId, string objectType, Guid id)
			{
				try
				{
					_logger.DebugFormat("Deletting object... Type: {0}, Id: {1}", objectType, id);

					var session = GetSession(sessionId, true);

					var insightServiceCache = GetServiceCache(session);

					InsightObjectFactory.GetHelper(objectType).Delete(session, insightServiceCache, id);

					// Raised only after the helper's Delete returns without throwing.
					insightServiceCache.OnChanged();
				}
				catch (Exception exc)
				{
					_logger.Error("Couldn't delete object.", exc);
					throw;
				}
			}

			/// <summary>
			/// Deletes by instance through the factory, unlike DeleteObjectById, which resolves the
			/// helper from a type name.
			/// </summary>
			internal void DeleteObject(Guid sessionId, InsightObject obj)
			{
				try
				{
					_logger.DebugFormat("Deletting object... Type: {0}, Id: {1}", obj.GetObjectType(), obj.Id);

					var session = GetSession(sessionId, true);

					var insightServiceCache = GetServiceCache(session);

					InsightObjectFactory.Delete(session, insightServiceCache, obj);

					insightServiceCache.OnChanged();
				}
				catch (Exception exc)
				{
					_logger.Error("Couldn't delete object.", exc);
					throw;
				}
			}

			#endregion

			#region Cache Objects Methods

			/// <summary>
			/// A null session maps to DefaultCacheId. An id with no registered cache throws
			/// ArgumentException, which is what non-cloud-only callers hit in cloud mode.
			/// </summary>
			internal InsightServiceCache GetServiceCache(Session session = null)
			{
				var insightServiceCacheId = session == null ? InsightServiceCache.DefaultCacheId : session.CacheId;
					

				InsightServiceCache cache;

				lock (_cacheObjectsLock)
				{
					if(_cacheObjects.TryGetValue(insightServiceCacheId, out cache))
					{
						return cache;
					}
				}

				throw new ArgumentException(string.Format("Cache with Id = {0} is not found", insightServiceCacheId));
			}

			/// <summary>
			/// The unlocked check skips locking when the id already exists; the second check inside
			/// the lock keeps two concurrent callers from both creating a cache for the same id. An
			/// existing entry is never replaced.
			/// </summary>
			internal void AddServiceCache(IDocumentStorage storage, Guid id)
			{
				if(_cacheObjects.ContainsKey(id) == false)
				{
					lock (_cacheObjectsLock)
					{
						if(_cacheObjects.ContainsKey(id) == false)
						{
							_cacheObjects[id] = new InsightServiceCache(storage);
						}
					}
				}
			}

			/// <summary>
			/// Returns default(T), null for reference types, when the runtime cache is unavailable,
			/// the key is absent, or the stored value is not a T.
			/// </summary>
			private static T GetCacheObject<T>(Guid id)
			{
				if (HttpRuntime.Cache != null)
				{
					var cacheObject = HttpRuntime.Cache[id.ToString()];

					if (cacheObject is T)
					{
						return (T)cacheObject;
					}
				}

				return default(T);
			}

			#endregion

			private void CreateDashboardUsageLogTimer()
			{
				// Later instances return here and reuse the timer created by the first one.
				if (s_auditTimer != null)
				{
					return;
				}

				try
				{
					var callback = new TimerCallback(param =>
						{
							try
							{
								// An empty queue returns from the whole callback, so the license
								// notification below runs only on ticks that found records.
								if(s_AuditRecords.Count == 0)
								{
									return;
								}

								var computedAuditBatch = new List<InsightLogRecord>();

								// The batch is copied and cleared under the lock, then written
								// outside it, so AddInsightLog callers are not blocked during the
								// database write.
								lock (s_AuditRecords)
								{
									computedAuditBatch.AddRange(s_AuditRecords);
									s_AuditRecords.Clear();
								}

								WriteInsightLog(computedAuditBatch);
							}
							catch(Exception exc)
							{
								_logger.Error("Couldn't flush audit batches.", exc);
							}

							// Runs after the flush attempt even when writing failed, because the
							// write's exception is caught above.
							LicenseProvider.CheckAndSendNotification(GetServiceCache());
						});

					s_auditTimer = new Timer(callback, null, TimeSpan.Zero, DashboardAuditFrequency);
				}
				catch (Exception exc)
				{
					_logger.Error("Couldn't add audit timer.", exc);
				}
			}

			#region Audit methods

			/// <summary>
			/// Stamps the record with the session's application type, then filters it. Login and
			/// Logout are always queued; OpenView, PrintView, PrintReport and ExportToExcel only
			/// when the cache's log level has the DashboardUsage flag. Any other event is dropped
			/// silently.
			/// </summary>
			internal void AddInsightLog(Guid sessionId, InsightLogRecord insightLogRecord)
			{
				var session = GetSession(sessionId, false);
				insightLogRecord.ApplicationType = session.ApplicationType;

				lock (s_AuditRecords)
				{
					var level = LogSettingsHelper.GetLogLevel(GetServiceCache(session));

					if(insightLogRecord.Event == InsightLogRecord.EventType.Login ||
						insightLogRecord.Event == InsightLogRecord.EventType.Logout ||
						((insightLogRecord.Event == InsightLogRecord.EventType.OpenView ||
						insightLogRecord.Event == InsightLogRecord.EventType.PrintView ||
						insightLogRecord.Event == InsightLogRecord.EventType.PrintReport ||
						insightLogRecord.Event == InsightLogRecord.EventType.ExportToExcel) &&
						level.HasFlag(ELogLevel.DashboardUsage)))
					{
						s_AuditRecords.Add(insightLogRecord);
					}
				}
			}

			private void WriteInsightLog(IEnumerable<InsightLogRecord> auditRecords)
			{
				// Column order here must match the value order in AddRow below; the record's
				// UserName is written to the "User" column.
				var query = new FastInsert("INSIGHTLOG", false);
				query.Columns.Add(new SQLColumn(query.Table, "Datetime", System.Data.DbType.DateTime));
				query.Columns.Add(new SQLColumn(query.Table, "User", System.Data.DbType.String));
				query.Columns.Add(new SQLColumn(query.Table, "ProjectId", System.Data.DbType.String));
				query.Columns.Add(new SQLColumn(query.Table, "Event", System.Data.DbType.String));
				query.Columns.Add(new SQLColumn(query.Table, "Value", System.Data.DbType.String));
				query.Columns.Add(new SQLColumn(query.Table, "ApplicationType", System.Data.DbType.String));
				
				foreach (var auditRecord in auditRecords)
				{
					// ApplicationType is stored as its enum name string.
					query.AddRow(auditRecord.Datetime, auditRecord.UserName, auditRecord.ProjectId, auditRecord.Event, auditRecord.Value, auditRecord.ApplicationType.ToString());
				}

				SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, query);
			}

			internal void RemoveInsightLog(Guid sessionId, DateTime olderThan)
			{
				try
				{
					_logger.Debug("RemoveInsightLog");
					CheckSession(sessionId, true);

					// Removes audit rows whose Datetime is less than or equal to olderThan, so a
					// row stamped exactly at olderThan is also deleted.
					var insightLogQuery = new Delete("INSIGHTLOG");
					insightLogQuery.Where = new SQLMathExpression(
						new SQLColumn(insightLogQuery.From, "Datetime"),
						SQLOperator.LessOrEqual,
						new SQLConstant(olderThan));

					SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, insightLogQuery);
				}
				catch (Exception exc)
				{
					_logger.Error("Couldn't RemoveInsightLog.", exc);
					throw;
				}
			}

			#endregion

			#region IDisposable members

			/// <summary>
			/// Disposes every service cache that was registered.
			/// </summary>
			public void Dispose()
			{
				foreach(var item in _cacheObjects.Values)
				{
					item.Dispose();
				}
			}

			#endregion

			#region Search

			/// <summary>
			/// Removes only the index rows matching both the project and the document id.
			/// </summary>
			public void DeleteFromIndex(Guid sessionId, Guid projectId, Guid documentId)
			{
				CheckSession(sessionId, true);

				var delete = new Delete("ProjectIndex");
				delete.Where.AddOperands(new SQLColumn(delete.From, "ProjectId"),SQLOperator.Equal, new SQLConstant(projectId),
					SQLOperator.And,
					new SQLColumn(delete.From, "DocumentId"), SQLOperator.Equal, new SQLConstant(documentId));

				SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, delete);
			}

			/// <summary>
			/// Appends one index row per IndexObject in a single batch insert; the AddColumn order
			/// defines the AddRow value order. Earlier rows for the same document are not removed
			/// here.
			/// </summary>
			public void SaveIndexForDocument(Guid sessionId, List<IndexObject> indexes)
			{
				CheckSession(sessionId, true);

				var query = new FastInsert("ProjectIndex", false);

				query.AddColumn("ProjectId", System.Data.DbType.Guid);
				query.AddColumn("ProjectName", System.Data.DbType.String);
				query.AddColumn("DocumentId", System.Data.DbType.Guid);
				query.AddColumn("DocumentName", System.Data.DbType.String);
				query.AddColumn("DocumentCategory", System.Data.DbType.String);
				query.AddColumn("DocumentPart", System.Data.DbType.String);

				foreach (var indexObject in indexes)
				{
					var documentValue = indexObject.DocumentPart;

					// Long parts are cut to 2000 characters: a 2500-character part keeps its first
					// 2000. A null part is stored as null.
					if (documentValue != null && documentValue.Length > 2000)
					{
						documentValue = indexObject.DocumentPart.Substring(0, 2000);
					}

					query.AddRow(indexObject.ProjectId, indexObject.ProjectName, indexObject.DocumentId, indexObject.DocumentName,
						indexObject.DocumentCategory, documentValue);
				}

				SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, query);
			}

			/// <summary>
			/// Case-insensitive substring search: the column is lowered in SQL and the query is
			/// lowered here, so "Sales" matches "quarterly SALES". A % or _ inside the query acts
			/// as a LIKE wildcard.
			/// </summary>
			public List<IndexObject> Search(Guid sessionId, string query)
			{
				CheckSession(sessionId, true);

				var stopWatch = System.Diagnostics.Stopwatch.StartNew();
				var sqlQuery = new Select("ProjectIndex", "ProjectId", "ProjectName", "DocumentId", "DocumentName", "DocumentPart", "DocumentCategory");
				sqlQuery.Where.AddOperands(new SQLFunction("LOWER", new SQLColumn(sqlQuery.From, "DocumentPart")),
					SQLOperator.Like, new SQLConstant("%" + query.ToLower() + "%"));

				var searchResults = new List<IndexObject>();
				// Groups matching rows by project, then by document, pairing each document's
				// IndexObject with every matching part text.
				var documents = new Dictionary<Guid, Dictionary<Guid, Pair<IndexObject, List<string>>>>();

				using (ReaderWrapper reader = SQLQueryExecutor.ExecuteReader(_connectionInformation, sqlQuery))
				{
					int count = 0;

					while (reader.Read())
					{
						Guid projectId = reader.GetGuid(0);
						string projectName = reader.GetString(1);
						Guid documentId = reader.GetGuid(2);
						string documentName = reader.GetString(3);
						string documentPart = reader.GetString(4);
						// Read through GetValue, so a database null becomes an empty string
						// instead of failing as GetString would.
						string documentCategory = reader.GetValue(5).ToString();

						if (!documents.ContainsKey(projectId))
						{
							documents.Add(projectId, new Dictionary<Guid, Pair<IndexObject, List<string>>>());
						}

						if (!documents[projectId].ContainsKey(documentId))
						{
							var indexObject = new IndexObject
							{
								ProjectId = projectId,
								ProjectName = projectName,
								DocumentId = documentId,
								DocumentName = documentName,
								DocumentCategory = documentCategory
							};

							var partNamesList = new List<string>();
							documents[projectId].Add(documentId, new Pair<IndexObject, List<string>>(indexObject, partNamesList));

							// Counts distinct documents, not rows; extra parts of a known document
							// do not increase it.
							count++;
						}
						
						var currentDocument = documents[projectId][documentId].Second;
						
						currentDocument.Add(documentPart);

						// The check follows the part add, so the loop ends after the 101st
						// distinct document's first part is recorded, giving at most 101 results.
						if (count > SearchResultCount)
						{
							break;
						}
					}
				}

				foreach (var projectDocuments in documents.Values)
				{
					foreach (var documentContainer in projectDocuments.Values)
					{
						// Each result carries all its matching parts joined with ", ", e.g. "part
						// A, part B".
						documentContainer.First.DocumentPart = string.Join(", ", documentContainer.Second);
						searchResults.Add(documentContainer.First);
					}
				}

				stopWatch.Stop();

				_logger.InfoFormat("Search string={0} result count= {1} execution time={2}", query, searchResults.Count, stopWatch.Elapsed);

				return searchResults;
			}

			#endregion

			/// <summary>
			/// Uses the type's simple name as the factory key; the Cast throws InvalidCastException
			/// if the helper returns objects that are not T.
			/// </summary>
			internal List<T> GetAllObjects<T>(Guid sessionId) where T : InsightObject
			{
                return GetAllObjects(sessionId, new[] { typeof(T).Name })
                    .Cast<T>()
                    .ToList();
			}

			internal List<InsightObject> GetAllObjects(Guid sessionId, params Type[] objectTypes)
			{
				// Only the simple type name is passed, so types that share a name in different
				// namespaces resolve to the same helper.
				var typeNames =objectTypes.Select(type => type.Name);
				return GetAllObjects(sessionId, typeNames);
			}

			/// <summary>
			/// Checks the license as well as the session, then builds the documents from the cache
			/// that the session selects.
			/// </summary>
			internal SessionDocuments GetSessionDocuments(Guid sessionId)
			{
				return GetSessionDocuments(GetSession(sessionId, true));
			}

			internal SessionDocuments GetSessionDocuments(Session session)
			{
				var serviceCache = GetServiceCache(session);
				return new SessionDocuments(session, serviceCache);
			}
		}
}
