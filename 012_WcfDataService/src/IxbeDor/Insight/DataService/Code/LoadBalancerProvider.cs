/*
 * Keeps several data-service instances that share a main database in step with each other. Init
 * reads the newest data-load time of every tenant and starts a timer that fires at once and then
 * every configured interval. Each tick writes this machine's heartbeat to SERVERS, clears the
 * project caches of projects whose DATALOAD time moved forward, and pushes each tenant's view-mode
 * status to its storage and projects. The public update methods send a call to every peer server
 * seen alive recently. Temporary files are kept in the TEMPFILES table and deleted once read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Logs;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Tenants;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs.Query2;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.Storage.Repository;
using Ixbedor.Insight.DocumentServiceClient;
using log4net;
using WcfDataService.Code;

namespace IxbeDor.Insight.DataService.Code
{
	internal class LoadBalancerProvider : IOperationgModeProvider, ICloudUpdater
	{
		/// <summary>
		/// Machine name of this instance, set in the constructor; it keys this server's SERVERS row
		/// and is excluded when peers are listed.
		/// </summary>
		private static string _server;
		private readonly WebServiceProvider _serviceProvider;
		
		private static readonly ILog Logger = LogManager.GetLogger(typeof(LoadBalancerProvider));
		/// <summary>
		/// Tenant id to per-tenant state; guarded by _dictLock, written by AddTenant and read by
		/// the timer callbacks.
		/// </summary>
		private readonly Dictionary<String, LBTenantContainer> _tenants = new Dictionary<string, LBTenantContainer>();
		private readonly ReaderWriterLockSlim _dictLock = new ReaderWriterLockSlim();
		private Timer _timer;

		private static readonly HashSet<string> ExcludeFromCache = new HashSet<string>
		{
			"MetricAlert",
			"RecordAlert",
			"ProcessAlert",
			"FilterPeerGroup",
			"SwimlaneGroup",
			"ProcessFilterDefinition",
			"Marker",
			"Bookmark",
			"BookmarkSnapshot",
			"MetricAlertMessage",
			"RecordAlertMessage",
			"ProcessAlertMessage",
			"Parameter"
		};

		/// <summary>
		/// Fallback scheme for peer URLs when a broadcast runs outside any WCF operation.
		/// </summary>
		private string Scheme { get; set; }

		/// <summary>
		/// Per-tenant admin connection and the newest DATALOADTIME seen so far; DateTime.MinValue
		/// means none seen yet, so CheckDataLoad then reads every row.
		/// </summary>
		private class LBTenantContainer
		{
			public ConnectionInformation _adminCnnection;
			public DateTime _maxDataLoadTime = DateTime.MinValue;
		}

		internal LoadBalancerProvider(WebServiceProvider serviceProvider)
		{
			_serviceProvider = serviceProvider;
			_server = InsightService.InsightServiceProvider.GetMachineName();
			// Taken from the current request's endpoint when built inside a WCF call, otherwise
			// plain http.
			Scheme = serviceProvider.OperationContext?.EndpointDispatcher.EndpointAddress.Uri.Scheme ??
				Uri.UriSchemeHttp;
		}

		public void Init()
		{
			Logger.Info("Load balancer is enabled");
			var tenants = _serviceProvider.LoginService.GetAllTenants();
			foreach (var tenant in tenants)
			{
				AddTenant(tenant);
			}
			// Due time 0 runs the first tick immediately; the period is seconds times 1000, so the
			// default 30 gives 30000 ms.
			_timer = new Timer(TimerCallback, null, 0, 1000 * GetUpdateServerInterval());
		}

		/// <summary>
		/// Runs the MAX(DATALOADTIME) query before taking the write lock, so the database call does
		/// not block timer readers.
		/// </summary>
		public void AddTenant(Tenant tenant)
		{
			SqlSelect sqlLastLoad = new SqlSelect("DATALOAD");
			sqlLastLoad.Columns.Add(new SqlFunction("MAX", new SqlColumn(sqlLastLoad.From, "DATALOADTIME", System.Data.DbType.Object)));
			object maxLoadTime = SqlQueryExecutor.ExecuteScalar(tenant.AdminConnection, sqlLastLoad);
			DateTime dateTime = DateTime.MinValue;

			// An empty DATALOAD table yields no value, and the tenant then starts at MinValue.
			if (maxLoadTime != null && maxLoadTime != DBNull.Value)
				dateTime = (DateTime) maxLoadTime;

			using (_dictLock.LockWrite())
			{
				// A tenant already present keeps its existing entry, and the time just queried is
				// discarded.
				if(!_tenants.ContainsKey(tenant.TenantId))
					_tenants.Add(tenant.TenantId, new LBTenantContainer
					{
						_adminCnnection = tenant.AdminConnection,
						_maxDataLoadTime = dateTime
					});
			}
		}
		public void UpdateLicense(ComponentToken token, string tenantId)
		{
			// Passes updateLocal as false, so with no live peers nothing is called.
			UpdateInformationInOtherServices(false, "license update", client=> client.UpdateLicense(token, tenantId));
		}

		/// <summary>
		/// Runs the action against every peer in parallel and waits for all of them. A failing
		/// server is only logged and never stops the others or reaches the caller. With updateLocal
		/// set and no peers, this machine's own endpoint is the only target; when peers exist it is
		/// not added.
		/// </summary>
		private void UpdateInformationInOtherServices(bool updateLocal, string logMessage, Action<DataServiceClient> a)
		{
			
			List<string> servers = GetInsightServers();
			if (updateLocal && servers.Count == 0)
			{
				servers.Add(InsightService.InsightServiceProvider.GetMachineName());
			}
			Task.WaitAll(servers.Select(instance => {
				// ToArray forces this lambda to run on the calling thread, so the current
				// operation's scheme is read there before the work moves to Task.Run.
				string scheme = OperationContext.Current?.EndpointDispatcher.EndpointAddress.Uri.Scheme ?? Scheme;
				string url = $"{scheme}://{instance}/WcfDataService/DataService.svc";
				return Task.Run(() => {
					try
					{
						Logger.Info($"Start {logMessage} on server {url}");
						DataServiceClient client = new DataServiceClient(url);
						a(client);
						Logger.Info($"End {logMessage} on server {url}");
					} catch (Exception ex) {
						Logger.Warn($"Error occurred during {logMessage} on server {url}", ex);
					}
				});
			}).ToArray());
		}

		public void UpdateFileProcessor(ComponentToken token, string newLogin, string oldLogin, string userId, string newPassword)
		{
			UpdateInformationInOtherServices(true, "file processor update", client=>client.UpdateFileProcessor(token, newLogin, oldLogin, userId, newPassword));
		}

		public void Logout(Session session)
		{
			UpdateInformationInOtherServices(false, "logout", client=>client.LogoutInternal(session.Id, session.TenantId));
		}

		public void FlushLogBuffers(ComponentToken token)
		{
		}

		/// <summary>
		/// Peers are SERVERS rows other than this one with LASTUPDATE no older than five intervals.
		/// With 30 seconds that is 150 seconds, so a server that misses about five heartbeats drops
		/// out.
		/// </summary>
		private List<string> GetInsightServers()
		{
			SqlSelect sqlSelect = new SqlSelect("SERVERS", "SERVER");
			sqlSelect.Where.Items.Add(
				new SqlColumn(sqlSelect.From, "SERVER"), SqlOperator.NotEqual, new SqlConstant(_server), SqlOperator.And,
				new SqlColumn(sqlSelect.From, "LASTUPDATE"), SqlOperator.GreaterOrEqual, QueryUtils.SQlTimeMinusSeconds((int)(5 * GetUpdateServerInterval()))
			);
			ConnectionInformation connectionInformation = _serviceProvider.LoginService.GetMainConnection();
			List<string> servers = new List<string>();
			using (ReaderWrapper readerWrapper=SqlQueryExecutor.ExecuteReader(connectionInformation, sqlSelect))
			{
				while (readerWrapper.Read())
				{
					servers.Add(readerWrapper.GetString(0));
				}
			}
			return servers;
		}

		/// <summary>
		/// Interval in seconds from settings; a missing or non-integer value gives 30.
		/// </summary>
		private long GetUpdateServerInterval()
		{
			int updateServerInterval;
			if (int.TryParse(SettingsManager.GetSetting("Insight.DataService.UpdateServerInterval"), out updateServerInterval))
			{
				return updateServerInterval;
			}
			return 30;
		}

		private void TimerCallback(Object state)
		{
			// Clears the tenant id the log appender uses on this timer thread, because a tick is
			// not tied to one tenant.
			MultiTenancyLogAppender.SetTenantId(null);
			// If a step throws, the later steps are skipped for this tick, and the next tick tries
			// all of them again.
			try
			{
				UpdateServer();
				CheckDataLoad();
				CheckViewMode();
			}
			catch (Exception ex)
			{
				Logger.Error("Error occurred during load balancer timer update", ex);
			}
		}

		/// <summary>
		/// For each tenant, reads its status, hands it to the storage when that storage is a
		/// DirectDocumentStorage, and then to each of its projects that already has a storage
		/// holder.
		/// </summary>
		private void CheckViewMode()
		{
			using (_dictLock.LockRead())
			{
				foreach (var kvp in _tenants)
				{
					var status = _serviceProvider.ReadStatus(kvp.Key);
					var storage = _serviceProvider.LoginService.GetStorage(kvp.Key);
					(storage as DirectDocumentStorage)?.SetIsViewMode(status);
					var projects = storage.GetAllDocuments<ProjectDefinition>();
					foreach (var project in projects)
					{
						var holder = _serviceProvider.DocumentProvider.GetProjectStorageHolderOrDefault(project.Id, project);
						if (holder != null)
						{
							_serviceProvider.UpdateProjectStatus(holder.Work, status);
						}
					}		
				}
			}
		}

		/// <summary>
		/// Heartbeat as update-then-insert: zero affected rows means this machine has no SERVERS
		/// row yet, so one is inserted.
		/// </summary>
		private void UpdateServer()
		{
			ConnectionInformation connectionInformation=_serviceProvider.LoginService.GetMainConnection();
			SqlUpdate sqlUpdate = new SqlUpdate("SERVERS");
			sqlUpdate.AddColumn("LASTUPDATE", QueryUtils.GetCurrentTimeFunction());
			sqlUpdate.Where = new SqlMathExpression(new SqlColumn(sqlUpdate.Table, "SERVER"), SqlOperator.Equal,
				new SqlConstant(_server));
			if (SqlQueryExecutor.ExecuteNonQuery(connectionInformation, sqlUpdate) == 0)
			{
				SqlInsert sqlInsert=new SqlInsert("SERVERS");
				sqlInsert.AddColumnAndValue("SERVER", new SqlConstant(_server));
				sqlInsert.AddColumnAndValue("LASTUPDATE", QueryUtils.GetCurrentTimeFunction());
				SqlQueryExecutor.ExecuteNonQuery(connectionInformation, sqlInsert);
			}
		}

		private void CheckDataLoad()
		{
			SqlSelect sqlSelect = new SqlSelect("DATALOAD", "PROJECTID", "DATALOADTIME");
			sqlSelect.Distinct = true;
			// Holds the unfiltered WHERE so each tenant starts from it rather than from the
			// previous tenant's time filter.
			var noTimeFilter = sqlSelect.Where;
			List<Guid> projectIds = new List<Guid>();
			using (_dictLock.LockRead())
			{
				foreach (var kvp in _tenants.Values)
				{
					sqlSelect.Where = noTimeFilter;
					// Strictly greater than the stored maximum: stored 10:00 with rows at 10:00
					// and 10:05 returns only 10:05, and the maximum becomes 10:05.
					if(kvp._maxDataLoadTime!=DateTime.MinValue)
						sqlSelect.Where = new SqlMathExpression(new SqlColumn(sqlSelect.From, "DATALOADTIME"), SqlOperator.Greater,
							new SqlConstant(kvp._maxDataLoadTime));
					using (ReaderWrapper readerWrapper = SqlQueryExecutor.ExecuteReader(kvp._adminCnnection, sqlSelect))
					{
						while (readerWrapper.Read())
						{
							// Project ids from all tenants are gathered here, and their caches are
							// cleared only after the read lock is released.
							projectIds.Add(readerWrapper.GetGuid(0));
							DateTime dataLoadTime = readerWrapper.GetDateTime(1);
							if (dataLoadTime > kvp._maxDataLoadTime)
							{
								kvp._maxDataLoadTime = dataLoadTime;
							}
						}
					}
				}
			}
			// Each changed project has its component-time cache, readers cache and data-load
			// document cache cleared.
			foreach (Guid projectId in projectIds)
			{
				Logger.InfoFormat("Clearing cache for project {0}...", projectId);
				Guid pid = projectId;
				ComponentTimeCalculatorCached.Instance.ClearCache(pid);
				_serviceProvider.ReadersCache.Clear(pid);
				_serviceProvider.DocumentProvider.ClearDataLoadCache(pid);
			}
		}

		/// <summary>
		/// Reads the TEMPFILES row for id through the session's connection; on a hit the row is
		/// then deleted, so a file can be fetched once. Returns null when no row matches.
		/// </summary>
		public DownloadFileDescription LoadTempFile(Guid sessionId, Guid id)
		{
			ConnectionInformation connectionInformation = _serviceProvider.LoginService.GetConnectionFromSession(sessionId);
			SqlSelect sqlSelect = new SqlSelect("TEMPFILES", "DATA", "CONTENTTYPE", "FILENAME", "FILEEXT");
			sqlSelect.Where = new SqlMathExpression(new SqlColumn(sqlSelect.From, "ID"), SqlOperator.Equal, new SqlConstant(id));
			sqlSelect.TopRecordsCount = 1;
			DownloadFileDescription fileDescription = null;

			using (ReaderWrapper readerWrapper = SqlQueryExecutor.ExecuteReader(connectionInformation, sqlSelect))
			{
				if (readerWrapper.Read())
				{
					fileDescription = new DownloadFileDescription();
					fileDescription.Data = (byte[]) readerWrapper.GetValue(0);
					fileDescription.ContentType = (string) readerWrapper.GetValue(1);
					fileDescription.FileName = (string) readerWrapper.GetValue(2);
					fileDescription.FileExt = (string) readerWrapper.GetValue(3);
				}
			}
			if (fileDescription != null)
			{
				SqlDelete sqlDelete=new SqlDelete("TEMPFILES");
				sqlDelete.Where = new SqlMathExpression(new SqlColumn(sqlSelect.From, "ID"), SqlOperator.Equal, new SqlConstant(id));
				SqlQueryExecutor.ExecuteNonQuery(connectionInformation, sqlDelete);
				return fileDescription;
			}
			return null;
		}

		/// <summary>
		/// Removes the row with the given id; a missing id leaves the table unchanged.
		/// </summary>
		public void DeleteTempFile(Guid sessionId, Guid id)
		{
			ConnectionInformation connectionInformation = _serviceProvider.LoginService.GetConnectionFromSession(sessionId);
			
				SqlDelete sqlDelete = new SqlDelete("TEMPFILES");
				sqlDelete.Where = new SqlMathExpression(new SqlColumn(sqlDelete.From, "ID"), SqlOperator.Equal, new SqlConstant(id));
				SqlQueryExecutor.ExecuteNonQuery(connectionInformation, sqlDelete);
		}

		/// <summary>
		/// Stores the file under a new GUID, with the bytes as a binary parameter and the local
		/// save time in DATE; the returned id is the key that LoadTempFile and DeleteTempFile
		/// expect.
		/// </summary>
		public Guid SaveTempFileData(Guid sessionId, DownloadFileDescription fileDescription)
		{
			ConnectionInformation connectionInformation = _serviceProvider.LoginService.GetConnectionFromSession(sessionId);
			Guid id = Guid.NewGuid();
			SqlInsert sqlInsert = new SqlInsert("TEMPFILES");
			sqlInsert.AddColumnAndValue("ID", new SqlConstant(id));
			sqlInsert.AddColumnAndValue("DATA", new SqlParam(System.Data.DbType.Binary, fileDescription.Data));
			sqlInsert.AddColumnAndValue("DATE", new SqlConstant(DateTime.Now));
			sqlInsert.AddColumnAndValue("CONTENTTYPE", new SqlConstant(fileDescription.ContentType));
			sqlInsert.AddColumnAndValue("FILENAME", new SqlConstant(fileDescription.FileName));
			sqlInsert.AddColumnAndValue("FILEEXT", new SqlConstant(fileDescription.FileExt));
			SqlQueryExecutor.ExecuteNonQuery(connectionInformation, sqlInsert);
			return id;
		}

		/// <summary>
		/// Upserts the project's DATALOAD row with the current local time. Other servers'
		/// CheckDataLoad sees the newer time and clears their caches for this project.
		/// </summary>
		public void SaveDataLoadInfo(ComponentToken token, ProjectDefinition projectDefinition)
		{
			Logger.InfoFormat("Updating data load info for project  {0}...", projectDefinition.Name);
			ConnectionInformation connectionInformation = _serviceProvider.LoginService.GetConnectionFromSession(token.SessionId, projectDefinition.TenantId);
			SqlUpdate sqlUpdate = new SqlUpdate("DATALOAD");
			sqlUpdate.AddColumn("DATALOADTIME", new SqlConstant(DateTime.Now));
			sqlUpdate.Where = new SqlMathExpression(new SqlColumn(sqlUpdate.Table, "PROJECTID"), SqlOperator.Equal,
				new SqlConstant(projectDefinition.Id));
			if (SqlQueryExecutor.ExecuteNonQuery(connectionInformation, sqlUpdate) == 0)
			{
				SqlInsert sqlInsert=new SqlInsert("DATALOAD");
				sqlInsert.AddColumnAndValue("PROJECTID", new SqlConstant(projectDefinition.Id));
				sqlInsert.AddColumnAndValue("DATALOADTIME", new SqlConstant(DateTime.Now));
				SqlQueryExecutor.ExecuteNonQuery(connectionInformation, sqlInsert);
			}
		}
	}
}
