/*
 * Moves capture sessions from a stage database into the Insight data database and keeps the stage
 * queue in step, all through static state shared by every call. ReadConfig fills the interval and
 * size settings, which are used when AddToBatchQueueAndCheckForFinishedAndWrite runs each cycle.
 * Each cycle reads a chunk of recent sessions, groups them into batches in BatchQueue, writes
 * older unwritten sessions and final sessions in one transaction, then rewrites or clears the
 * matching stage queue rows in a second transaction. Login checks client credentials against the
 * settings, and the Dump methods write debug snapshots of objects next to the log file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Configuration;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Web.Hosting;
using System.Runtime.Remoting.Messaging;

using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs;
using PADService;

namespace PADService
{
    /// <summary>
    /// All members are static, so one BatchQueue and one set of settings serve every caller in the
    /// process.
    /// </summary>
    public class Processor
    {
        public const string SentByTestClientOperatorRegularPrefix = "<SENT_BY_TEST_CLIENT, REGULAR>";
        public const string SentByTestClientOperatorFinalPrefix = "<SENT_BY_TEST_CLIENT, FINAL>";
        /// <summary>
        /// A final session whose operator equals this value is a timeout final; a later session for
        /// the same batch drops it and reopens the batch.
        /// </summary>
        public const string Timeout = "[TIMEOUT]";

        /// <summary>
        /// Identifies this process instance in the trace line written at the start of every
        /// processing cycle, together with StartTime.
        /// </summary>
        public static Guid GUID = Guid.NewGuid();
        public static DateTime StartTime = DateTime.Now;
        public static String Url = null;
        public static String Version = null;
        /// <summary>
        /// The -1 defaults only hold until ReadConfig runs; the processing cycle relies on the
        /// values it sets.
        /// </summary>
        public static int WriteDBInterval = -1;
        public static int MaxBatchCacheSize = -1;
        public static int FinishedBatchFreshInterval = -1;
        public static int UnfinishedBatchTimeLimit = -1;
        public static int KCDBReadInterval = -1;
        public static int KCDBReadAdminInterval = -1;
        public static int SessionQueueProcessingChunk = -1;
        public static int MaxTempTableValues = -1;
        /// <summary>
        /// Minute of the hour after which the hourly finalization check may fire; 0 unless the
        /// setting parses.
        /// </summary>
        public static int KCFinalizationHourlyCheckTime = 0;
        public static bool IgnoreUserChangedFlag = false;
        public static bool SaveBatchFieldChangesInAutomaticModules = false;
        /// <summary>
        /// Null until the first processing cycle and again after Reset; a null value makes the next
        /// cycle treat itself as the first one.
        /// </summary>
        public static BatchQueue BatchQueue = null;
        /// <summary>
        /// Recomputed on every processing cycle from the setting and the listener record, so the
        /// value read in ReadConfig only holds until then.
        /// </summary>
        public static bool ProxyMode = false;
        /// <summary>
        /// Starts at DateTime.MinValue so the first interval test always finds the admin read
        /// interval elapsed.
        /// </summary>
        private static DateTime LastKCDBReadAdmin = DateTime.MinValue;
        private static DateTime LastKCFinalizationCheck = DateTime.MinValue;
        public static bool SkipWritingWhenEPIsRunning = false;

        //licensing

        private static List<Installer.Controls.LicServerInfo> _licServers = null;
        /// <summary>
        /// Null until ReadConfig has parsed the license server setting.
        /// </summary>
        public static List<Installer.Controls.LicServerInfo> LicServers { get { return _licServers; } }
        private static int _volumePollingIntervalSeconds = 3600; //means to poll volume once each hour
        public static int VolumePollingIntervalSeconds { get { return _volumePollingIntervalSeconds; } }
        private static int _stationPollingIntervalSeconds = 300; //Poll station statistics each 5 minutes. 
        public static int StationPollingIntervalSeconds { get { return _stationPollingIntervalSeconds; } }
        private static int _licPredictPeriodDays = 365; //period days of license prediction
        public static int LicPredictPeriodDays { get { return _licPredictPeriodDays; } }
        private static int _licHistoricalDaysUseToPredict = 180; //period of the past days which will be use for prediction
        public static int LicHistoricalDaysUseToPredict { get { return _licHistoricalDaysUseToPredict; } }
        /// <summary>
        /// Reads the ProxyMode setting; bool.Parse throws if the key is missing or not
        /// "true"/"false", so that setting must be present.
        /// </summary>
        private static bool GetConfigProxyMode()
        {
            return bool.Parse(ConfigurationManager.AppSettings["ProxyMode"]);          
        }
        /// <summary>
        /// Loads all settings; the int.Parse keys throw when missing or invalid, while the TryParse
        /// keys fall back to defaults. Polling intervals are raised to their minimums (station
        /// below 300 goes to 300, volume below 3600 goes to 3600), prediction days outside 0..365
        /// become 365, and historical days become 180 when negative and 365 when above 365.
        /// </summary>
        public static void ReadConfig()
        {
            // Clamps derive from earlier values, so the order of these lines matters:
            // WriteDBInterval 30 gives KCDBReadInterval at least 30, FinishedBatchFreshInterval at
            // least 300, and a KCDBReadInterval of 60 gives UnfinishedBatchTimeLimit at least 600.
            WriteDBInterval = Math.Max(5, int.Parse(ConfigurationManager.AppSettings["WriteDBInterval"]));
            KCDBReadInterval = Math.Max(WriteDBInterval, int.Parse(ConfigurationManager.AppSettings["KCDBReadInterval"]));
            KCDBReadAdminInterval = Math.Max(KCDBReadInterval, int.Parse(ConfigurationManager.AppSettings["KCDBReadAdminInterval"]));
            FinishedBatchFreshInterval = Math.Max(WriteDBInterval * 10, int.Parse(ConfigurationManager.AppSettings["FinishedBatchFreshInterval"]));
            UnfinishedBatchTimeLimit = Math.Max(KCDBReadInterval * 10, int.Parse(ConfigurationManager.AppSettings["UnfinishedBatchTimeLimit"]));
            // The chunk is clamped to 10..10000, and the cache below is at least four chunks, e.g.
            // chunk 500 gives a cache of at least 2000.
            SessionQueueProcessingChunk = Math.Max(10, Math.Min(10000, int.Parse(ConfigurationManager.AppSettings["SessionQueueProcessingChunk"])));
            MaxBatchCacheSize = Math.Max(SessionQueueProcessingChunk * 4, int.Parse(ConfigurationManager.AppSettings["MaxBatchCacheSize"]));
            MaxTempTableValues = int.Parse(ConfigurationManager.AppSettings["MaxTempTableValues"]);
            ProxyMode = GetConfigProxyMode();
            if (!bool.TryParse(ConfigurationManager.AppSettings["IgnoreUserChangedFlag"], out IgnoreUserChangedFlag))
                IgnoreUserChangedFlag = false;
            if (!bool.TryParse(ConfigurationManager.AppSettings["SaveBatchFieldChangesInAutomaticModules"], out SaveBatchFieldChangesInAutomaticModules))
                SaveBatchFieldChangesInAutomaticModules = false;
            if (!int.TryParse(ConfigurationManager.AppSettings["KCFinalizationHourlyCheckTime"], out KCFinalizationHourlyCheckTime))
                KCFinalizationHourlyCheckTime = 0;

            int skipWritingWhenEPIsRunning;
            // Accepts either an integer (any non-zero value means true) or "true"/"false"; if both
            // parses fail, Boolean.TryParse leaves the flag false.
            if (Int32.TryParse(ConfigurationManager.AppSettings["SkipWritingWhenEPIsRunning"], out skipWritingWhenEPIsRunning))
                SkipWritingWhenEPIsRunning = skipWritingWhenEPIsRunning != 0;
            else
                Boolean.TryParse(ConfigurationManager.AppSettings["SkipWritingWhenEPIsRunning"], out SkipWritingWhenEPIsRunning);

            //licensing
            _licServers = Installer.Controls.LicServerInfo.GetLicSvrs(ConfigurationManager.AppSettings["LicenseServers"]);
            //Get Station polling interval
            if (!int.TryParse(ConfigurationManager.AppSettings["StationPollingIntervalSeconds"], out _stationPollingIntervalSeconds) || _stationPollingIntervalSeconds < 0 || _stationPollingIntervalSeconds < 300)
                _stationPollingIntervalSeconds = 300;
            //Get volume polling interval
            if (!int.TryParse(ConfigurationManager.AppSettings["VolumePollingIntervalSeconds"], out _volumePollingIntervalSeconds) || _volumePollingIntervalSeconds < 0 || _volumePollingIntervalSeconds < 3600)
                _volumePollingIntervalSeconds = 3600;
            //predict period days
            if (!int.TryParse(ConfigurationManager.AppSettings["LicensePredictPeriodDays"], out _licPredictPeriodDays) || _licPredictPeriodDays < 0 || _licPredictPeriodDays > 365)
                _licPredictPeriodDays = 365;
            //hitorical period days
            if (!int.TryParse(ConfigurationManager.AppSettings["LicenseHistoricalDaysUseToPredict"], out _licHistoricalDaysUseToPredict) || _licHistoricalDaysUseToPredict < 0)
                _licHistoricalDaysUseToPredict = 180;
            //make sure the historical period days less than 365 day

            if (_licHistoricalDaysUseToPredict > 365)
                _licHistoricalDaysUseToPredict = 365;
        }
        // External librareis initialization
        public static void InitExternalLibraries()
        {
            // Logging
            log4net.Config.XmlConfigurator.Configure();
            // Settings of the database layer (SQL logging etc.), read from this application's
            // configuration, as every host of the database layer registers them
            GlobalServiceProvider.RegisterService<ISettingsManager>(new FileConfigurationSettingsManager());
            //FilePath encapculation
            FileDataProvider.SetCurrentAssemblyPath(HostingEnvironment.ApplicationPhysicalPath, true);
        }
        /// <summary>
        /// Returns normally on success and throws on any mismatch, so callers treat a missing
        /// exception as a successful login.
        /// </summary>
        public static void Login(string login, string password)
        {
            string realLogin = ConfigurationManager.AppSettings["Login"];
            string realPassword = ConfigurationManager.AppSettings["Password"];

            // The supplied login is lowercased before both the plain and the hash comparison, so a
            // stored hash must be of the lowercase login.
            login = login.ToLower();
            // Fails when no login is configured; otherwise the configured login must match
            // case-insensitively or equal the hash of the login, and the configured password must
            // equal the given password or its hash.
            if(realLogin == null || (realLogin.ToLower() != login && realLogin != CryptoManager.CryptHash(login)) || (realPassword != password && realPassword != CryptoManager.CryptHash(password)))
                throw new Exception("Login failed");
        }

        // Buffering data from GaltarixCaptureDB to InsightDataDB

        public static void BufferModuleOperatorData()
        {
            // A null result means nothing new, and then nothing is saved.
            var data = GaltarixCaptureDB.GetNewModuleOperatorData();

            if (data != null)
                InsightDataDB.SaveModuleOperator(data);
        }

        public static void BufferModuleOrder()
        {
            // Orders are saved by position, but the first one gets -1 instead of 0: ["A","B","C"]
            // is saved as A:-1, B:1, C:2.
            List<String> data = GaltarixCaptureDB.GetNewModuleOrder(InsightDataDBModuleOrder.Orders);

            if (data == null)
                return;

            for (int i = 0; i < data.Count; i++)
            {
                String order = data[i];
                InsightDataDB.SaveModuleOrder(order, i == 0 ? -1 : i);
            }
        }

        /// <summary>
        /// Saves only operators that the capture side reports and the Insight operator list loaded
        /// just before does not yet contain.
        /// </summary>
        public static void BufferOperators()
        {
            Dictionary<String, String> diff = null;

            // The list must be reloaded here so that operators saved in earlier cycles are not
            // saved again.
            InsightDataDBOperator.Load();

            foreach (KeyValuePair<String, String> item in GaltarixCaptureDB.GetOperators())
            {
                String name;

                if (!InsightDataDBOperator.List.TryGetValue(item.Key, out name))
                {
                    if (diff == null)
                        diff = new Dictionary<String, String>();
                    diff.Add(item.Key, item.Value);
                }
            }

            if(diff != null)
                foreach(KeyValuePair<String, String> item in diff)
                    InsightDataDB.SaveOperator(item.Key, item.Value);
        }

        // Loading from stage DB, batching data, 
        // Finishing Batches, Inserting in InsightData DB 
        // and finally updating InsightData and Queue DBs

        public static void AddToBatchQueueAndCheckForFinishedAndWrite(bool fetchKC)
        {
            // The queue count is logged as -1 while BatchQueue has not been created yet.
            Log.Trace("Process", GUID, StartTime, BatchQueue == null ? -1 : BatchQueue.Count);

            // Update current instance info
            StageDBInstance.Update();

            // Reconnect to DB if this is one of main instances and reload instance map or exit
            if (!StageDB.ReloadInstanceMap(1))
                return;

            // Proxy mode is on if either the setting or the stored listener record asks for it,
            // and the result is written back to the record.
            ProxyMode = GetConfigProxyMode() || StageDBInstance.GetListenerInfoProxyModeFlag(StageDB.MachineName);
            StageDBInstance.SetListenerInfoIsInProxyModeFlag(StageDB.MachineName, ProxyMode);

            if (ProxyMode)
            {
                Log.Trace("Listener is in proxy mode");
                StageDBInstance.CreateOrUpdateListenerInfoRecord(StageDB.MachineName, DateTime.UtcNow);
                // In proxy mode the listener only refreshes its heartbeat record and reads or
                // writes no sessions.
                return;
            }

            if (InsightDataDBExecutionPlanRunHistory.IsPlanRunning)
            {
                //"Hourly Plan is Running" check moved here from the caller code
                //because originally this code was executed on separate thread, thus was the check.
                //1. Now for a case when Hourly Plan Checker monitors the stop - the update stage still waits for "if" condition check and code execution is delayed.
                //2. Also we are removing the need for separate thread to track monitored thread (wait sometimes consume too much time) 
                if (Log.DebugLevel)
                    Log.Trace("Hourly Plan is Running... Skip updating DB.");
                // No data is read or written while an execution plan is running; the next cycle
                // tries again.
                return;
            }

            bool firstTime = (BatchQueue == null);

            // True once the admin interval has passed since the last admin read; the timestamp is
            // only moved when the caller also asked for a fetch, so the interval stays elapsed
            // until then.
            bool fetchKC_localized = 
                (DateTime.Now.Subtract(LastKCDBReadAdmin).TotalSeconds > KCDBReadAdminInterval);
            if (fetchKC_localized && fetchKC)
                LastKCDBReadAdmin = DateTime.Now;

            // On the first cycle or a requested fetch, the Insight custom data is reloaded, and
            // the capture database is reloaded only when the admin interval has elapsed too.
            if (firstTime || fetchKC)
            {
                // Load data from GaltarixCaptureDB
                if (fetchKC_localized)
                {
                    GaltarixCaptureDB.Load();
                }

                // Load data from InsightDataDB
                InsightDataDBCustom.Load();
            }

            if (firstTime)
                BatchQueue = new BatchQueue(MaxBatchCacheSize, InsightDataDB.BufferQueue);

            // Sessions received after this moment count as too recent to write; with
            // WriteDBInterval 30 the cut-off is 60 seconds ago.
            var since = DateTime.UtcNow.Subtract(new TimeSpan(0, 0, 2 * WriteDBInterval));
            DateTime lastProcessedEndTime;

            // Reads at most one processing chunk; lastProcessedEndTime reports how far the read
            // got and is passed on to batch finishing.
            var sessions = StageDB.ReadSessions(since, SessionQueueProcessingChunk, out lastProcessedEndTime);

            for (int i = 0; i < sessions.Count; i++)
                AddToQueueAndCheckForSplitsAndNewBatchClass(sessions[i]);

            // Set finalization check flag (time interval based)
            // All batches and sessions must be loaded...
            if (fetchKC)
            {
                // The check fires when the hour differs from the hour of the last check and the
                // minute is past the configured minute: last check 14:20, setting 5, now 15:07
                // gives true.
                bool EndOfDayCondition = ((Math.Abs(DateTime.Now.Hour - LastKCFinalizationCheck.Hour) >= 1) && (DateTime.Now.Minute > KCFinalizationHourlyCheckTime));
                bool isEndOfDayCheckInterval = EndOfDayCondition;
                if (isEndOfDayCheckInterval)
                    LastKCFinalizationCheck = DateTime.Now;

                // Finish batches with no new sessions
                GaltarixCaptureDB.FinishBatches(SessionQueueProcessingChunk, UnfinishedBatchTimeLimit, lastProcessedEndTime, isEndOfDayCheckInterval);
            }

            // Filled only after a successful Insight write, and used for queue cleanup and queue
            // removal after the stage write.
            List<BatchDescriptor> removable = null;

            InsightDataDB.ClearBuffers();

            // Only the main instance copies module order, operators and module operator data and
            // refreshes the listener records, so other listeners do not insert the same rows.
            if (StageDB.IsMainInstance && (firstTime || fetchKC))
            {
                if (fetchKC_localized)
                {
                    BufferModuleOrder();
                    // Because only one listener needs to load new operators to InsightDataDB
                    BufferOperators();
                }
                // Check and insert module operator data if needed
                BufferModuleOperatorData();

                // Update online state of listeners
                foreach (var info in StageDBInstance.GetAll())
                    StageDBInstance.CreateOrUpdateListenerInfoRecord(info.Name, info.LastRun, info.Url, info.Status, info.Turf, info.Version);
            }

            // A snapshot of the cache taken once; both database passes and the change flags work
            // on this same array.
            Batch[] batches = BatchQueue.BatchCache.ToArray();

            foreach (Batch batch in batches)
            {
                StageDBInstance.Update();

                // Check for non-buffered sessions but with buffered following sessions in the batch
                List<Session2> nonwritten = null;

                // Walks back from the last session while sessions are unwritten and still belong
                // to this batch, collecting the unwritten tail of the chain.
                for (Session2 session = batch.Last; session != null && !session.Written && session.Batch == batch; session = session.Prev)
                {
                    if (nonwritten == null)
                        nonwritten = new List<Session2>();

                    nonwritten.Add(session);
                }

                if (nonwritten != null)
                {
                    // The walk collected newest first; reversing restores arrival order so older
                    // sessions are buffered first.
                    if (nonwritten.Count > 1)
                        nonwritten.Reverse();

                    foreach (Session2 session in nonwritten)
                    {
                        // Stops at the first session inside the recent window, so only a run of
                        // old sessions is buffered and no later session gets ahead of an earlier
                        // one.
                        if (session.ReceivedTime >= since)
                            break;

                        session.Buffered = InsightDataDB.Buffer(session, firstTime);
                    }
                }

                if (batch.Final != null)
                {
                    // The final session is buffered only once the batch's last session is already
                    // buffered or written, or there is none, so a final never precedes its
                    // sessions.
                    if (batch.Last == null || batch.Last.Buffered || batch.Last.Written)
                    {
                        if (!batch.Final.Written)
                        {
                            // The old final history is deleted only when a replacement final is
                            // about to be buffered.
                            if (batch.finalSessionHasToBeRewritten)
                            {
                                // Delete final history only if a new one should be inserted
                                InsightDataDB.HistoryDelete(batch.Final);
                            }
                            InsightDataDB.Buffer(batch.Final, firstTime);
                            batch.Final.Buffered = true;
                        }
                    }
                }
            }

            // Up to seven attempts, one second apart; after the seventh failure the cycle returns
            // without touching the stage queue, and the sessions stay unwritten for the next
            // cycle.
            for (int retry = 0; ; retry++)
            {

                try
                {
                    StageDBInstance.Update();

                    // All buffered rows go in one transaction, so either every buffered session
                    // and final is stored or none is.
                    using (IDbConnection c = sql.Connection("InsightData"))
                        using (IDbTransaction t = sql.Transaction(c))
                        {
                            InsightDataDB.WriteBuffers(t);

                            t.Commit();
                        }

                    // Flags are only switched after the commit, so a failed attempt leaves
                    // Buffered and Written as they were for the retry.
                    InsightDataDB.ClearBuffers();

                    foreach (Batch batch in batches)
                    {
                        if (batch.Final != null && batch.Final.Buffered)
                        {
                            // Changed marks batches whose stage queue row must be rewritten in the
                            // second pass.
                            batch.Changed = true;
                            batch.Final.Buffered = false;
                            batch.Final.Written = true;
                            if (batch.finalSessionHasToBeRewritten)
                            {
                                // If the old final session has been rewritten - make the flag false.
                                batch.finalSessionHasToBeRewritten = false;
                            }
                        }

                        Session2 session, prev;
                        for (session = batch.Last; session != null; session = prev)
                        {
                            // Prev is taken before PrevClear may run on this session, so the walk
                            // can still reach the earlier sessions.
                            prev = session.Prev;

                            if (session.Buffered && !session.Written)
                            {
                                batch.Changed = true;
                                session.Written = true;
                                // PrevClear is called only for batches without child batches.
                                if (batch.ChildrenCount == 0)
                                    session.PrevClear();
                            }
                        }

                        if (batch.Changed)
                            batch.Descriptor.Update(batch);
                    }

                    // A descriptor is collected for removal once its final is written and neither
                    // it nor any child or parent is still fresh.
                    foreach (BatchDescriptor batch in BatchQueue)
                        if (batch.FinalWritten && !batch.IsFreshOrHasFreshChildrenOrParent)
                        {
                            if (removable == null)
                                removable = new List<BatchDescriptor>();

                            removable.Add(batch);
                        }

                    break;

                }
                catch (Exception e)
                {
                    Log.Error(e, "Error updating Insight DB #{0}", retry);
                    System.Threading.Thread.Sleep(1000);
                    if (retry > 5)
                    {
                        StageDBInstance.Update();
                        return;
                    }
                }
            }

            // Builds queue rows only for batches changed by this cycle's Insight write.
            var queueInsert = StageDBQueue.CreateQueueInsert();

            foreach (Batch batch in batches)
            {
                if (batch.Changed)
                    StageDBQueue.Buffer(batch, queueInsert);
            }

            // Same retry pattern as the Insight write; after seven failures the loop gives up, and
            // the Changed flags stay set so the batches are queued again next cycle.
            for (int retry = 0; ; retry++)
            {
                try
                {
                    StageDBInstance.Update();
                    using (IDbConnection c = sql.Connection("Master"))
                        using (IDbTransaction t = sql.Transaction(c))
                        {
                            // Each changed batch's old queue rows are cleared by its batch guid,
                            // taken from the last session or, when there is none, the final one,
                            // before the new rows are saved.
                            StageDBQueue.Clear(batches.Where(b => b.Changed).Select(b => (b.Last == null ? b.Final : b.Last).Session.BatchGuid), null, t);
                            StageDBQueue.Save(queueInsert, t);
                            // Removes the queue entries of every session read this cycle, since
                            // they are now held in BatchQueue.
                            StageDBQueue.Clear(sessions.Select(s => StageDBQueue.GetQueueId(s, false)), null, t);
                            if (removable != null)
                            {
                                string[] guids = removable.Select(d => d.BatchGuid).ToArray();

                                StageDBQueue.Clear(guids, null, t);
                                Log.Trace("Queue.Clear", string.Join(",", guids));
                            }
                            t.Commit();
                        }
                    // Descriptors leave the in-memory queue only after their queue rows are
                    // committed, so a failed stage write keeps them for another try.
                    if (removable != null)
                        foreach (BatchDescriptor d in removable)
                            BatchQueue.Remove(d);
                    foreach (Batch batch in batches)
                        if (batch.Changed)
                            batch.Changed = false;
                    break;
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error updating Stage DB #{0}", retry);
                    System.Threading.Thread.Sleep(1000);
                    if (retry > 5)
                        break;
                }
            }
            StageDBInstance.Update();
        }

        private static void AddToQueueAndCheckForSplitsAndNewBatchClass(Session s)
        {
            // Sessions that are not numbered are traced with 0 as their number.
            Log.Trace("Add", s.BatchGuid, s.EndTime, s is NumberedSession ? ((NumberedSession)s).SessionNumber : 0);

            Session2 session = null;
            Session2 prev = null;
            Batch batch = BatchQueue.FindBatch(s.BatchGuid);

            bool newBatch = false;

            // No cached batch has this guid, so the session starts a new batch and may be linked
            // to a split parent.
            if (batch == null)
            {
                // New batch

                // Parent batch guid check
                // Read customs of the session again
                string parentBatchGuid = null;
                // This approach means that in a session can be only one Custom with name "Galtarix.Capture.ParentBatchGuid"
                if (s.Customs != null)
                {
                    // Only the first custom with the parent batch guid name is used.
                    foreach (var custom in s.Customs)
                    {
                        if (custom.Name == "Galtarix.Capture.ParentBatchGuid")
                        {
                            parentBatchGuid = custom.Value;
                            break;
                        }
                    }
                }

                newBatch = true;

                session = new Session2(s, null, false);

                batch = new Batch(session);

                BatchQueue.Add(batch);

                // A deleting session gets no parent link.
                if (s.NextState != "Deleted")
                {
                    // Such situation can happen when the parent is deleted before its child splitting
                    foreach (BatchDescriptor descriptor in BatchQueue)
                    {
                        // Split to Batch2 or Batch3 and after removal descriptor in the Batch2 will be removed from the DB
                        // But the batch 3 descriptor is needed for linking later
                        if (string.IsNullOrWhiteSpace(parentBatchGuid) && descriptor.BatchReferenceId == session.Session.BatchReferenceId && descriptor.BatchGuid != session.Session.BatchGuid && descriptor.ParentGuid != session.Session.BatchGuid)
                        {
                            Log.Trace("Split", session.Session.BatchGuid, descriptor.BatchGuid);
                            Batch p = BatchQueue[descriptor];
                            session.Batch.SplitParent = p;
                            break;
                        }


                        // With a parent guid, the batch with exactly that guid becomes the split
                        // parent.
                        if (!string.IsNullOrWhiteSpace(parentBatchGuid) && descriptor.BatchGuid == parentBatchGuid)
                        {
                            Log.Trace("Split", session.Session.BatchGuid, descriptor.BatchGuid);
                            Batch p = BatchQueue[descriptor];
                            session.Batch.SplitParent = p;
                            break;
                        }
                    }
                }
            }
            else if (s.NextState != "Deleted")
            {
                string id = Session2.GetId(s);

                // A session whose id is already in the batch is ignored, which makes replays of
                // the same session harmless.
                if (batch.Sessions.Contains(id))
                {
                    Log.Trace("Duplicated", id);
                    return;
                }

                // The new session is chained after the current last session and becomes the new
                // last one.
                session = new Session2(s, batch.Last, false);
                session.Batch = batch;

                prev = batch.Last;
                batch.Last = session;

                // To prevent escaping previous session with new data
                if (prev != null && session.ReceivedTime.Subtract(prev.ReceivedTime).TotalSeconds < 1.1)
                {
                    // Keeps received times at least 1.1 seconds apart: previous 10:00:00.0 and new
                    // 10:00:00.5 gives 10:00:01.1; CustomPrepare then copies the new time to
                    // documents and pages without changing the id.
                    s.SessionReceivedTime = prev.ReceivedTime.AddSeconds(1.1);
                    CustomPrepare(s, false);
                }

                if (batch.Final != null)
                {
                    // A timeout final is dropped, so the batch counts as open again.
                    if (batch.Final.Session.Operator == Timeout)
                    {
                        // remove timeout
                        batch.Final = null;
                    }
                    else
                    {
                        // A real final is rebuilt from the new last session while keeping the old
                        // final's times, operator, module and station.
                        batch.Finish(batch.FinalFromLastSession(batch.Final.SessionStartTime, batch.Final.SessionEndTime, batch.Final.Session.Operator, batch.Final.Session.ModuleUniqueId, batch.Final.Session.ModuleName, batch.Final.Session.StationId));
                    }
                }
            }
            //Release manager support import/export module. (STRY0019666)
            if (batch.Final == null && s.NextState == "Deleted" && !h.moduleIsACIRSAexe(s.ModuleUniqueId))
            {
                // A deleting session finishes a batch that has no final yet, using its own end
                // time as both start and end.
                batch.Finish(batch.FinalFromLastSession(s.EndTime.Value, s.EndTime.Value, s.Operator, s.ModuleUniqueId, s.ModuleName, s.StationId));
                // A batch created by the deleting session itself keeps only the final, with no
                // last session.
                if (newBatch)
                    batch.Last = null;
            }
        }
        /// <summary>
        /// Must run before a session is buffered; updateId false keeps the session id so existing
        /// children keep pointing to it.
        /// </summary>
        public static void CustomPrepare(Session s, bool updateId = true)
        {
            // Set received time if it still was not set by the Queue Monitor Processor
            if (!s.SessionReceivedTime.HasValue)
                s.SessionReceivedTime = DateTime.UtcNow;

            if (updateId)
            {
                // A new id replaces any id the session had; documents and pages below then point
                // to this new id.
                s.Id = Guid.NewGuid().ToString();
            }


            // Set ParentId and generate id
            if (s.Documents != null)
                Array.ForEach(s.Documents, delegate(Document d)
                {
                    d.ParentId = s.Id;
                    d.SessionReceivedTime = s.SessionReceivedTime;
                    d.SessionEndTime = s.EndTime;

                    if (d.Fields != null)
                        Array.ForEach(d.Fields, delegate(Field f)
                        {
                            // Fields point to their document's id, not to the session's.
                            f.ParentId = d.Id;
                            f.SessionReceivedTime = s.SessionReceivedTime;
                            f.SessionEndTime = s.EndTime;
                            f.DocumentGuid = d.DocumentGuid; // "Prep_DE"
                            // A null table name becomes an empty string.
                            f.TableName = f.TableName == null ? "" : f.TableName;
                        }
                    );
                });

            if (s.Pages != null)
                Array.ForEach(s.Pages, delegate(Page p)
                {
                    // Workaround for [InsightWEB-313]
                    if (p is Page20)
                    {
                        Page20 p20 = (Page20)p;
                        // Page guids are stored in lowercase.
                        if (p20.PageGUID != null)
                            p20.PageGUID = p20.PageGUID.ToLower();
                    }
                    p.ParentId = s.Id;
                    p.SessionReceivedTime = s.SessionReceivedTime;
                    p.SessionEndTime = s.EndTime;
                });
        }

        /// <summary>
        /// Writes a line-based text form of an object graph: null, scalars, quoted strings, arrays
        /// as element type, length and items, and other objects as type name followed by each
        /// property name and value.
        /// </summary>
        public static void Dump(StreamWriter w, object o)
        {
            if (o == null)
            {
                w.WriteLine("null");
                return;
            }

            Type type = o.GetType();

            if (type.IsArray)
            {
                Array a = (Array)o;
                w.WriteLine(type.GetElementType().FullName);
                w.WriteLine(a.Length);
                for (int i = 0; i < a.Length; i++)
                    Dump(w, a.GetValue(i));
            }
            else if (type == typeof(int?) || type == typeof(int))
            {
                w.WriteLine((int)o);
            }
            else if (type == typeof(DateTime?) || type == typeof(DateTime))
            {
                // Dates use a sortable form down to milliseconds, e.g. 20240102030405678.
                w.WriteLine(string.Format("{0:yyyyMMddHHmmssfff}", (DateTime)o));
            }
            else if (type == typeof(bool?) || type == typeof(bool))
            {
                w.WriteLine((bool)o);
            }
            else if (type == typeof(double?) || type == typeof(double))
            {
                w.WriteLine((double)o);
            }
            else if (type == typeof(Guid?) || type == typeof(Guid))
            {
                w.WriteLine((Guid)o);
            }
            else if (type == typeof(string))
            {
                string s = o.ToString();
                w.Write('"');
                for (int i = 0; i < s.Length; i++)
                {
                    char c = s[i];
                    // Backslash, newline, carriage return and tab are escaped so each string stays
                    // on one line.
                    if (c == '\\')
                    {
                        w.Write("\\\\");
                    }
                    else if (c == '\n')
                    {
                        w.Write("\\n");
                    }
                    else if (c == '\r')
                    {
                        w.Write("\\r");
                    }
                    else if (c == '\t')
                    {
                        w.Write("\\t");
                    }
                    else
                    {
                        w.Write(c);
                    }
                }
                w.WriteLine('"');
            }
            else
            {
                w.WriteLine(type.FullName);
                var bindingFlags = BindingFlags.Instance |
                                    BindingFlags.Public | BindingFlags.NonPublic;
                // Includes non-public instance properties and recurses into each value, ending the
                // object with a blank line.
                PropertyInfo[] pia = o.GetType().GetProperties(bindingFlags);
                foreach (PropertyInfo pi in pia)
                {
                    w.WriteLine(pi.Name);
                    Dump(w, pi.GetValue(o));
                }
                w.WriteLine();
            }
        }

        public static void Dump(Publish p)
        {
            // The UTC time to milliseconds plus the publish guid keeps file names unique and in
            // time order.
            Dump(String.Format("SessionDump{0:yyyyMMdd_HHmm_ssfff}Publish{{{1}}}.log", DateTime.UtcNow, p.Guid), p);
        }
        public static void Dump(Session s, bool final)
        {
            // The name uses the session's received time, an optional Final mark and the batch
            // guid.
            Dump(String.Format("SessionDump{0:yyyyMMdd_HHmm_ssfff}{1}{2}.log", s.SessionReceivedTime, final ? "Final" : "", s.BatchGuid), s);
        }
        private const string _dumpFilePattern = "SessionDump*.log";
        private static object _dumpFlag = new Object();
        private static bool _dumpCleaning = false;
        /// <summary>
        /// Starts at process start, so the first cleanup waits at least 60 seconds.
        /// </summary>
        private static DateTime _lastDumpCleanup = DateTime.Now;
        /// <summary>
        /// Writes dumps only at debug level and only when a log file is configured, next to that
        /// file; an existing file is left alone.
        /// </summary>
        private static void Dump(string filename, object o)
        {
            if (!Log.DebugLevel)
                return;

            string path = null;

            try
            {
                if (Log.File == null)
                    return;
                path = Path.GetDirectoryName(Log.File);
                string file = Path.Combine(path, filename);
                if (!File.Exists(file))
                    using (StreamWriter w = File.CreateText(file))
                        Dump(w, o);
            }
            catch (Exception e)
            {
                // A failed write only logs and skips cleanup for this call.
                Log.Error(e, "Dump.Error");
                return;
            }

            // Cleanup runs at most once a minute, and the flag keeps a second thread out while one
            // is cleaning.
            if (DateTime.Now.Subtract(_lastDumpCleanup).TotalSeconds < 60)
                return;

            if (_dumpCleaning)
                return;

            lock (_dumpFlag)
            {
                // Checked again under the lock because another thread may have started cleaning
                // after the first check.
                if (_dumpCleaning)
                    return;

                _dumpCleaning = true;

                try
                {
                    String[] files = Directory.GetFiles(path, _dumpFilePattern);
                    if (files.Length > 100)
                    {
                        List<String> fs = new List<string>(files);
                        // Names share the prefix and then a timestamp, so sorting by name puts the
                        // oldest first; with 130 files the first 30 are deleted and the newest 100
                        // kept.
                        fs.Sort();
                        for (int i = 0; i < fs.Count - 100; i++)
                            try { File.Delete(fs[i]); }
                            catch (Exception) { }
                    }
                    // The time is only moved after a successful cleanup, so a failure makes the
                    // next dump retry right away.
                    _lastDumpCleanup = DateTime.Now;
                }
                catch (Exception e)
                {
                    Log.Error(e, "Dump.Clean.Error");
                }

                _dumpCleaning = false;
            }
        }
        /// <summary>
        /// Drops the batch cache; the next cycle sees no queue, reloads data as on first start and
        /// builds a new queue.
        /// </summary>
        public static void Reset()
        {
            BatchQueue = null;
        }
    }
}
