/*
 * Keeps user sessions in the process-wide ASP.NET cache. When load balancing is on, it also
 * mirrors them in a SESSIONS table so another server can rebuild a session it has not seen.
 * Initialize must run first, because its timeout and load-balancing flag gate every database step
 * and set the cache's sliding expiration. Lookups go through CheckSession or GetSession, which
 * fall back to RestoreSession on a cache miss; SaveSessionToDB stores the XML-serialized session,
 * and UpdateSessionTime refreshes its row. Cache evictions reach CacheRemovedCallback and
 * RemoveSessionFromDB, which delete the row and the session's SessionData documents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Logs;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.InsightDataBaseManager;

using log4net;

using System.Threading.Tasks;

using System.Xml.Serialization;

namespace IxbeDor.Insight.DataService.Code.InsightService
{
	/// <summary>
	/// Class SessionHelper.
	/// </summary>
	internal class SessionHelper
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(SessionHelper));
		/// <summary>
		/// Zero until Initialize runs. It serves as the cache's sliding expiration and as the age
		/// after which a row's LASTUPDATETIME counts as expired.
		/// </summary>
		private TimeSpan _sessionTimeOut;
		/// <summary>
		/// When false, every database method returns early and sessions live only in this process's
		/// cache.
		/// </summary>
		private bool _loadBalancerEnabled;
		private InsightServiceProvider _provider;
		/// <summary>
		/// One serializer writes DATA in SaveSessionToDB and reads it in RestoreSession, so both
		/// sides use the same Session XML shape.
		/// </summary>
		private readonly XmlSerializer _xmlSerializer = new XmlSerializer(typeof(Session));

		public SessionHelper(InsightServiceProvider provider)
		{
			_provider = provider;
		}

		/// <summary>
		/// Initializes session helper settings
		/// </summary>
		/// <param name="sessionTimeOut">Session time out.</param>
		/// <param name="loadBalancingEnabled">If set to <c>true</c> [load balancing enabled].</param>
		public void Initialize(TimeSpan sessionTimeOut, bool loadBalancingEnabled)
		{
			_loadBalancerEnabled = loadBalancingEnabled;
			_sessionTimeOut = sessionTimeOut;
		}

		/// <summary>
		/// Restore all sessions, loaded from DB 
		/// </summary>
		public void RestoreAllSessions(string tenantId)
		{
			// Guid.Empty has no effect here, because allSessions drops the id filter and every
			// fresh row on the tenant's connection is loaded.
			RestoreSession(Guid.Empty, _provider.GetConnection(tenantId), true);
		}

		/// <summary>
		/// for sticky session
		/// </summary>
		/// <param name="id"></param>
		internal void UpdateSessionTime(Guid id)
		{
			// Updating LASTUPDATETIME keeps the row inside the window RestoreSession reads and out
			// of the expiry deletes.
			if (!this._loadBalancerEnabled)
			{
				return;
			}
			var query = new SqlUpdate("SESSIONS");
			query.AddColumn("LASTUPDATETIME", System.Data.DbType.DateTime, DateTime.Now);
			query.Where = new SqlMathExpression(
				new SqlColumn(query.Table, "ID", System.Data.DbType.Object, true), SqlOperator.Equal, new SqlConstant(id));
			SqlQueryExecutor.ExecuteNonQuery(_provider.GetConnectionFromSession(id), query);
		}

		/// <summary>
		/// Input id is session id
		/// </summary>
		/// <param name="id"></param>
		/// <param name="information"></param>
		/// <param name="allSessions"></param>
		private void RestoreSession(Guid id, ConnectionInformation information, bool allSessions = false)
		{
			if (!this._loadBalancerEnabled)
			{
				return;
			}

			// Purging expired rows is best-effort. A failure is logged and the restore still runs,
			// with removed left at 0 so no background cleanup starts.
			var removed = 0;
			try
			{
				removed = RemoveExpiredSessionsFromDB(information);
			}
			catch (Exception e)
			{
				_logger.Error("Failed to remove expired sessions from database.", e);
			}
			// GetNextColumnValue reads columns by position, so the order of this list must match
			// the reads below.
			var query = new SqlSelect("SESSIONS", "ID", "USERID", "LOGINTIME", "DATA");
			if (!allSessions)
				query.Where = new SqlMathExpression(new SqlColumn(query.From, "ID", System.Data.DbType.Object, true), SqlOperator.Equal,
					new SqlConstant(id));

			if (_loadBalancerEnabled)
			{
				// Joins the freshness test to an existing id test with And. For example, with a
				// 20-minute timeout at 12:00, only rows updated at or after 11:40 are returned.
				if (query.Where.Items.Count > 0)
					query.Where.Items.Add(SqlOperator.And);
				query.Where.Items.Add(new SqlColumn(query.From, "LASTUPDATETIME", System.Data.DbType.Object, true));
				query.Where.Items.Add(SqlOperator.GreaterOrEqual);
				query.Where.Items.Add(new SqlConstant(DateTime.Now.Add(-_sessionTimeOut)));
			}

			Session session = null;
			var existedSessions = new HashSet<Guid>();

			using (var reader = SqlQueryExecutor.ExecuteReader(information, query))
			{
				// ReadAndResetColumnIndex moves to the next row and restarts the positional reads
				// at ID.
				while (reader.ReadAndResetColumnIndex())
				{
					var sessionId = Guid.Empty;
					reader.GetNextColumnValue(ref sessionId);
					existedSessions.Add(sessionId);
					// If this happens after Cache cleanup we lose session until next cleanup cycle
					if (HttpRuntime.Cache[sessionId.ToString()] != null)
						continue;
					var userId = default(string);
					reader.GetNextColumnValue(ref userId);

					var loginTime = default(DateTime);
					reader.GetNextColumnValue(ref loginTime);

					var serializedSession = default(byte[]);
					reader.GetNextColumnValue(ref serializedSession);

					using (var stream = new MemoryStream(serializedSession))
					{
						// session holds only the last deserialized row. It stays null if every row
						// was already cached, and in that case the cleanup below does not start.
						session = (Session)_xmlSerializer.Deserialize(stream);
					}

					_logger.InfoFormat("Loaded session from DB: {0}", sessionId);

					AddSessionToCache(session);
				}
			}

			// Only a full restore can show which cached sessions are gone. Ids read above are kept
			// whether or not they were cached, and any other cached Session is evicted, which
			// fires CacheRemovedCallback.
			if (allSessions)
			{
				// Clear cache if session no longer exist
				foreach (var guid in HttpRuntime.Cache.Cast<DictionaryEntry>()
					.Select(cacheValue => (cacheValue.Value as Session)?.Id)
					.Where(guid => guid.HasValue))
				{
					if (!existedSessions.Contains(guid.Value))
						HttpRuntime.Cache.Remove(guid.ToString());
				}
			}

			// Check, if some old/abandoned sessions' data must be cleaned up
			if (removed != 0 && session != null)
			{
				// Orphaned SessionData documents are swept in the background through the storage
				// of the last restored session's user, so the restore does not wait on file
				// deletion.
				Task.Run(() =>
				{
					try
					{
						_logger.InfoFormat("Cleanup old session data");

						var storage = _provider.GetStorage(session.User);
						CleanUpSessionsData(storage);
					}
					catch (Exception ex)
					{
						_logger.Error("Failed to cleanup old session data", ex);
					}
				});
			}
		}

		private int RemoveExpiredSessionsFromDB(ConnectionInformation connection)
		{
			// The cutoff is computed once, so the select and both deletes share the same instant;
			// rows updated at or before it are expired.
			var lastTime = DateTime.Now.Add(-_sessionTimeOut);

			SqlMathExpression GetTimeFilter(SqlTable table) => new SqlMathExpression(
				new SqlColumn(table, "LASTUPDATETIME", System.Data.DbType.Object, true), SqlOperator.LessOrEqual,
				new SqlConstant(lastTime));

			// In multi-tenant mode, the expired ids are first removed from the main database's
			// SessionsForTenant table. If none expired, the method returns 0 and skips the
			// SESSIONS delete.
			if (_provider.IsMultiTenantMode)
			{
				var query = new SqlSelect("SESSIONS", new[] { "ID" });
				query.Where = GetTimeFilter(query.From);
				List<Guid> removedIds = new List<Guid>();

				using (var reader = SqlQueryExecutor.ExecuteReader(connection, query))
					while (reader.Read())
						removedIds.Add(reader.GetGuid(0));


				if (!removedIds.Any())
				{
					return 0;
				}
				var mainConn = _provider.GetMainConnection();
				var deleteTenantSessions = new SqlDelete("SessionsForTenant");
				deleteTenantSessions.Where = SqlLayerExtensions.ToSqlMath(SqlOperator.GetIn(new SqlColumn(deleteTenantSessions.From, "SessionId", System.Data.DbType.Object, true),
					removedIds, mainConn.DatabaseType));

				SqlQueryExecutor.ExecuteNonQuery(mainConn, deleteTenantSessions);
			}

			var deleteExpiredSessions = new SqlDelete("SESSIONS");
			deleteExpiredSessions.Where = GetTimeFilter(deleteExpiredSessions.From);

			return SqlQueryExecutor.ExecuteNonQuery(connection, deleteExpiredSessions);
		}

		/// <summary>
		/// Gets all active sessions and saves them in cache
		/// </summary>
		/// <param name="session"></param>
		public void AddSessionToCache(Session session)
		{
			// Sets the log tenant from the session's user before the insert, so the log line below
			// is attributed to that tenant.
			UpdateLogTenantId(session);
			if (HttpRuntime.Cache != null)
			{
				// Keyed by the Guid's string form. Each access resets the sliding timeout, and
				// NotRemovable keeps the entry out of memory-pressure scavenging.
				HttpRuntime.Cache.Insert(session.Id.ToString(), session, null,
				   System.Web.Caching.Cache.NoAbsoluteExpiration, _sessionTimeOut,
				   System.Web.Caching.CacheItemPriority.NotRemovable, CacheRemovedCallback);
				_logger.InfoFormat("New session: {0}", session.Id);
			}
		}

		public void SaveSessionToDB(Guid sessionId, User user)
		{
			if (!this._loadBalancerEnabled)
			{
				return;
			}

			// The session must already be cached; otherwise GetSession throws
			// UnknownSessionException.
			var session = GetSession(sessionId);
			UpdateLogTenantId(session);
			var query = new SqlInsert("SESSIONS");
			query.AddColumnAndValue("ID", new SqlConstant(session.Id));
			query.AddColumnAndValue("USERID", new SqlConstant(session.User.ID));
			query.AddColumnAndValue("LOGINTIME", new SqlConstant(session.LoginTime));
			query.AddColumnAndValue("LASTUPDATETIME", new SqlConstant(DateTime.Now));
			using (var memoryStream = new MemoryStream())
			{
				_xmlSerializer.Serialize(memoryStream, session);
				query.AddColumnAndValue("DATA", new SqlParam(System.Data.DbType.Binary, memoryStream.ToArray()));
			}
			// The row is written through the connection of the user argument, not session.User.
			SqlQueryExecutor.ExecuteNonQuery(_provider.GetConnection(user), query);
			_logger.Info($"Insert session with id {sessionId} into table");
		}

		public void CheckSession(Guid sessionId)
		{
			if (HttpRuntime.Cache == null)
			{
				_logger.Error($"No cache");
				throw new UnknownSessionException($"No cache");
			}
			// On a miss, the session is sought in the database by id. RestoreSession does that
			// only when load balancing is on, so otherwise a miss always ends in the exception
			// below.
			if (HttpRuntime.Cache[sessionId.ToString()] == null)
			{
				// For sticky sessions try to fetch the data on each request (not load balanced, on same server), memory only session
				var connectionInfo = _provider.GetConnection(sessionId);
				object session = null;
				if (connectionInfo != null)
				{
					// The log tenant is cleared while it is unknown, then set from the restored
					// session, or cleared again if none was found.
					UpdateLogTenantId(null);
					RestoreSession(sessionId, connectionInfo);
					session = HttpRuntime.Cache[sessionId.ToString()]; // A subsequent call may Not find session after it's been saved to DB.
					UpdateLogTenantId(session as Session);
				}
				if (session == null)
				{
					_logger.Error($"Session not found {sessionId}");
					throw new UnknownSessionException($"Session expired. Id = {sessionId}.");
				}
			}
		}

		public Session GetSession(Guid sessionId)
		{
			CheckSession(sessionId);

			var session = (Session)HttpRuntime.Cache[sessionId.ToString()];
			UpdateLogTenantId(session);
			return session;
		}

		internal void DeleteAllSessions(Func<Session, bool> predicate)
		{
			if (HttpRuntime.Cache != null)
			{
				// Keys are copied to an array first, because each removal changes the cache being
				// enumerated.
				foreach (var key in HttpRuntime.Cache.OfType<DictionaryEntry>()
					.Where(de => de.Value is Session se && predicate(se))
					.Select(de => de.Key).ToArray())
				{

					// Deletes the row regardless of its LASTUPDATETIME. The Cache.Remove that
					// follows fires CacheRemovedCallback with Removed, which runs the time-checked
					// delete again.
					RemoveSessionFromDB(key.ToString(), null, true);
					HttpRuntime.Cache.Remove(key.ToString());
				}
			}
		}

		internal static void UpdateLogTenantId(Session session)
		{
			MultiTenancyLogAppender.SetTenantId(session != null ? session.User.TenantId : null);
		}

		public void DeleteSession(Guid sessionId)
		{
			UpdateLogTenantId(null);
			if (HttpRuntime.Cache != null)
			{
				RemoveSessionFromDB(sessionId.ToString(), null, true);
				HttpRuntime.Cache.Remove(sessionId.ToString());
			}
		}

		public Session[] GetActiveSessions(string tenantId)
		{
			RestoreAllSessions(tenantId);
			return HttpRuntime.Cache.OfType<DictionaryEntry>().Select(e => e.Value).OfType<Session>().ToArray();
		}

		#region Cache Removed callback
		void CacheRemovedCallback(string key, object value, System.Web.Caching.CacheItemRemovedReason reason)
		{
			// Only Expired and Removed delete the database row and files. The time check in
			// RemoveSessionFromDB keeps a row that another server refreshed within the timeout.
			switch (reason)
			{
				case System.Web.Caching.CacheItemRemovedReason.Expired:
					{
						_logger.InfoFormat("Cache key: {0} has {1}", key, reason);
						RemoveSessionFromDB(key, value as Session);
						break;
					}
				case System.Web.Caching.CacheItemRemovedReason.Removed:
					{
						_logger.InfoFormat("Cache key: {0} has {1}", key, reason);
						RemoveSessionFromDB(key, value as Session);
						break;
					}
				// Underused and DependencyChanged evictions leave the row and files, so the
				// session can still be restored from the database.
				case System.Web.Caching.CacheItemRemovedReason.Underused:
					{
						_logger.InfoFormat("Cache key: {0} has been removed to free system memory", key);
						break;
					}
				case System.Web.Caching.CacheItemRemovedReason.DependencyChanged:
					{
						_logger.InfoFormat("Cache key: {0} has been removed. (DependencyChanged)", key);
						break;
					}
				default:
					throw new ArgumentOutOfRangeException(nameof(reason), reason, "Unexpected reason value");
			}
		}

		private void RemoveSessionFromDB(string id, Session session = null, bool ignoreLastUpdateTime = false)
		{
			if (!this._loadBalancerEnabled)
			{
				_logger.Warn($"Non HA mode.");
				return;
			}

			var query = new SqlDelete("SESSIONS");
			query.Where = new SqlMathExpression(
				new SqlColumn(query.From, "ID", System.Data.DbType.Object, true), SqlOperator.Equal,
				new SqlConstant(id));
			// Without ignoreLastUpdateTime, the row goes only if stale. For example, with a
			// 20-minute timeout at 12:00, a row updated at 11:50 survives and its files are kept.
			if (!ignoreLastUpdateTime && _loadBalancerEnabled)
			{
				query.Where.Items.Add(SqlOperator.And);
				query.Where.Items.Add(new SqlColumn(query.From, "LASTUPDATETIME", System.Data.DbType.Object, true));
				query.Where.Items.Add(SqlOperator.Less);
				query.Where.Items.Add(new SqlConstant(DateTime.Now.Add(-_sessionTimeOut)));
			}

			var sessionId = Guid.Parse(id);
			// With a session, the connection follows its user; otherwise it is resolved from the
			// session id.
			int removed = SqlQueryExecutor.ExecuteNonQuery((session!=null)? _provider.GetConnection(session.User):_provider.GetConnectionFromSession(sessionId), query);
			if (removed > 0)
			{
				_provider.RemoveSession(sessionId);
			}
			_logger.Info($"Delete {removed} sessions from table. Id={id}");

			// Drop session files here 
			if (removed > 0 || ignoreLastUpdateTime)
			{
				// Files are dropped when a row was deleted or the delete was forced, even if no
				// row existed.
				var storage = (session != null) ? _provider.GetStorage(session.User) : _provider.GetStorageFromSession(sessionId);
				RemoveSessionData(storage, sessionId); // It's always a single user session (currently)
			}
		}

		/// <summary>
		/// Removes session's data (files).
		/// </summary>
		/// <param name="storage">>User's storage</param>
		private void CleanUpSessionsData(IDocumentStorage storage)
		{
			if (storage == null)
			{
				throw new ArgumentNullException(nameof(storage));
			}
			var info = storage.ConnectionInformation;
			// Reads every remaining session id, so documents for any other id are treated as
			// orphans.
			var sessionsQuery = new SqlSelect("SESSIONS", new[] { "ID" });

			var existedSessions = new HashSet<Guid>();
			using (var reader = SqlQueryExecutor.ExecuteReader(info, sessionsQuery))
			{
				while (reader.Read())
				{
					var sessionId = reader.GetGuid(0);
					existedSessions.Add(sessionId);
				}
			}

			RemoveSessionData(storage, existedSessions, true);
		}

		private void RemoveSessionData(IDocumentStorage storage, Guid sessionsId)
		{
			RemoveSessionData(storage, new[] { sessionsId }, false);
		}

		/// <summary>
		/// Removes session's data (files).
		/// </summary>
		/// <param name="storage">>User's storage</param>
		/// <param name="sessions">Sessions to remove from storage.</param>
		/// <param name="exclude">if true sessions will be used as exceptional</param>
		private void RemoveSessionData(IDocumentStorage storage, IEnumerable<Guid> sessions, bool exclude = false)
		{
			if (storage == null)
			{
				throw new ArgumentNullException(nameof(storage));
			}
			if (sessions == null)
			{
				throw new ArgumentNullException(nameof(sessions));
			}
			// Empty input deletes nothing in include mode and every SessionData document in
			// exclude mode.
			var sessionSet = sessions.ToHashSet();
			// exclude picks the mode. For example, with the set {A,B} and documents for A and C,
			// true deletes C and false deletes A.
			var filter = exclude
				? (Func<SessionData, bool>)(data => !sessionSet.Contains(data.SessionId))
				: data => sessionSet.Contains(data.SessionId);

			// Deletion runs as an AdministratorUser rather than as the session's user.
			var admin = new AdministratorUser();
			var filesToDelete = storage
				.GetAllDocuments<SessionData>()
				.Where(filter)
				.ToList();

			foreach (var file in filesToDelete)
			{
				storage.Delete(file.Id, admin);
			}
		}
		#endregion
	}
}
