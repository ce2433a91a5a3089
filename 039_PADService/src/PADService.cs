/*
 * Serves the service operations and lazily brings the service up on first use. Every operation
 * except Check calls Start, and all except GetSecureFields verify credentials through
 * Processor.Login first. Start reads configuration, prepares StageDB, creates the shared
 * FinishedBatch writer and starts a periodic timer. Received sessions are defaulted, logged and
 * saved to the stage queue and related tables, while publish messages save field and batch class
 * details. The timer callback OnTimer asks Processor to queue, check and write batches, guarded by
 * the shared _syncFlag lock and the _writing flag so that ticks do not overlap.
 */
using IxbeDor.Insight.DBCore;
using System;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.ServiceModel.Activation;
using System.Threading;

namespace PADService
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class PADService : IPADService
    {
        /// <summary>
        /// Lock shared by Start and OnTimer, so a tick cannot run while initialisation holds it.
        /// </summary>
        private static Object _syncFlag = new Object();
        /// <summary>
        /// True while a tick is working. It is read outside the lock for a quick exit and checked
        /// again inside.
        /// </summary>
        private static bool _writing = false;

        /// <summary>
        /// Null until Start gets past creating it, and reset to null when initialisation fails.
        /// Later Start calls return as soon as it is non-null.
        /// </summary>
        public static System.Threading.Timer Timer;
        /// <summary>
        /// Writer for the FinishedBatch table keyed by BatchGuid. It is created in Start, and
        /// SendSession reaches it only after Start has run.
        /// </summary>
        public static InsightDataDB.Writer FinishedBatch = null;
        
        public string[] GetSecureFields()
        {
            // Initialises the service on first use. This operation checks no login.
            Start();
            return InsightDataDBSecureField.GetSecure();
        }

        public void OnPublish(string login, string password, Publish p)
        {
            try
            {
                // Login runs before Start, so bad credentials fail without initialising anything.
                // A null publish still initialises before returning.
                Processor.Login(login, password);
                Start();
                if (p == null) return;
                Processor.Dump(p);
                SavePublish(p);
                SaveBatchClassDetails(p);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SendSession.Error");
                throw ex;
            }
        }

        public void SendSessionEx(string login, string password, Session s, string version)
        {
            // Only numbered sessions carry a version. A version the client already set is kept,
            // and the parameter only fills a blank one.
            NumberedSession ns = s as NumberedSession;
            if (ns != null && string.IsNullOrWhiteSpace(ns.WFAVersion))
            {
                ns.WFAVersion = version;
            }
            SendSession(login, password, s);
        }

        public void SendSession(string login, string password, Session s)
        {
            // Defaults are applied before login. A missing StartTime takes EndTime, the receive
            // time is stamped in UTC and a null Operator becomes empty, so the saving steps below
            // see these fields set.
            if (s != null)
            {
                if (!s.StartTime.HasValue)
                    s.StartTime = s.EndTime;
                s.SessionReceivedTime = DateTime.UtcNow;
                if (s.Operator == null)
                    s.Operator = "";
            }
            try
            {
                Processor.Login(login, password);
                Start();
                if (s == null) return;
                LogSend("Send", s);
                Processor.Dump(s, false);
                Processor.CustomPrepare(s, true);
                // Queues the session in the stage database and records its batch class and its
                // module-to-batch-class pair alongside it.
                StageDBQueue.Save(s, false);
                InsightDataDBBatchClass.Save(s.BatchClassName);
                InsightDataDBModuleBatchClass.Save(s.ModuleName, s.BatchClassName);

                // Save the processing time by document type
                Session20 ssss = s as Session20;
                if (ssss != null)
                {
                    ProcessingTimeModuleVersion.SaveAndUpdateDocumentsIfNecessary(ssss);
                }



                // "deleted" batches don't need to wait for Galtarix's completion signal
                if (s.NextState == "Deleted" && !h.moduleIsACIRSAexe(s.ModuleUniqueId))
                {
                    using (IDbConnection conn = sql.Connection("InsightData"))
                    {
                        using (IDbTransaction tran = sql.Transaction(conn))
                        {
                            FinishedBatch.ClearBuffers();
                            string guid = s.BatchGuid;
                            FinishedBatch.BufferDelete(guid);
                            FinishedBatch.Buffer(new { BatchGuid = guid });
                            FinishedBatch.Write(tran);
                            tran.Commit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SendSession.Error");
                throw ex;
            }
        }

        private void SavePublish(Publish p)
        {
            PublishDocumentClassField.Save(p);
        }

        private void SaveBatchClassDetails(Publish p)
        {
            PublishBatchClassDetails.Save(p);
        }

        private static int _counter = 0;
        private static bool _fetchKCFirstTime = true;

        private static void OnTimer(object state)
        {
            Thread.CurrentThread.Priority = ThreadPriority.Highest;
            // Cheap check without the lock. The second check inside the lock catches a tick that
            // began meanwhile.
            if (_writing) return;
            lock (_syncFlag)
            {
                if (_writing) return;
                _writing = true;
                try
                {
                    _counter += 1;
                    // Integer division sets how many ticks pass between fetches. With
                    // KCDBReadInterval 60 and WriteDBInterval 5, a fetch happens when the counter
                    // reaches 12, which resets it. The first tick after start always fetches
                    // through _fetchKCFirstTime.
                    bool fetchFromKC = _counter >= Processor.KCDBReadInterval / Processor.WriteDBInterval;
                    if (fetchFromKC) _counter = 0;

                    Processor.AddToBatchQueueAndCheckForFinishedAndWrite(fetchFromKC || _fetchKCFirstTime);

                    _fetchKCFirstTime = false;
                }
                catch (Exception ex)
                {
                    // Errors are logged and not rethrown, so the timer keeps firing, and _writing
                    // is cleared afterwards either way.
                    Log.Error(ex, "OnTimer.Error");
                }
                _writing = false;
            }
        }

        private static void Start()
        {
            try
            {
                // The outer test skips the lock once started. The inner one stops a thread that
                // waited on the lock from initialising a second time.
                if (Timer != null) return;
                lock(_syncFlag)
                {
                    if (Timer != null) return;
                    Processor.Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetCallingAssembly().Location).ProductVersion;
                    string u = Processor.Url = System.ServiceModel.OperationContext.Current.EndpointDispatcher.EndpointAddress.Uri.AbsoluteUri.ToLower();
                    // The lowercased endpoint URI loses its http or https scheme and the listed
                    // service path segments, leaving the host part. For example,
                    // srv1/padservice/eventlistener.svc becomes srv1, which is used as both the
                    // log key and StageDB.MachineName.
                    u = u.StartsWith("http://") ? u.Substring("http://".Length) : u.StartsWith("https://") ? u.Substring("https://".Length) : u;
                    Log.Key = StageDB.MachineName = u.Replace("/padservice", "").Replace("/eventlistener.svc", "").Replace("/http", "").Replace("/kofaxanalyticsforcapture", "");
                    // Configuration is read before StageDB.Init, whose turf logic uses
                    // Processor.WriteDBInterval. The timer starts only after FinishedBatch exists.
                    Processor.ReadConfig();
                    Processor.InitExternalLibraries();
                    StageDB.Init();
                    InsightDataDBCustom.Load();
                    Processor.Reset();
                    FinishedBatch = new InsightDataDB.Writer("FinishedBatch", "BatchGuid");
                    _writing = true;
                    // Both the first delay and the period are WriteDBInterval seconds, converted
                    // to milliseconds.
                    Timer = new System.Threading.Timer(OnTimer, null, Processor.WriteDBInterval * 1000, Processor.WriteDBInterval * 1000);
                    _writing = false;
                    LicensePolling.Start();
                    Log.Trace("Init.Complete", Processor.WriteDBInterval, Processor.FinishedBatchFreshInterval, Processor.UnfinishedBatchTimeLimit);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Init.Error");
                // A failed initialisation disposes any timer it created and clears it, so the next
                // call runs Start again from the beginning.
                if (Timer != null)
                {
                    Timer.Dispose();
                    Timer = null;
                }
                throw ex;
            }
        }

        public string Check(string login, string password)
        {
            // Only a hash of the lowercased login is logged. Check never calls Start, and it
            // reports a failed login by returning the exception message instead of throwing.
            Log.Trace("Check", CryptoManager.CryptHash(login.ToLower()));
            try
            {
                Processor.Login(login, password);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return ex.Message;
            }
            return "OK";
        }

        private static void LogSend(string type, Session s)
        {
            Log.Trace(type, s.BatchGuid, s.ModuleName, Session2.GetId(s), StageDBQueue.GetHash(s), s.GetType().Name);
        }
    }
}
