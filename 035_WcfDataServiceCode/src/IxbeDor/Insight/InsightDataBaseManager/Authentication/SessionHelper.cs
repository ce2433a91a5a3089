/*
 * Keeps user sessions in the ASP.NET runtime cache with a sliding timeout and mirrors each one as
 * XML in a SESSIONS table, so a session the cache no longer holds can be reloaded by id.
 * Initialize must run first, since every query uses the stored connection and every cache insert
 * uses the stored timeout. A new session has to be added to the cache before SaveSessionToDB,
 * which fetches it through GetSession. Lookups go through CheckSession, which reloads a missing id
 * from the table before failing. Expiry in the cache deletes the row through the removal callback,
 * and DeleteSession removes both the cache entry and the row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager.SQLLayer;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Query;
using IxbeDor.Insight.DataBaseManager.SQLLayer.QueryElements;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer.Expressions;
using log4net;

namespace IxbeDor.Insight.InsightDataBaseManager.Authentication
{
    /// <summary>
    /// Class added to handle the session in the service
    ///     1. Session Timeout is now managed by the service
    /// </summary>
    public class SessionHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(SessionHelper));

        /// <summary>
        /// A single serializer for the Session type handles both the writes in SaveSessionToDB and
        /// the reads in RestoreSession, so the DATA column holds XML of that type.
        /// </summary>
        private static readonly XmlSerializer _xmlSerializer = new XmlSerializer(typeof(Session));

        private static ConnectionInformation _connectionInformation;
        /// <summary>
        /// Used as the sliding expiration of every cache entry: an entry not read within this span
        /// expires, which fires CacheRemovedCallback.
        /// </summary>
        private static TimeSpan _sessionTimeOut;

        public static void Initialize(ConnectionInformation connectionInformation, TimeSpan sessionTimeOut)
        {
            _connectionInformation = connectionInformation;
            _sessionTimeOut = sessionTimeOut;
        }

        /// <summary>
        /// Загружает все сессии из таблицы SESSIONS и добавляет в Cache те, которых там нет
        /// </summary>
        public static void RestoreAllSessions()
        {
            // A null id leaves the query without a WHERE clause, so every row in the table is
            // read.
            RestoreSession(null);
        }

        /// <summary>
        /// Load specified session if exists in SESSIONS table and add it to cache
        /// </summary>
        /// <param name="id">Session id</param>
        private static void RestoreSession(String id)
        {
            // The column order must match the four positional GetNextColumnValue reads below.
            Select query = new Select("SESSIONS", "ID", "USERID", "LOGINTIME", "DATA");

            if (id != null)
                query.Where = new SQLMathExpression(new SQLColumn(query.From, "ID"), SQLOperator.Equal, new SQLConstant(id));

            using (ReaderWrapper reader = SQLQueryExecutor.ExecuteReader(_connectionInformation, query))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    Guid sessionId = Guid.Empty;
                    reader.GetNextColumnValue(ref sessionId);

                    string user = null;
                    reader.GetNextColumnValue(ref user);

                    DateTime loginTime = new DateTime();
                    reader.GetNextColumnValue(ref loginTime);

                    byte[] sessionData = null;
                    reader.GetNextColumnValue(ref sessionData);

                    // Возможно сессия истекла при перезагрузке сервиса
                    if (System.Web.HttpRuntime.Cache[sessionId.ToString()] == null)
                    {
                        // This runs only for ids missing from the cache, so a session that is
                        // already cached keeps its in-memory state rather than the stored XML.
                        Session session;
                        using (var stream = new MemoryStream(sessionData))
                            session = (Session)_xmlSerializer.Deserialize(stream);

                        _logger.InfoFormat("Loaded session from DB: {0}", sessionId);

                        AddSessionToCache(session);
                    }
                }
            }
        }


        public static void AddSessionToCache(Session session)
        {
            if (System.Web.HttpRuntime.Cache != null)
            {
                // The key is the id string, which is the same form every lookup uses. NotRemovable
                // keeps memory pressure from evicting the entry, and Insert replaces any entry
                // that has the same key.
                System.Web.HttpRuntime.Cache.Insert(session.Id.ToString(), session, null
                                                                                        , System.Web.Caching.Cache.NoAbsoluteExpiration
                                                                                        , _sessionTimeOut
                                                                                        , System.Web.Caching.CacheItemPriority.NotRemovable
                                                                                        , CacheRemovedCallback);
            }
        }


        /// <summary>
        /// GetSession throws unless the session is already cached or stored, so AddSessionToCache
        /// must come first.
        /// </summary>
        public static void SaveSessionToDB(Guid sessionId)
        {
            Session session = GetSession(sessionId);
            Insert insert = new Insert("SESSIONS");
            insert.AddColumnAndValue("ID", new SQLConstant(session.Id));
            insert.AddColumnAndValue("USERID", new SQLConstant(session.User.ID));
            insert.AddColumnAndValue("LOGINTIME", new SQLConstant(session.LoginTime));
            using (MemoryStream stream = new MemoryStream())
            {
                _xmlSerializer.Serialize(stream, session);
                insert.AddColumnAndValue("DATA", new SQLParameter(DbType.Binary, stream.ToArray()));
            }

            SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, insert);

            _logger.InfoFormat("New session: {0}", session.Id);
        }

        /// <summary>
        /// If the id is cached, this returns at once. Otherwise it tries one table load by id: a
        /// session that is stored but not cached is re-cached, and the call returns. If the id is
        /// still absent, it throws UnknownSessionException.
        /// </summary>
        public static void CheckSession(Guid sessionId)
        {
            if (System.Web.HttpRuntime.Cache != null)
            {
                if (System.Web.HttpRuntime.Cache[sessionId.ToString()] == null)
                {
                    RestoreSession(sessionId.ToString());
                    if (System.Web.HttpRuntime.Cache[sessionId.ToString()] == null)
                    {
                        _logger.Error(String.Format("Session not found {0}", sessionId));
                        throw new UnknownSessionException("Session expired.");
                    }
                }
            }
            else
            {
                _logger.Error("No cache");
                throw new UnknownSessionException("No cache");
            }
        }


        public static Session GetSession(Guid sessionId)
        {
            CheckSession(sessionId);
            return (Session)System.Web.HttpRuntime.Cache[sessionId.ToString()];
        }

        /// <summary>
        /// Cache.Remove fires the callback with Removed, which only logs, so the row is deleted
        /// here. Nothing at all happens when there is no runtime cache.
        /// </summary>
        public static void DeleteSession(Guid sessionId)
        {
            if (System.Web.HttpRuntime.Cache != null)
            {
                System.Web.HttpRuntime.Cache.Remove(sessionId.ToString());
                RemoveSessionFromDB(sessionId.ToString());
            }
        }

        /// <summary>
        /// Only Expired deletes the table row, so a timed-out session cannot come back. Underused
        /// and DependencyChanged leave the row, so CheckSession can later restore the session.
        /// </summary>
        private static void CacheRemovedCallback(String key, Object value, System.Web.Caching.CacheItemRemovedReason reason)
        {
            switch (reason)
            {
                case System.Web.Caching.CacheItemRemovedReason.Expired:
                    _logger.WarnFormat("Cache key: {0} has {1}", key, reason);
                    RemoveSessionFromDB(key);
                    break;

                case System.Web.Caching.CacheItemRemovedReason.Removed:
                    _logger.WarnFormat("Cache key: {0} has {1}", key, reason);
                    break;

                case System.Web.Caching.CacheItemRemovedReason.Underused:
                    _logger.WarnFormat("Cache key: {0} has been removed to free system memory", key);
                    break;

                case System.Web.Caching.CacheItemRemovedReason.DependencyChanged:
                    _logger.WarnFormat("Cache key: {0} has been removed. (DependencyChanged)", key);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("reason");
            }
        }

        private static void RemoveSessionFromDB(string key)
        {
            Delete delete = new Delete("SESSIONS");
            delete.Where = new SQLMathExpression(new SQLColumn(delete.From, "ID"), SQLOperator.Equal, new SQLConstant(key));

            SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, delete);
        }
    }
}
