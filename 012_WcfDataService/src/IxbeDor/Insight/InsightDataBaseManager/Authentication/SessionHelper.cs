/*
 * Keeps user sessions in the ASP.NET HttpRuntime cache, keyed by the string form of the session
 * Guid. When load balancing is enabled, it also mirrors them to a SESSIONS table as XML-serialized
 * rows, so a session missing from the cache can be reloaded from the database. Initialize must run
 * first: it stores the connection and sliding timeout and decides whether the database mirror is
 * on. CheckSession and GetSession fall back to RestoreSession on a cache miss and refresh the
 * row's LASTUPDATETIME, while cache removal callbacks and DeleteSession delete rows. All state is
 * static and shared by every caller.
 */
using IxbeDor.Insight.Common;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using IxbeDor.Insight.DataService;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.InsightDataBaseManager;
using log4net;
using System.Xml.Serialization;
using System.Web.Caching;

namespace IxbeDor.Insight.InsightDataBaseManager.Authentication
{
    public static class SessionHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(SessionHelper));
        /// <summary>
        /// Connection used by every SESSIONS and SETTINGS query; it stays null until Initialize
        /// runs.
        /// </summary>
        private static ConnectionInformation _connectionInformation;

        /// <summary>
        /// This is the sliding cache expiration and also the age limit for database rows; a row
        /// counts as live when LASTUPDATETIME is within this span of now.
        /// </summary>
        private static TimeSpan _sessionTimeOut;
        private static bool _loadBalancerEnabled;
        /// <summary>
        /// Initialize sets this equal to _loadBalancerEnabled, so the two flags are both true or
        /// both false after that call.
        /// </summary>
        private static bool _updateDBSession;
        public static bool LoadBalancerEnabled => _loadBalancerEnabled;
        /// <summary>
        /// The serializer is built once and reused for writing and reading the DATA column.
        /// </summary>
        private static readonly XmlSerializer _xmlSerializer = new XmlSerializer(typeof(Session));

        /// <summary>
        /// When the registered scheduler configuration provider is a
        /// SchedulerConfigurationProvider, the SETTINGS row named HighAvailabilityEnabled decides
        /// the flag. Any other provider, including none found (null fails the type test), turns
        /// load balancing on.
        /// </summary>
        public static void Initialize(ConnectionInformation connectionInformation, TimeSpan sessionTimeOut)
        {
            _connectionInformation = connectionInformation;
            _sessionTimeOut = sessionTimeOut;
            ISchedulerConfigurationProvider loadBalancerConfigProvider;
            GlobalServiceProvider.TryGetService(out loadBalancerConfigProvider);
            if (loadBalancerConfigProvider is SchedulerConfigurationProvider)
            {
                Select settingSelect = new Select("SETTINGS", new[] { "VALUE" });
                settingSelect.Where = new SQLMathExpression(new ISQLOperand[]
                  {
                    new SQLColumn(settingSelect.From, "SETTINGNAME"),
                    SQLOperator.Equal,
                    new SQLConstant("HighAvailabilityEnabled"),
                });
                var haValue = SQLQueryExecutor.ExecuteScalar(connectionInformation, settingSelect);
                // Only a value reading "true" in any letter case enables it; a missing row or any
                // other value leaves the flag as it was, which is false on a first call.
                if (haValue != null && "true".Equals(haValue.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    _loadBalancerEnabled = true;
                }
            }
            else
            {
                _loadBalancerEnabled = true;
            }
            _updateDBSession = _loadBalancerEnabled;
        }

        #region Loading and session caching methods

        public static void RestoreAllSessions()
        {
            RestoreSession(null);
        }
        /// <summary>
        /// This refreshes the row's LASTUPDATETIME so that purges and the stale-row deletes keep
        /// treating the session as live.
        /// </summary>
        private static void UpdateSessionTime(string id)
        {
            if (!_loadBalancerEnabled) { return; }
            Update sessionUpdate = new Update("SESSIONS");
            sessionUpdate.AddColumn("LASTUPDATETIME", DbType.DateTime, DateTime.Now);
            sessionUpdate.Where = new SQLMathExpression(new ISQLOperand[]
            {
                new SQLColumn(sessionUpdate.Table, "ID"),
                SQLOperator.Equal,
                new SQLConstant(id),
            });
            SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, sessionUpdate);
        }
        /// <summary>
        /// This purges expired rows and then loads live rows into the cache; a null id loads every
        /// live row, otherwise only the matching one. With a 20 minute timeout at 12:00, rows with
        /// LASTUPDATETIME at or before 11:40 are deleted and rows at or after 11:40 are read.
        /// </summary>
        private static void RestoreSession(string id)
        {
            if (!_loadBalancerEnabled) { return; }
            Delete deleteExpiredSessions = new Delete("SESSIONS");
            if (_updateDBSession)
            {
                deleteExpiredSessions.Where = new SQLMathExpression(new ISQLOperand[]
              {
                new SQLColumn(deleteExpiredSessions.From, "LASTUPDATETIME"),
                SQLOperator.LessOrEqual,
                new SQLConstant(DateTime.Now.Add(-_sessionTimeOut)),
              });
                SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, deleteExpiredSessions);
            }
            Select activeSessions = new Select("SESSIONS", new[] { "ID", "USERID", "LOGINTIME", "DATA" });
            if (id != null)
            {
                activeSessions.Where = new SQLMathExpression(new ISQLOperand[]
                {
                    new SQLColumn(activeSessions.From, "ID"),
                    SQLOperator.Equal,
                    new SQLConstant(id),
                });
            }
            if (_updateDBSession)
            {
                // The AND is added only when an ID condition is already present, so the time
                // filter joins it rather than starting a malformed expression.
                if (activeSessions.Where.Items.Count > 0) { activeSessions.Where.Items.Add(SQLOperator.And); }
                activeSessions.Where.Items.Add(new SQLColumn(activeSessions.From, "LASTUPDATETIME"));
                activeSessions.Where.Items.Add(SQLOperator.GreaterOrEqual);
                activeSessions.Where.Items.Add(new SQLConstant(DateTime.Now.Add(-_sessionTimeOut)));
            }
            using (ReaderWrapper reader = SQLQueryExecutor.ExecuteReader(_connectionInformation, activeSessions))
            {
                // Columns are read in the order of the Select list: ID, USERID, LOGINTIME, DATA.
                while (reader.ReadAndResetColumnIndex())
                {
                    Guid sessionId = Guid.Empty;
                    reader.GetNextColumnValue(ref sessionId);

                    string userId = null;
                    reader.GetNextColumnValue(ref userId);

                    DateTime loginTime = default;
                    reader.GetNextColumnValue(ref loginTime);

                    byte[] data = null;
                    reader.GetNextColumnValue(ref data);

                    // A session already in the cache is left alone, so the cached copy wins over
                    // the stored row.
                    if (HttpRuntime.Cache[sessionId.ToString()] == null)
                    {
                        Session session;
                        using (MemoryStream stream = new MemoryStream(data))
                        {
                            session = (Session)_xmlSerializer.Deserialize(stream);
                        }
                        _logger.InfoFormat("Loaded session from DB: {0}", sessionId);
                        AddSessionToCache(session);
                    }
                }
            }
        }

        public static void AddSessionToCache(Session session)
        {
            if (HttpRuntime.Cache != null)
            {
                // The entry uses a sliding expiration of _sessionTimeOut and NotRemovable
                // priority; when it leaves the cache, CacheRemovedCallback runs with the reason.
                HttpRuntime.Cache.Insert(
                    session.Id.ToString(),
                    session,
                    null,
                    Cache.NoAbsoluteExpiration,
                    _sessionTimeOut,
                    CacheItemPriority.NotRemovable,
                    CacheRemovedCallback);
                _logger.InfoFormat("New session: {0}", session.Id);
            }
        }

        /// <summary>
        /// GetSession throws UnknownSessionException if the session is neither cached nor
        /// restorable, so the session must already be in the cache. The whole Session object is
        /// stored as XML bytes in DATA.
        /// </summary>
        public static void SaveSessionToDB(Guid sessionId)
        {
            if (!_loadBalancerEnabled) { return; }
            Session session = GetSession(sessionId);
            Insert insert = new Insert("SESSIONS");
            insert.AddColumnAndValue("ID", new SQLConstant(session.Id));
            insert.AddColumnAndValue("USERID", new SQLConstant(session.User.ID));
            insert.AddColumnAndValue("LOGINTIME", new SQLConstant(session.LoginTime));
            insert.AddColumnAndValue("LASTUPDATETIME", new SQLConstant(DateTime.Now));
            using (MemoryStream memoryStream = new MemoryStream())
            {
                _xmlSerializer.Serialize(memoryStream, session);
                insert.AddColumnAndValue("DATA", new SQLParameter(DbType.Binary, memoryStream.ToArray()));
            }
            SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, insert);
        }

        /// <summary>
        /// This throws UnknownSessionException when there is no cache, or when the id is in neither
        /// the cache nor the live database rows; on success it refreshes the row time.
        /// </summary>
        public static void CheckSession(Guid sessionId)
        {
            if (HttpRuntime.Cache == null)
            {
                _logger.Error("No cache");
                throw new UnknownSessionException("No cache");
            }
            if (HttpRuntime.Cache[sessionId.ToString()] == null)
            {
                RestoreSession(sessionId.ToString());
                if (HttpRuntime.Cache[sessionId.ToString()] == null)
                {
                    _logger.Error($"Session not found {sessionId}");
                    throw new UnknownSessionException($"Session expired. Id = {sessionId}.");
                }
            }
            // This runs on every successful check, so each access extends the database lifetime
            // much as the sliding cache expiration does for the cached entry.
            if (_updateDBSession) { UpdateSessionTime(sessionId.ToString()); }
        }

        public static Session GetSession(Guid sessionId)
        {
            CheckSession(sessionId);
            return (Session)HttpRuntime.Cache[sessionId.ToString()];
        }

        /// <summary>
        /// Live database rows are loaded into the cache first, so sessions stored elsewhere are
        /// included; the result is every Session value found in the cache.
        /// </summary>
        public static Session[] GetActiveSessions()
        {
            RestoreAllSessions();
            return HttpRuntime.Cache.OfType<System.Collections.DictionaryEntry>().Select(e => e.Value).OfType<Session>().ToArray();
        }

        public static void DeleteSession(Guid sessionId)
        {
            if (HttpRuntime.Cache != null)
            {
                HttpRuntime.Cache.Remove(sessionId.ToString());
                // The Remove above fires the callback with Removed, which only deletes a stale row,
                // so the row is deleted here whatever its LASTUPDATETIME.
                RemoveSessionRowFromDB(sessionId.ToString());
            }
        }

        /// <summary>
        /// Expired and Removed entries lead to a database delete of a stale row; Underused and
        /// DependencyChanged only log and keep the row; any other reason throws.
        /// </summary>
        private static void CacheRemovedCallback(string key, object value, CacheItemRemovedReason reason)
        {
            switch (reason)
            {
                case CacheItemRemovedReason.Expired:

                    _logger.WarnFormat("Cache key: {0} has {1}", key, reason);
                    RemoveSessionFromDB(key);
                    break;

                case CacheItemRemovedReason.Removed:

                    _logger.WarnFormat("Cache key: {0} has {1}", key, reason);
                    RemoveSessionFromDB(key);
                    break;

                case CacheItemRemovedReason.Underused:

                    _logger.WarnFormat("Cache key: {0} has been removed to free system memory", key);
                    break;

                case CacheItemRemovedReason.DependencyChanged:

                    _logger.WarnFormat("Cache key: {0} has been removed. (DependencyChanged)", key);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(reason));
            }
        }
        /// <summary>
        /// When _updateDBSession is set, only a row older than the timeout is deleted. A row whose
        /// LASTUPDATETIME was refreshed within the timeout, for example through UpdateSessionTime,
        /// survives this cache expiry and can still be restored.
        /// </summary>
        static void RemoveSessionFromDB(string key)
        {
            if (!_loadBalancerEnabled) { return; }
            Delete deleteFromDB = new Delete("SESSIONS");
            deleteFromDB.Where = new SQLMathExpression(new ISQLOperand[]
              {
                new SQLColumn(deleteFromDB.From, "ID"),
                SQLOperator.Equal,
                new SQLConstant(key),
              });
            if (_updateDBSession)
            {
                deleteFromDB.Where.Items.Add(SQLOperator.And);
                deleteFromDB.Where.Items.Add(new SQLColumn(deleteFromDB.From, "LASTUPDATETIME"));
                deleteFromDB.Where.Items.Add(SQLOperator.Less);
                deleteFromDB.Where.Items.Add(new SQLConstant(DateTime.Now.Add(-_sessionTimeOut)));
            }
            SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, deleteFromDB);
        }
        /// <summary>
        /// This deletes the row by ID alone, whatever its age; DeleteSession uses it for an
        /// explicit logout-style removal.
        /// </summary>
        private static void RemoveSessionRowFromDB(string key)
        {
            if (!_loadBalancerEnabled) { return; }
            Delete deleteRow = new Delete("SESSIONS");
            deleteRow.Where = new SQLMathExpression(new ISQLOperand[]
              {
                new SQLColumn(deleteRow.From, "ID"),
                SQLOperator.Equal,
                new SQLConstant(key),
              });
            SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, deleteRow);
        }
        #endregion
    }
}
