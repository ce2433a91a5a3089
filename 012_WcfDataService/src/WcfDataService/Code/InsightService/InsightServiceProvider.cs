/*
 * Hosts the server-side core of the Insight data service. At construction it reads the admin
 * database connection from settings, updates that database's schema, builds a document cache over
 * it, loads licence data and restores persisted sessions. Most operations first validate the
 * caller's session, and usually the licence, through SessionHelper and LicenseProvider; they then
 * read or change Insight objects through InsightObjectFactory helpers against the shared cache,
 * calling OnChanged after writes. Audit and named-user changes are queued in static lists under a
 * lock, and a static timer flushes them to the INSIGHTLOG and NAMEDUSERS tables. Other methods
 * maintain and search the ProjectIndex table and gather per-project data source and size details
 * from each project's meta database.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.Tools;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

using IxbeDor.Insight.DBCore;

using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;
using IxbeDor.Insight.InsightDataBaseManager.Code.CommonInsightSettings;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.Storage.Repository;
using WcfDataService.Code.InsightService;
using log4net;

using SessionHelper = IxbeDor.Insight.InsightDataBaseManager.Authentication.SessionHelper;

namespace WcfDataService.Code.InsightService
{
    /// <summary>
    /// Is responsible for management of InsightService module in DataService.
    /// </summary>
    internal class InsightServiceProvider : IDisposable
    {
        #region _Logger

        private static readonly ILog _logger = LogManager.GetLogger(typeof(InsightServiceProvider));

        #endregion

        #region SearchResultCount

        /// <summary>
        /// Search stops reading rows once the number of distinct documents collected exceeds this
        /// value, so one search returns at most 101 documents before rights filtering.
        /// </summary>
        private const int SearchResultCount = 100;

        #endregion

        #region _connectionInformation

        /// <summary>
        /// Admin database connection built in Init from the "Insight.Admin." settings; every direct
        /// SQL statement in this class runs against it.
        /// </summary>
        protected ConnectionInformation _connectionInformation;

        #endregion

        /// <summary>
        /// The three sub-providers are created in Init. The first two are handed this provider
        /// while its connection and cache are still null.
        /// </summary>
        internal AdminDbImportExportProvider AdminDbImportExportProvider { get; set; }

        internal LoginProvider LoginProvider { get; set; }

        internal LicenseProvider LicenseProvider { get; set; }

        /// <summary>
        /// Set once in Init from the session timeout setting, in minutes, and passed to
        /// SessionHelper.Initialize.
        /// </summary>
        public TimeSpan SessionTimeout { get; private set; }

        public ConnectionInformation ConnectionInformation
        {
            get
            {
                return _connectionInformation;
            }
        }

        public InsightServiceCache Cache
        {
            get
            {
                return _cache;
            }
        }

        /// <summary>
        /// Period of the static audit timer: queued audit records and named-user changes are
        /// written at most every 30 seconds.
        /// </summary>
        private static readonly TimeSpan DashboardAuditFrequency = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Static, so it is shared by all provider instances; CreateDashboardUsageLogTimer creates
        /// it only when it is still null.
        /// </summary>
        private static System.Threading.Timer s_auditTimer;

        /// <summary>
        /// Pending audit records waiting for the timer to write them. This list's monitor also
        /// guards s_NamedUsersToUpdate, so both queues are always swapped together.
        /// </summary>
        private static readonly List<InsightLogRecord> s_AuditRecords = new List<InsightLogRecord>();
        /// <summary>
        /// Pending NAMEDUSERS inserts or updates produced by AddInsightLog for logins, rejects and
        /// admits; drained by the timer callback.
        /// </summary>
        private static readonly List<NamedUserInfo> s_NamedUsersToUpdate = new List<NamedUserInfo>();

        #region _cache

        /// <summary>
        /// Document cache over the admin database, shared by all object, rights and
        /// session-document operations. It is created in Init and disposed in Dispose.
        /// </summary>
        protected InsightServiceCache _cache;
        #endregion

        #region CONTRUCTORS

        public InsightServiceProvider()
        {
            Init();
        }

        /// <summary>
        /// Order matters. The connection must exist before the schema update and the cache. The
        /// cache must exist before licence data is read from it and before the timer's first tick,
        /// which fires at once and reads log settings from the cache. Sessions are restored last,
        /// once everything they might use is in place.
        /// </summary>
        protected virtual void Init()
        {
            _logger.Info("Created new Insight Service Provider.");

            // Sets up database logging from the raw AppSettings under the "Authentication Service"
            // name before anything else can log to the database.
            ConnectionManager.InitDatabaseLogger(ConfigurationManager.AppSettings, "Authentication Service");

            SessionTimeout = GetSessionExpiration();

            AdminDbImportExportProvider = new AdminDbImportExportProvider(this);
            LoginProvider = new LoginProvider(this);
            LicenseProvider = new LicenseProvider();

            var settingsManager = ServiceProvider.GetService<ISettingsManager>();
            // Reads keys such as "Insight.Admin.MasterDBConnectionString" through the
            // service-located settings manager.
            _connectionInformation = CreateConnInfoFromAppSettings(settingsManager, "Insight.Admin.");

            //updating database
            DBVersionUpdater.SimpleUpdateInsightBase(_connectionInformation, null);


            _cache = new InsightServiceCache(new InsightDirectDocumentStorage(_connectionInformation));

            // Licence data comes from documents in the cache, so this must follow cache creation.
            LicenseProvider.SetLicenseData(GetServiceCache());

            CreateDashboardUsageLogTimer();

            //initializing session table and restoring sessions
            SessionHelper.Initialize(_connectionInformation, SessionTimeout);

            SessionHelper.RestoreAllSessions();

        }

        /// <summary>
        /// Builds a ConnectionInformation from three settings named prefix plus
        /// MasterDBConnectionString, MasterDBName and MasterDBProviderName. The connection string
        /// is stored encrypted and is decrypted here.
        /// </summary>
        private ConnectionInformation CreateConnInfoFromAppSettings(ISettingsManager manager, string keyPefix)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }
            if (keyPefix == null)
            {
                throw new ArgumentNullException("keyPefix");
            }

            string connectionString =
                CryptoManager.Decrypt(manager.GetSetting(keyPefix + "MasterDBConnectionString"));
            string databaseName = manager.GetSetting(keyPefix + "MasterDBName");
            string providerName = manager.GetSetting(keyPefix + "MasterDBProviderName");

            return new ConnectionInformation(databaseName, providerName, connectionString);
        }
        #endregion

        #region METHODS FOR Authentication


        /// <summary>
        /// Reads the timeout setting as whole minutes. For example, "20" gives 20 minutes. A
        /// missing or non-integer value such as "20.5" or "abc" falls back to
        /// Constants.ServiceSessionDefaultTimeOut minutes.
        /// </summary>
        private TimeSpan GetSessionExpiration()
        {
            string sessionTimeoutStr =
                SettingsManager.GetSetting(Constants.ServiceSessionTimeOutSettingsKey);

            int timeout;
            if (sessionTimeoutStr != null && int.TryParse(sessionTimeoutStr, out timeout))
            {
                return TimeSpan.FromMinutes(timeout);
            }
            else
            {
                return TimeSpan.FromMinutes(Constants.ServiceSessionDefaultTimeOut);
            }
        }


        #endregion

        /// <summary>
        /// Delegates to the first AuthenticationObject in the cache. If none exists, First throws;
        /// the error is logged and rethrown to the caller.
        /// </summary>
        internal EAuthenticationType GetAuthenticationType(EApplicationType applicationType, string applicationName)
        {
            try
            {
                _logger.DebugFormat("Getting authentication type for application {0}{1}...", applicationType, string.IsNullOrEmpty(applicationName) ? "" : " (" + applicationName + ")");

                var authentificationObject = InsightObjectFactory.GetAll<AuthenticationObject>(null, _cache).First();

                return authentificationObject.GetAuthenticationType(applicationType, applicationName);
            }
            catch (Exception exc)
            {
                _logger.Error("Couldn't get authentication type.", exc);
                throw;
            }
        }

        /// <summary>
        /// Validates the session first and the licence second. GetSession checks them in the
        /// opposite order.
        /// </summary>
        internal void CheckSession(Guid sessionId, bool checkLicence)
        {
            SessionHelper.CheckSession(sessionId);
            if (checkLicence)
            {
                LicenseProvider.CheckLicence();
            }
        }

        /// <summary>
        /// Throws if the licence check fails or the session is not found. With checkLicence false,
        /// only the session lookup is done, as Logout does.
        /// </summary>
        internal Session GetSession(Guid sessionId, bool checkLicence)
        {
            if (checkLicence)
            {
                LicenseProvider.CheckLicence();
            }
            return SessionHelper.GetSession(sessionId);
        }

        /// <summary>
        /// Swallows any exception from the session lookup and reports it as false, leaving session
        /// null.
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
                return false;
            }
        }

        /// <summary>
        /// Requires a valid session and licence, then lets RoleRightsUtils apply the role-to-right
        /// map for the given project and view through the shared cache.
        /// </summary>
        internal void SetRights(Guid sessionId, Guid projectId, string viewId, Dictionary<Guid, int> rolesRight)
        {
            try
            {
                _logger.DebugFormat("Set rights... View id: {0}", viewId);

                RoleRightsUtils.SetRights(GetSession(sessionId, true), _cache, projectId, viewId, rolesRight);
            }
            catch (Exception exc)
            {
                _logger.Error("Couldn't set rights.", exc);
                throw;
            }
        }

        /// <summary>
        /// Never rethrows. On success it queues a successful Logout record for the session's user
        /// and then deletes the session. On any failure it queues a failed Logout record with no
        /// user and logs the error, but the exception goes no further.
        /// </summary>
        internal void Logout(ParametersDictionary parameters, Guid sessionId)
        {
            try
            {
                _logger.Debug("Trying to logout...");
                var session = GetSession(sessionId, false);

                AddInsightLog(sessionId, new InsightLogRecord(session.User, InsightLogRecord.EventType.Logout, true, parameters), false);

                SessionHelper.DeleteSession(sessionId);
            }
            catch (Exception exc)
            {
                _logger.Warn("Couldn't logout.", exc);

                AddInsightLog(sessionId, new InsightLogRecord(null, InsightLogRecord.EventType.Logout, false, parameters), true);

                _logger.Error("Couldn't logout.", exc);
            }
        }

        #region CHANGE USER PASSWORD
        /// <summary>
        /// Checks run in a fixed order: known login, permission to change, non-empty new password,
        /// then old password match. An unknown login and a wrong old password raise the same
        /// WrongPasswordException message. On success it returns the saved user together with the
        /// password hash it had before the change.
        /// </summary>
        internal Tuple<InsightUser, string> ChangePassword(string login, string oldPassword, string newPassword)
        {
            var cache = GetServiceCache();

            var user = FindUserByLogin(cache, login);
            if (user == null)
            {
                throw new WrongPasswordException("Incorrect username/password combination.");
            }

            if (!user.CanChangePassword)
            {
                throw new Exception("User cannot change password");
            }

            if (String.IsNullOrEmpty(newPassword))
            {
                throw new Exception("New password cannot be empty");
            }

            if (!LoginProvider.ComparePassword(oldPassword, user))
            {
                throw new WrongPasswordException("Incorrect username/password combination.");
            }

            string prevPasswordHash = user.Password;
            // The user type is set before hashing because GetHash takes the type as input; the
            // stored hash is tied to InsightUser.
            user.UserType = (int)UserType.InsightUser;
            user.Password = CryptoManager.GetHash(newPassword, user.Id, user.UserType);
            user.LastChangeTime = DateTime.Now;

            //!!! need to set administrator user
            InsightObjectFactory.Save(new AdministratorUser(), cache, user);


            var eventType = InsightLogRecord.EventType.ChangePassword;
            var appType = EApplicationType.Unknown;
            // Queued with an empty session id and an Unknown application type; nothing here
            // requires a session.
            AddInsightLog(Guid.Empty, new InsightLogRecord(user, eventType, appType), false);
            _logger.InfoFormat("User '{0}' successful changed password", user.Login);

            return Tuple.Create(user, prevPasswordHash);
        }

        /// <summary>
        /// Changes the password with the login and old password carried in parameters, then
        /// replaces parameters.Password with the new one and logs in with it. It returns the new
        /// session id, the logged-in administrator user, the changed user and the previous hash.
        /// Any failure queues a failed ChangePassword audit record and is rethrown.
        /// </summary>
        internal Tuple<Guid, User, InsightUser, string> ChangePassword(ParametersDictionary parameters, string password)
        {
            try
            {
                var userAndPrevPasswordHash = ChangePassword(parameters.Login, parameters.Password, password);
                parameters.Password = password;
                User administratorUser;
                var sessionId = LoginProvider.Login(parameters, out administratorUser);
                return Tuple.Create(sessionId, administratorUser, userAndPrevPasswordHash.Item1, userAndPrevPasswordHash.Item2);
            }
            catch (Exception exc)
            {
                AddInsightLog(Guid.Empty, new InsightLogRecord(new AdministratorUser(), InsightLogRecord.EventType.ChangePassword, false, parameters), true);
                _logger.Error(string.Format("Couldn't change password for the user '{0}", parameters.Login), exc);
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Linear scan over all InsightUser documents in the given cache, comparing logins
        /// case-insensitively; returns the first match or null.
        /// </summary>
        public static InsightUser FindUserByLogin(InsightServiceCache cache, string login)
        {
            return InsightObjectFactory.GetAll<InsightUser>(null, cache).FirstOrDefault(u => string.Equals(u.Login, login, StringComparison.InvariantCultureIgnoreCase));
        }

        #region METHODS FOR InsightObject

        /// <summary>
        /// For the InsightUser type, names are matched against Login; for any other type, against
        /// Name. Both comparisons are case-sensitive. The acting user is read straight from
        /// HttpRuntime.Cache by session id, without calling GetSession.
        /// </summary>
        internal List<InsightObject> GetObjects(Guid sessionId, string objectType, string objectName)
        {
            return
                InsightObjectFactory.GetHelper(objectType)
                                    .GetAll(GetCacheObject<Session>(sessionId).User, _cache)
                                    .Where(d => typeof(InsightUser).Name == objectType ? string.Equals(((InsightUser)d).Login, objectName, StringComparison.InvariantCulture) : string.Equals(d.Name, objectName, StringComparison.InvariantCulture))
                                    .ToList();
        }

        /// <summary>
        /// Validates the session first, with the licence check optional, so a null type list still
        /// fails for a bad session before returning an empty list. Results are concatenated in the
        /// order the types are given.
        /// </summary>
        public List<InsightObject> GetAllObjects(Guid sessionId, IEnumerable<string> objectTypes, bool checkLicense = true)
        {
            try
            {
                // The tag, for example "[GetAllObjects:42]", pairs this call's BEGIN and END debug
                // lines when calls overlap.
                var id = string.Format("[{0}:{1}]", MethodInfo.GetCurrentMethod().Name, Counter.GetNext());
                _logger.DebugFormat("{0}-BEGIN Getting objects...", id);

                GetSession(sessionId, checkLicense);
                if (objectTypes == null)
                {
                    return new List<InsightObject>();
                }

                var objects = new List<InsightObject>();
                foreach (var objectType in objectTypes)
                {
                    _logger.DebugFormat("Getting objects... Type: {0}", objectType);
                    // GetSession above has already validated the id; the user passed to the helper
                    // comes from HttpRuntime.Cache under the same id.
                    objects.AddRange(InsightObjectFactory.GetHelper(objectType).GetAll(GetCacheObject<Session>(sessionId).User, _cache));
                }
                _logger.DebugFormat("{0}-END", id);
                return objects;
            }
            catch (Exception exc)
            {
                _logger.Error("Couldn't get objects.", exc);
                throw;
            }
        }

        /// <summary>
        /// Requires a valid session and licence, then asks the type's helper to load the object by
        /// id on behalf of the session user.
        /// </summary>
        internal InsightObject GetObject(Guid sessionId, string objectType, Guid id)
        {
            InsightObject result;
            try
            {
                _logger.DebugFormat("Getting object... Type: {0}, Id: {1}", objectType, id);
                var session = GetSession(sessionId, true);
                result = InsightObjectFactory.GetHelper(objectType).GetById(session.User, _cache, id);
            }
            catch (Exception exc)
            {
                _logger.Error("Couldn't get objects.", exc);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Saves as the session user, queues a success audit record, and then signals the cache
        /// that data changed. On failure, currentUser stays null if the session lookup itself
        /// threw; a failed audit record is queued and the exception is rethrown.
        /// </summary>
        internal void SaveObject(Guid sessionId, InsightObject obj)
        {
            User currentUser = null;
            try
            {
                _logger.DebugFormat("Saving object... Type: {0}, Id: {1}", obj.GetType().Name, obj.Id);

                var session = GetSession(sessionId, true);
                currentUser = session.User;
                InsightObjectFactory.Save(session.User, _cache, obj);

                AddInsightLog(sessionId, currentUser, obj, InsightLogRecord.EventType.Update, true);

                _cache.OnChanged();
            }
            catch (Exception exc)
            {
                AddInsightLog(sessionId, currentUser, obj, InsightLogRecord.EventType.Update, false);
                _logger.Error("Couldn't save object.", exc);
                throw;
            }
        }

        /// <summary>
        /// Only InsightUser and Role objects are audited. The value looks like
        /// "Role:&lt;id&gt;:'Admins'". Failed operations pass hideException true, so an audit
        /// problem cannot replace the original exception.
        /// </summary>
        private void AddInsightLog(Guid sessionId, User currentUser, InsightObject obj, string operation, bool isSuccess)
        {
            if (obj != null)
            {
                if (obj is InsightUser || obj is Role)
                {
                    var objName = string.Format("{0}:{1}:'{2}'", obj.GetType().Name, obj.Id, obj.Name);
                    AddInsightLog(sessionId, new InsightLogRecord(currentUser, operation, "", objName, isSuccess, new ParametersDictionary(EApplicationType.Admin)), !isSuccess);
                }
            }
        }

        /// <summary>
        /// Counterpart for deletes by id, where only the helper and id are known. The value looks
        /// like "InsightUser:&lt;32 hex digits&gt;", because format "N" drops the dashes.
        /// </summary>
        private void AddInsightLog(Guid sessionId, User currentUser, IInsightObjectHelper objHelper, Guid objectId, string operation, bool isSuccess)
        {
            if (objHelper != null)
            {
                if (objHelper is InsightUserHelper || objHelper is RoleHelper)
                {
                    var objName = string.Format("{0}:{1}", objHelper.ObjectType.Name, objectId.ToString("N"));
                    AddInsightLog(sessionId, new InsightLogRecord(currentUser, operation, "", objName, isSuccess, new ParametersDictionary(EApplicationType.Admin)), !isSuccess);
                }
            }
        }

        /// <summary>
        /// Returns the caller's remote address from the current WCF message. Outside a WCF
        /// operation, or when the property is absent, it returns an empty string.
        /// </summary>
        private string GetClientUrl()
        {
            var context = OperationContext.Current;
            if (context != null)
            {
                var prop = context.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                if (prop != null)
                {
                    return prop.Address;
                }
            }
            return "";
        }

        /// <summary>
        /// A null or empty list returns before any session check. Each object goes through
        /// SaveObject, which re-validates the session, saves, audits and signals a cache change. A
        /// failure stops the loop, and objects saved before it stay saved.
        /// </summary>
        internal void SaveObjects(Guid sessionId, List<InsightObject> objects)
        {
            if (objects == null || objects.Count == 0)
            {
                return;
            }

            try
            {
                _logger.DebugFormat("Saving objects...");

                CheckSession(sessionId, true);

                foreach (InsightObject obj in objects)
                {
                    SaveObject(sessionId, obj);
                }
            }
            catch (Exception exc)
            {
                _logger.Error("Couldn't save object.", exc);
                throw;
            }
        }

        /// <summary>
        /// The helper is resolved from the type name and deletes by id. If the session lookup
        /// fails, objHelper is still null and the failure audit is skipped by the private overload.
        /// </summary>
        internal void DeleteObjectById(Guid sessionId, string objectType, Guid id)
        {
            User currentUser = null;
            IInsightObjectHelper objHelper = null;
            try
            {
                _logger.DebugFormat("Deletting object... Type: {0}, Id: {1}", objectType, id);

                var session = GetSession(sessionId, true);
                currentUser = session.User;
                objHelper = InsightObjectFactory.GetHelper(objectType);
                objHelper.Delete(session.User, _cache, id);

                AddInsightLog(sessionId, currentUser, objHelper, id, "Delete", true);

                _cache.OnChanged();
            }
            catch (Exception exc)
            {
                AddInsightLog(sessionId, currentUser, objHelper, id, "Delete", false);
                _logger.Error("Couldn't delete object.", exc);
                throw;
            }
        }

        /// <summary>
        /// Same flow as DeleteObjectById, but the factory deletes the object itself, and the audit
        /// value includes the object's name.
        /// </summary>
        internal void DeleteObject(Guid sessionId, InsightObject obj)
        {
            User currentUser = null;
            try
            {
                _logger.DebugFormat("Deletting object... Type: {0}, Id: {1}", obj.GetObjectType(), obj.Id);

                var session = GetSession(sessionId, true);
                currentUser = session.User;
                InsightObjectFactory.Delete(session.User, _cache, obj);

                AddInsightLog(sessionId, currentUser, obj, InsightLogRecord.EventType.Delete, true);

                _cache.OnChanged();
            }
            catch (Exception exc)
            {
                AddInsightLog(sessionId, currentUser, obj, InsightLogRecord.EventType.Delete, false);
                _logger.Error("Couldn't delete object.", exc);
                throw;
            }
        }


        #endregion

        #region SERVICE CACHE METHODS

        internal InsightServiceCache GetServiceCache()
        {
            return _cache;
        }

        /// <summary>
        /// Clears the storage-level cache of the shared InsightServiceCache; the cache object
        /// itself is kept.
        /// </summary>
        internal void ClearServiceCache()
        {
            _cache.Storage.ClearCache();
        }

        /// <summary>
        /// Looks up HttpRuntime.Cache under the id in its default string form. It returns the item
        /// only if it is of type T; otherwise it returns default(T), which is null for Session.
        /// </summary>
        private static T GetCacheObject<T>(Guid id)
        {
            if (HttpRuntime.Cache != null)
            {
                var session = HttpRuntime.Cache[id.ToString()];
                if (session is T)
                {
                    return (T)session;
                }
            }
            return default(T);
        }
        #endregion

        /// <summary>
        /// Creates the static flush timer once per process. A due time of zero runs the first tick
        /// right away, and later ticks follow every DashboardAuditFrequency. A failure to create
        /// the timer is only logged.
        /// </summary>
        private void CreateDashboardUsageLogTimer()
        {
            if (s_auditTimer != null)
            {
                return;
            }

            try
            {
                s_auditTimer = new System.Threading.Timer(
                    (a) =>
                    {
                        try
                        {
                            var auditRecords = new List<InsightLogRecord>();
                            var namedUsersToUpdate = new List<NamedUserInfo>();
                            // Both queues are copied and cleared inside one short lock, so
                            // AddInsightLog callers are never blocked by the database writes
                            // below.
                            lock (s_AuditRecords)
                            {
                                auditRecords.AddRange(s_AuditRecords);
                                s_AuditRecords.Clear();
                                namedUsersToUpdate.AddRange(s_NamedUsersToUpdate);
                                s_NamedUsersToUpdate.Clear();
                            }
                            if (auditRecords.Any())
                            {
                                WriteInsightLog(auditRecords);
                            }
                            if (namedUsersToUpdate.Any())
                            {
                                UpdateNamedUsers(namedUsersToUpdate);
                            }
                        }
                        catch (Exception exc)
                        {
                            // A failed flush is logged, and the records copied out in this tick
                            // are not re-queued.
                            _logger.Error("Couldn't flush audit batches.", exc);
                        }

                        // Runs on every tick even when there was nothing to flush, using this
                        // instance's licence provider and cache.
                        LicenseProvider.CheckAndSendNotification(GetServiceCache());
                    },
                    null,
                    TimeSpan.Zero,
                    DashboardAuditFrequency);
            }
            catch (Exception e)
            {
                _logger.Error("Couldn't add audit timer.", e);
            }
        }

        /// <summary>
        /// Queues an audit record and, when the event affects a named user, a NAMEDUSERS change;
        /// nothing is written here. Any error, including a missing LogSettingsInfo document, is
        /// logged when hideException is true and otherwise thrown to the caller.
        /// </summary>
        internal void AddInsightLog(Guid sessionId, InsightLogRecord insightLogRecord, bool hideException = false)
        {
            try
            {
                lock (s_AuditRecords)
                {
                    var logLevel = _cache.Storage.GetAllDocuments<LogSettingsInfo>().First().LogLevel;
                    // OpenView, PrintView, PrintReport and ExportToExcel events are recorded only
                    // when the log level includes the Advanced flag. All other events are always
                    // recorded. For example, an OpenView event at a non-Advanced level produces no
                    // audit row.
                    if ((insightLogRecord.Event != InsightLogRecord.EventType.OpenView && insightLogRecord.Event != InsightLogRecord.EventType.PrintView &&
                        insightLogRecord.Event != InsightLogRecord.EventType.PrintReport && insightLogRecord.Event != InsightLogRecord.EventType.ExportToExcel) ||
                            logLevel.HasFlag(ELogLevel.Advanced))
                    {
                        insightLogRecord.SourceIP = GetClientUrl();
                        s_AuditRecords.Add(insightLogRecord);
                    }

                    // Records whose UserId equals this fixed identifier string never produce
                    // named-user changes, though they can still be audited above.
                    if (insightLogRecord.UserId != "{0707A12A-F458-4d9a-B006-2DF98FC0B246}")
                    {
                        // Only successful logins, rejects and admits touch NAMEDUSERS.
                        if ((insightLogRecord.Event == InsightLogRecord.EventType.Login && insightLogRecord.IsSuccess) ||
                            insightLogRecord.Event == InsightLogRecord.EventType.Reject || insightLogRecord.Event == InsightLogRecord.EventType.Admit)
                        {
                            var namedUser = new NamedUserInfo(insightLogRecord.UserId, insightLogRecord.UserName)
                            {
                                IsRejected = insightLogRecord.Event == InsightLogRecord.EventType.Reject,
                                LastLoginTime = (insightLogRecord.Event == InsightLogRecord.EventType.Login || (insightLogRecord.Event == InsightLogRecord.EventType.Reject && insightLogRecord.IsSuccess)) ? DateTime.Now : DateTime.MinValue
                            };
                            s_NamedUsersToUpdate.Add(namedUser);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (hideException)
                {
                    _logger.Error("Add insight log error", ex);
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Writes a batch as one FastInsert into INSIGHTLOG. The values in each AddRow array must
        /// stay in the same order as the columns declared above.
        /// </summary>
        private void WriteInsightLog(IEnumerable<InsightLogRecord> auditRecords)
        {
            FastInsert query = new FastInsert("INSIGHTLOG", false);
            query.Columns.Add(new SQLColumn(query.Table, "Datetime", DbType.DateTime));
            query.Columns.Add(new SQLColumn(query.Table, "User", DbType.String));
            query.Columns.Add(new SQLColumn(query.Table, "ProjectId", DbType.String));
            query.Columns.Add(new SQLColumn(query.Table, "Event", DbType.String));
            query.Columns.Add(new SQLColumn(query.Table, "Value", DbType.String));
            query.Columns.Add(new SQLColumn(query.Table, "ApplicationType", DbType.String));
            query.Columns.Add(new SQLColumn(query.Table, "IsSuccess", DbType.Boolean));
            query.Columns.Add(new SQLColumn(query.Table, "SourceIP", DbType.String));

            foreach (var record in auditRecords)
            {
                query.AddRow(
                    new object[]
                {
                    record.Datetime,
                    record.UserName,
                    record.ProjectId,
                    record.Event,
                    record.Value,
                    record.ApplicationType.ToString(),
                    record.IsSuccess,
                    record.SourceIP
                    });
            }

            SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, query);
        }

        /// <summary>
        /// Loads every existing NAMEDUSERS id once, then issues one UPDATE or INSERT per queued
        /// entry. Ids are matched case-insensitively.
        /// </summary>
        private void UpdateNamedUsers(List<NamedUserInfo> namedUsersToUpdate)
        {
            List<string> namedUsersIds = new List<string>();

            Select select = new Select("NAMEDUSERS", new[] { "ID" });
            using (ReaderWrapper reader = SQLQueryExecutor.ExecuteReader(_connectionInformation, select))
            {
                while (reader.Read())
                {
                    string id = reader.GetString(0);
                    namedUsersIds.Add(id);
                }
            }

            foreach (NamedUserInfo user in namedUsersToUpdate)
            {                
                if (namedUsersIds.Contains(user.Id, StringComparer.OrdinalIgnoreCase))
                {
                    Update updateQuery = new Update("NAMEDUSERS");
                    updateQuery.AddColumn("ISREJECTED", new SQLConstant(user.IsRejected));
                    // MinValue is the sentinel from AddInsightLog: an update then changes
                    // ISREJECTED only. A new row, by contrast, always gets LASTLOGINTIME, even
                    // when it is MinValue.
                    if (user.LastLoginTime != DateTime.MinValue)
                    {
                        updateQuery.AddColumn("LASTLOGINTIME", new SQLConstant(user.LastLoginTime));
                    }

                    updateQuery.Where = new SQLMathExpression(new SQLColumn(updateQuery.Table, "ID"), SQLOperator.Equal, new SQLConstant(user.Id));

                    SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, updateQuery);
                }
                else
                {
                    Insert insertQuery = new Insert("NAMEDUSERS");
                    insertQuery.AddColumnAndValue("ID", new SQLConstant(user.Id));
                    insertQuery.AddColumnAndValue("NAME", new SQLConstant(user.Name));
                    insertQuery.AddColumnAndValue("ISREJECTED", new SQLConstant(user.IsRejected));
                    insertQuery.AddColumnAndValue("LASTLOGINTIME", new SQLConstant(user.LastLoginTime));

                    SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, insertQuery);
                }
            }
        }

        /// <summary>
        /// Requires a valid session and licence. It deletes audit rows whose Datetime is at or
        /// before olderThan, so the boundary moment itself is removed.
        /// </summary>
        internal void RemoveInsightLog(Guid sessionId, DateTime olderThan)
        {
            try
            {
                _logger.Debug("RemoveInsightLog");
                CheckSession(sessionId, true);
                Delete query = new Delete("INSIGHTLOG");
                query.Where = new SQLMathExpression(new SQLColumn(query.From, "Datetime"), SQLOperator.LessOrEqual, new SQLConstant(olderThan));
                SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, query);
            }
            catch (Exception exc)
            {
                _logger.Error("Couldn't RemoveInsightLog.", exc);
                throw;
            }
        }

        /// <summary>
        /// Disposes only this instance's cache; the static timer and queues are left untouched.
        /// </summary>
        public void Dispose()
        {
            if (_cache != null)
            {
                _cache.Dispose();
            }
        }

        /// <summary>
        /// Removes every ProjectIndex row of the project after validating the session and licence.
        /// </summary>
        public void DeleteFromIndex(Guid sessionId, Guid projectId)
        {
            CheckSession(sessionId, true);
            Delete query = new Delete("ProjectIndex");
            query.Where.AddOperands(new SQLColumn(query.From, "ProjectId"), SQLOperator.Equal, new SQLConstant(projectId));
            SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, query);
        }

        /// <summary>
        /// Removes only the index rows matching both the project and the document.
        /// </summary>
        public void DeleteFromIndex(Guid sessionId, Guid projectId, Guid documentId)
        {
            CheckSession(sessionId, true);
            Delete query = new Delete("ProjectIndex");
            query.Where.AddOperands(new SQLColumn(query.From, "ProjectId"), SQLOperator.Equal, new SQLConstant(projectId), SQLOperator.And,
                new SQLColumn(query.From, "DocumentId"), SQLOperator.Equal, new SQLConstant(documentId));
            SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, query);
        }

        /// <summary>
        /// Renames the project in all of its ProjectIndex rows, so search results show the new
        /// name.
        /// </summary>
        public void UpdateIndexProjectName(Guid sessionId, Guid projectId, string projectName)
        {
            CheckSession(sessionId, true);

            Update query = new Update("ProjectIndex");
            query.AddColumn("ProjectName", new SQLConstant(projectName));
            query.Where.AddOperands(new SQLColumn(query.Table, "ProjectId"), SQLOperator.Equal, new SQLConstant(projectId));
            SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, query);
        }

        /// <summary>
        /// indexes must not be null. An empty list returns before the session check. All rows go in
        /// as one FastInsert.
        /// </summary>
        public void SaveIndexForDocument(Guid sessionId, List<IndexObject> indexes)
        {
            if (indexes.Count == 0)
            {
                return;
            }

            CheckSession(sessionId, true);

            FastInsert query = new FastInsert("ProjectIndex", false);
            query.AddColumn("ProjectId", DbType.Guid);
            query.AddColumn("ProjectName", DbType.String);
            query.AddColumn("DocumentId", DbType.Guid);
            query.AddColumn("DocumentName", DbType.String);
            query.AddColumn("DocumentCategory", DbType.String);
            query.AddColumn("DocumentPart", DbType.String);

            foreach (IndexObject indexObject in indexes)
            {
                string documentPart=indexObject.DocumentPart;
                if(null!=documentPart)
                {
                    // DocumentPart is cut to its first 2000 characters; for example, 2500
                    // characters become 2000. A null part is stored as null.
                    if(documentPart.Length>2000)
                    {
                        documentPart = indexObject.DocumentPart.Substring(0, 2000);
                    }
                }

                query.AddRow(indexObject.ProjectId, indexObject.ProjectName, indexObject.DocumentId, indexObject.DocumentName, indexObject.DocumentCategory, documentPart);
            }
            SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, query);
        }

        /// <summary>
        /// Matches the lower-cased query as a substring of the lower-cased DocumentPart, making the
        /// search case-insensitive. query must not be null. Rows are grouped per project and per
        /// document, and each document's matching parts are joined with ", ". Rights are checked
        /// only after the row limit has cut the results, so fewer than the limit may come back.
        /// </summary>
        public List<IndexObject> Search(Guid sessionId, string query)
        {
            var session = GetSession(sessionId, true);
            _logger.InfoFormat("Search search string={0} session id={1}", query, sessionId);
            var sw = Stopwatch.StartNew();
            
            Select select = new Select("ProjectIndex", new string[] { "ProjectId", "ProjectName", "DocumentId", "DocumentName", "DocumentPart", "DocumentCategory" });
            select.Where.AddOperands(new SQLFunction("LOWER", new SQLColumn(select.From, "DocumentPart")), SQLOperator.Like, new SQLConstant("%" + query.ToLower() + "%"));
            List<IndexObject> indexObjects = new List<IndexObject>();
            // Project id maps to document id, which maps to that document's IndexObject paired
            // with the parts matched so far.
            var accumulator = new Dictionary<Guid, Dictionary<Guid, Pair<IndexObject, List<string>>>>();

            using (var reader = SQLQueryExecutor.ExecuteReader(_connectionInformation, select))
            {
                int cnt = 0;
                while (reader.Read())
                {
                    Guid projectId = reader.GetGuid(0);
                    Guid documentId = reader.GetGuid(2);

                    if (!accumulator.ContainsKey(projectId))
                    {
                        accumulator.Add(projectId, new Dictionary<Guid, Pair<IndexObject, List<string>>>());
                    }

                    if (!accumulator[projectId].ContainsKey(documentId))
                    {
                        var indexObject = new IndexObject();
                        indexObject.ProjectId = projectId;
                        indexObject.ProjectName = reader.GetString(1);
                        indexObject.DocumentId = documentId;
                        indexObject.DocumentName = reader.GetString(3);
                        indexObject.DocumentCategory = reader.GetValue(5).ToString();
                        var documents = new List<string>();
                        accumulator[projectId].Add(documentId, new Pair<IndexObject, List<string>>(indexObject, documents));
                        // cnt counts distinct documents, not rows; further rows for a document
                        // already seen only add parts.
                        cnt++;
                    }

                    accumulator[projectId][documentId].Second.Add(reader.GetString(4));

                    // With SearchResultCount 100, reading stops right after the 101st distinct
                    // document is created with its first part. Parts of earlier documents in rows
                    // not yet read are not collected.
                    if (cnt > SearchResultCount)
                    {
                        break;
                    }
                }
            }

            foreach (var key1 in accumulator.Values)
            {
                foreach (var item in key1.Values)
                {
                    item.First.DocumentPart = string.Join(", ", item.Second);
                    indexObjects.Add(item.First);
                }
            }

            sw.Stop();
            _logger.InfoFormat("Search string={0} result count= {1} execution time={2}", query, indexObjects.Count, sw.Elapsed);
            // Keeps only documents whose project the user has rights to and whose document passes
            // the access check for that project.
            return indexObjects.Where(indexObject => session.User.CheckProjectRight(indexObject.ProjectId) &&
                                                     session.User.CheckAccessRight(indexObject.ProjectId, Guid.Empty,
                                                         indexObject.ProjectName, indexObject.DocumentId)).ToList();
        }

        #region STRONG_TYPED METHODS FOR InsightObject

        /// <summary>
        /// Maps T to its document category. Cast throws if any returned object is not a T.
        /// </summary>
        internal List<T> GetAllObjects<T>(Guid sessionId, bool checkLicense = true) where T : InsightObject
        {
            var category = DocumentHandler.GetCategory<T>();
            return GetAllObjects(sessionId, new[] { category }, checkLicense).Cast<T>().ToList();
        }

        internal List<InsightObject> GetAllObjects(Guid sessionId, params Type[] objectTypes)
        {
            return GetAllObjects(sessionId, objectTypes.Select(DocumentHandler.GetCategory), true);
        }

        /// <summary>
        /// Returns null, rather than throwing, when the loaded object is not a T.
        /// </summary>
        internal T GetObject<T>(Guid sessionId, Guid id) where T : InsightObject
        {
            var category = DocumentHandler.GetCategory<T>();
            return GetObject(sessionId, category, id) as T;
        }

        #endregion

        #region SESSION PRIMITIVES

        /// <summary>
        /// Validates the session and licence, then wraps the session with the shared cache.
        /// </summary>
        internal SessionDocuments GetSessionDocuments(Guid sessionId)
        {
            var session = GetSession(sessionId, true);
            return GetSessionDocuments(session);
        }

        internal SessionDocuments GetSessionDocuments(Session session)
        {
            return new SessionDocuments(session, _cache);
        }

        #endregion

        /// <summary>
        /// Stores the main scheduler host and port as string properties in the admin database.
        /// </summary>
        public void StoreSchedulerHost(string hostName, int schedulerPort)
        {
            PropertyManager.SetProperty("HAMainSchedulerHost", hostName, _connectionInformation);
            PropertyManager.SetProperty("HAMainSchedulerPort", schedulerPort.ToString(), _connectionInformation);
        }

        /// <summary>
        /// Reads named users straight from the admin database; the queued changes not yet flushed
        /// by the timer are not included.
        /// </summary>
        internal List<NamedUserInfo> GetAllNamedUsers(Guid sessionId)
        {
            return LogSettingsHelper.GetNamedUsers(_connectionInformation);
        }

        /// <summary>
        /// Queues one Reject record per id with IsSuccess false; this marks the user rejected
        /// without changing the last login time. The ids are then removed from the licence's named
        /// users. The NAMEDUSERS rows change only on the next timer tick.
        /// </summary>
        internal void AddUsersToRejected(Guid sessionId, List<string> Ids)
        {
            foreach (var id in Ids)
            {
                AddInsightLog(sessionId, new InsightLogRecord(null, InsightLogRecord.EventType.Reject, false, null) { UserId = id }, true);
            }
            LicenseProvider.RemoveNamedUsers(Ids);
        }

        /// <summary>
        /// Each id is checked against the licence before its Admit record is queued. If a check
        /// throws, ids already queued stay queued and the rest are skipped.
        /// </summary>
        internal void AddUsersToAdmitted(Guid sessionId, List<string> Ids)
        {
            foreach (var id in Ids)
            {
                LicenseProvider.CheckNamedUser(id);
                AddInsightLog(sessionId, new InsightLogRecord(null, InsightLogRecord.EventType.Admit, false, null) { UserId = id }, true);
            }
        }

        /// <summary>
        /// Opens the project's meta database directly and parses each DataSource container as XML.
        /// It takes the first Connection under DataSource/Connections/ConnectionContainer. The
        /// connection string stays in its encrypted form on the result. A container that fails to
        /// parse is logged and dropped, so the array holds only those that parsed.
        /// </summary>
        private DataSourceInfo[] DirectGetProjectDataSources(ConnectionInformation metaConnection)
        {
            var storage = new DBRepository(metaConnection);
            var allSources = storage.GetContainers("DataSource");

            return allSources.Select(
                container =>
                {
                    try
                    {
                        XDocument config;
                        using (var stream = new MemoryStream(container.Data))
                        {
                            config = XDocument.Load(stream);
                        }
                        var xConnection =
                            config.Element("DataSource").Element("Connections").Element("ConnectionContainer").Element(
                                "Connection");

                        var conn = new ConnectionInformation(
                            xConnection.Attribute("DatabaseName").Value,
                            xConnection.Attribute("ProviderName").Value, "");
                        conn.CryptedConnectionString = xConnection.Attribute("ConnectionString").Value;

                        return new DataSourceInfo
                        {
                            Name = container.Name,
                            Id = container.Id,
                            ConnectionInformation = conn,
                        };
                    }
                    catch (Exception exc)
                    {
                        _logger.WarnFormat("Can not get data from data source {0}, skiped. Exception {1}", container.Name, exc);

                        return null;
                    }
                }).Where(ds => ds != null).ToArray();
        }

        /// <summary>
        /// Reads the single SolutionConfigDocument container and returns the id and name of its
        /// dataSource element. It returns null when the container or the element is absent, and
        /// SingleOrDefault throws if there is more than one container.
        /// </summary>
        private DocumentReference<DataSource> DirectGetDataDBReferenceForProject(ConnectionInformation metaConnection)
        {
            var storage = new DBRepository(metaConnection);
            var cfgContainer = storage.GetContainers("SolutionConfigDocument").SingleOrDefault();
            if (cfgContainer == null) return null;
            XDocument config;
            using (var stream = new MemoryStream(cfgContainer.Data))
            {
                config = XDocument.Load(stream);
            }
            var dataSource = config.Element("SolutionConfiguration").Element("dataSource");

            if (dataSource == null) return null;
            return new DocumentReference<DataSource>(Guid.Parse(dataSource.Attribute("Id").Value),
                dataSource.Attribute("Name").Value);
        }

        /// <summary>
        /// Lists sessions from SessionHelper except Node application sessions, oldest login first.
        /// Each user's role ids are turned into role names, and ids with no Role document in the
        /// cache are skipped.
        /// </summary>
        internal List<ActiveSession> GetActiveSessions(Guid sessionId)
        {
            var skipApplication = new[] { EApplicationType.Node };
            var roles = _cache.Storage.GetAllDocuments<Role>().ToDictionary(r => r.Id, r => r);

            return
                SessionHelper.GetAllSessions()
                    .Where(s => !skipApplication.Contains(s.ApplicationType))
                    .Select(
                        s => new ActiveSession
                        {
                            SessionId = s.Id,
                            UserName = s.User.Login ?? "",
                            Roles = s.User.MemberOf.Where(roleId => roles.ContainsKey(roleId)).Select(roleId => roles[roleId]).Select(role => role.Name).ToArray(), 
                            ApplicationType = s.ApplicationType,
                            LoginTime = s.LoginTime
                        }).OrderBy(s => s.LoginTime).ToList();
        }

        /// <summary>
        /// Builds one ProjectDetails per cached ProjectDefinition. Any failure inside a project is
        /// logged, and that project's details keep only what was filled before the failure, so one
        /// bad project does not stop the list.
        /// </summary>
        internal List<ProjectDetails> GetProjectsDetails(Guid sessionId)
        {
            var componentToken = SessionHelper.CreateComponentToken(sessionId);
            Func<ComponentToken, ConnectionInformation, long> getDatabaseSize = IxbeDor.Insight.InsightDataBaseManager.Code.CommonDataService.ProjectSizeCalculator.GetDataDBSizeInKb;
            
            return GetServiceCache().Storage.GetAllDocuments<ProjectDefinition>().Select(p =>
            {
                var details = new ProjectDetails {Definition = p};
                try
                {
                    details.DataSources = DirectGetProjectDataSources(p.MetaConnection);
                    details.DataDBReference = DirectGetDataDBReferenceForProject(p.MetaConnection);

                    // The project's data database is found among its data sources by id first,
                    // then by name. SingleOrDefault throws if either lookup finds more than one
                    // match.
                    var dataSource = 
                        details.DataSources.SingleOrDefault(ds => ds.Id == details.DataDBReference.Id) ??
                        details.DataSources.SingleOrDefault(ds => ds.Name == details.DataDBReference.Name);

                    p.DataConnection = dataSource != null ? dataSource.ConnectionInformation : null;

                    if (p.DataConnection != null)
                    {
                        var asKb = getDatabaseSize(componentToken, p.DataConnection);
                        // The size helper returns kilobytes, and integer division turns it into
                        // whole megabytes; for example, 5000 KB becomes 4.
                        details.DataDBSize = (int)(asKb / 1024);
                    }
                    // Keeps the definition's existing LastChangedTime when the meta database
                    // reports none.
                    details.Definition.LastChangedTime = LogSettingsHelper.GetLastChangedTime(p.MetaConnection) ?? details.Definition.LastChangedTime;
                    details.LastAccessedTime = LogSettingsHelper.GetProjectAccessedTime(_cache, p.Id);
                }
                catch(Exception e)
                {
                    _logger.WarnFormat("Can not get data for project {0}: {1}", p.Name, e);
                }

                return details;                
            }).ToList();
        }
    }
}
