/*
 * Lets several service instances share one database and keep their caches in step. Each instance
 * regularly writes a heartbeat row to SERVERS, keyed by its host name (plus the port when it is
 * not the default). It also polls DATALOAD for project load times newer than the latest it has
 * seen, and clears that project's caches when it finds one. Init must be called after
 * construction: it reads the current high-water mark and then starts the timer. Temporary file
 * blobs are kept in TEMPFILES, and a successful LoadTempFile deletes the row it read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using log4net;
namespace WcfDataService.Code
{
    class LoadBalancerProvider
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LoadBalancerProvider));

        /// <summary>
        /// Names copied into the process-wide GlobalConstants.ExcludeFromCache list when an
        /// instance is constructed.
        /// </summary>
        private static readonly HashSet<string> ExcludeFromCache = new HashSet<string>
        { 
            "MetricAlert",
            "RecordAlert",
            "ProcessAlert",
            "Regression", 
            "FilterPeerGroup",
            "SwimlaneGroup",
            "ProcessFilterDefinition",
            "Marker",
            "Bookmark",
            "BookmarkSnapshot",
            "MetricAlertMessage",
            "RecordAlertMessage",
            "ProcessAlertMessage",
            "Parameter",
        };

        private readonly ConnectionInformation _connectionInformation;
        /// <summary>
        /// Static, so it is shared by all instances; each constructor overwrites it with the host
        /// of the operation that is running at that moment.
        /// </summary>
        private static string _server = null;
        private readonly ServiceProvider _serviceProvider;
        private readonly int _availabilityTime;
        private System.Threading.Timer _timer;
        /// <summary>
        /// Latest DATALOADTIME seen so far; MinValue means no row has been seen yet, and
        /// CheckDataLoad then reads every row.
        /// </summary>
        private DateTime _maxDataLoadTime = DateTime.MinValue;

        internal LoadBalancerProvider(ServiceProvider serviceProvider)
        {
            // Clearing before AddRange replaces the global list rather than appending to it, so
            // constructing a second instance does not add duplicate names.
            GlobalConstants.ExcludeFromCache.Clear();
            GlobalConstants.ExcludeFromCache.AddRange(ExcludeFromCache);

            _connectionInformation = serviceProvider.LoginService.GetMainConnection();
            _serviceProvider = serviceProvider;
            // Reads OperationContext.Current, so the constructor only works while a WCF operation
            // is in progress; outside one, Current is null.
            _server = GetMachineName();
            _availabilityTime = GetAvailabilityTime();
        }

        /// <summary>
        /// Window in seconds (ServerAvailable passes it to TimeSpan.FromSeconds); falls back to 60
        /// when the setting is missing or not an integer.
        /// </summary>
        private int GetAvailabilityTime()
        {
            int result;
            if (!int.TryParse(SettingsManager.GetSetting("Insight.DataService.AvailabilityTime"), out result))
            {
                return 60;
            }
            return result;
        }

        /// <summary>
        /// The mark is read before the timer starts, so the first tick only reacts to loads newer
        /// than startup. The due time of 0 runs the first tick at once, and the field keeps the
        /// timer referenced.
        /// </summary>
        public void Init()
        {
            Logger.Info("Load balancer is enabled");
            InitMaxDataLoadTime();
            // Interval setting in seconds; with the default of 30 the period is 30000 ms.
            _timer = new System.Threading.Timer(TimerCallback, null, 0, 1000 * GetUpdateServerInterval());
        }

        private void InitMaxDataLoadTime()
        {
            // MAX over an empty table yields DBNull, which leaves the mark at MinValue.
            var select = new Select("DATALOAD");
            select.Columns.Add(new SQLFunction("MAX", new SQLColumn(select.From, "DATALOADTIME")));
            object result = SQLQueryExecutor.ExecuteScalar(_connectionInformation, select);
            if (result != null && result != DBNull.Value)
            {
                _maxDataLoadTime = (DateTime)result;
            }
        }

        private long GetUpdateServerInterval()
        {
            int result;
            return int.TryParse(SettingsManager.GetSetting("Insight.DataService.UpdateServerInterval"), out result)
                ? result
                : 30;
        }

        /// <summary>
        /// For example, a host on port 8080 becomes "host:8080", while the default port gives just
        /// "host".
        /// </summary>
        static string GetMachineName()
        {
            string machineName = System.ServiceModel.OperationContext.Current.EndpointDispatcher.EndpointAddress.Uri.Host;
            if (!System.ServiceModel.OperationContext.Current.EndpointDispatcher.EndpointAddress.Uri.IsDefaultPort)
            {
                machineName += ":" + System.ServiceModel.OperationContext.Current.EndpointDispatcher.EndpointAddress.Uri.Port;
            }
            return machineName;
        }

        /// <summary>
        /// The exception is caught because one escaping a System.Threading.Timer callback would
        /// bring down the process; a failed UpdateServer also skips CheckDataLoad for that tick.
        /// </summary>
        private void TimerCallback(object state)
        {
            try
            {
                UpdateServer();
                CheckDataLoad();
            }
            catch (Exception ex)
            {
                Logger.Error("Load balancer timer tick failed", ex);
            }
        }

        /// <summary>
        /// Works as an upsert: the timestamp is updated first, and a row is inserted only when no
        /// row matched this server.
        /// </summary>
        private void UpdateServer()
        {
            Logger.InfoFormat("Updating server {0}...", _server);
            var updateSqlQuery = new Update("SERVERS");
            updateSqlQuery.AddColumn("LASTUPDATE", new SQLConstant(DateTime.Now));
            updateSqlQuery.Where = new SQLMathExpression(new SQLColumn(updateSqlQuery.Table, "SERVER"),
                                                                SQLOperator.Equal, new SQLConstant(_server));

            if (SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, updateSqlQuery) == 0)
            {
                var insertSqlQuery = new Insert("SERVERS");
                insertSqlQuery.AddColumnAndValue("SERVER", new SQLConstant(_server));
                insertSqlQuery.AddColumnAndValue("LASTUPDATE", new SQLConstant(DateTime.Now));

                SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, insertSqlQuery);
            }
        }

        private void CheckDataLoad()
        {
            Logger.Info("Checking data load...");
            var select = new Select("DATALOAD",
                "PROJECTID",
                "DATALOADTIME");
            select.Distinct = true;
            if (_maxDataLoadTime != DateTime.MinValue)
            {
                // Strictly greater, so loads at exactly the mark were already handled on an
                // earlier tick.
                select.Where = new SQLMathExpression(new SQLColumn(select.From, "DATALOADTIME"), SQLOperator.Greater, new SQLConstant(_maxDataLoadTime));
            }

            // IDs are collected first and the caches cleared only after the reader is disposed.
            // DISTINCT applies to (project, time) pairs, so a project with several newer rows is
            // cleared more than once.
            var projectIds = new List<Guid>();
            using (ReaderWrapper reader = SQLQueryExecutor.ExecuteReader(_connectionInformation, select))
            {
                while (reader.Read())
                {
                    projectIds.Add(reader.GetGuid(0));
                    var dataLoadTime = reader.GetDateTime(1);
                    // Moves the mark forward to the newest row; rows at 10:00 and 10:05 leave it
                    // at 10:05, and the next poll asks for times after 10:05.
                    if (dataLoadTime > _maxDataLoadTime)
                    {
                        _maxDataLoadTime = dataLoadTime;
                    }
                }
            }

            foreach (var projectId in projectIds)
            {
                Logger.InfoFormat("Clearing cache for project {0}...", projectId);
                var projectIdCopy = projectId;

                ComponentTimeCalculatorCached.Instance.ClearCache(projectIdCopy);
                _serviceProvider.ReadersCache.Clear(projectIdCopy);
                _serviceProvider.DocumentProvider.ClearDataLoadCache(projectIdCopy);
            }
        }

        /// <summary>
        /// True only when this server's row has a LASTUPDATE newer than now minus the window; no
        /// matching row gives null. With a 60 s window and 30 s heartbeats, about two missed ticks
        /// make a server count as unavailable. Both sides use local DateTime.Now.
        /// </summary>
        public bool ServerAvailable(string server)
        {
            var select = new Select("SERVERS", "LASTUPDATE");
            select.Where = new SQLMathExpression(new SQLColumn(select.From, "SERVER"), SQLOperator.Equal, new SQLConstant(server),
                SQLOperator.And, new SQLColumn(select.From, "LASTUPDATE"), SQLOperator.Greater, new SQLConstant(DateTime.Now.Subtract(TimeSpan.FromSeconds(_availabilityTime))));

            return SQLQueryExecutor.ExecuteScalar(_connectionInformation, select) != null;
        }

        /// <summary>
        /// Returns null for an unknown id; otherwise it returns the file and deletes its row.
        /// </summary>
        public DownloadFileDescription LoadTempFile(Guid id)
        {
            var selectFieldsQuery = new Select("TEMPFILES", 
                "DATA", 
                "CONTENTTYPE", 
                "FILENAME",
                "FILEEXT");
            selectFieldsQuery.Where = new SQLMathExpression(new SQLColumn(selectFieldsQuery.From, "ID"), SQLOperator.Equal, new SQLConstant(id));
            selectFieldsQuery.TopRecordsCount = 1;

            DownloadFileDescription fd = null;
            using (ReaderWrapper reader = SQLQueryExecutor.ExecuteReader(_connectionInformation, selectFieldsQuery))
            {
                if (reader.Read())
                {
                    fd = new DownloadFileDescription();
                    fd.Data = (byte[])reader.GetValue(0);
                    fd.ContentType = (string)reader.GetValue(1);
                    fd.FileName = (string)reader.GetValue(2);
                    fd.FileExt = (string)reader.GetValue(3);
                }
            }

            // The delete runs only after the reader has been disposed, and only when a row was
            // found.
            if (fd != null)
            {
                var deleteQuery = new Delete("TEMPFILES");
                deleteQuery.Where = new SQLMathExpression(new SQLColumn(selectFieldsQuery.From, "ID"), 
                    SQLOperator.Equal, new SQLConstant(id));
                SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, deleteQuery);

                return fd;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Deleting an id that does not exist affects no rows and raises no special case here.
        /// </summary>
        public void DeleteTempFile(Guid id)
        {
            var tb = new Delete("TEMPFILES");
            tb.Where = new SQLMathExpression(new SQLColumn(tb.From, "ID"), SQLOperator.Equal, new SQLConstant(id));
            SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, tb);
        }

        /// <summary>
        /// Generates a fresh Guid as the key and returns it, for later use with LoadTempFile or
        /// DeleteTempFile.
        /// </summary>
        public Guid SaveTempFileData(DownloadFileDescription fileDescription)
        {
            Guid id = Guid.NewGuid();

            var saveData = new Insert("TEMPFILES");
            saveData.AddColumnAndValue("ID", new SQLConstant(id));
            // The blob is sent as a typed binary parameter, while the other columns are sent as
            // constants.
            saveData.AddColumnAndValue("DATA", new SQLParameter(DbType.Binary, fileDescription.Data));
            saveData.AddColumnAndValue("DATE", new SQLConstant(DateTime.Now));
            saveData.AddColumnAndValue("CONTENTTYPE", new SQLConstant(fileDescription.ContentType));
            saveData.AddColumnAndValue("FILENAME", new SQLConstant(fileDescription.FileName));
            saveData.AddColumnAndValue("FILEEXT", new SQLConstant(fileDescription.FileExt));
            SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, saveData);

            return id;
        }

        /// <summary>
        /// Upserts one load time per project. Every instance's CheckDataLoad, this one included,
        /// then sees a time later than its mark and clears that project's caches on its next tick.
        /// </summary>
        public void SaveDataLoadInfo(ProjectDefinition projectDefinition)
        {
            Logger.InfoFormat("Updating data load info for project  {0}...", projectDefinition.Name);
            var updateSqlQuery = new Update("DATALOAD");
            updateSqlQuery.AddColumn("DATALOADTIME", new SQLConstant(DateTime.Now));
            updateSqlQuery.Where = new SQLMathExpression(new SQLColumn(updateSqlQuery.Table, "PROJECTID"),
                                                                SQLOperator.Equal, new SQLConstant(projectDefinition.Id));

            if (SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, updateSqlQuery) == 0)
            {
                var insertSqlQuery = new Insert("DATALOAD");
                insertSqlQuery.AddColumnAndValue("PROJECTID", new SQLConstant(projectDefinition.Id));
                insertSqlQuery.AddColumnAndValue("DATALOADTIME", new SQLConstant(DateTime.Now));
                SQLQueryExecutor.ExecuteNonQuery(_connectionInformation, insertSqlQuery);
            }
        }
    }
}
