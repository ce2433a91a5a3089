/*
 * Receives capture sessions over a WCF service, fills in missing fields and logs in through
 * Processor before queuing each session in StageDBQueue. The first call that reaches Start does a
 * one-time setup. It derives the instance URL from the endpoint, reads config, prepares the stage
 * database and starts a timer whose ticks drive Processor's batch writing. The static Timer,
 * _syncFlag, _writing and _counter are shared by every request and timer thread. Start must have
 * run before OnTimer can fire.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Threading;
using IxbeDor.Insight.DBCore;

namespace PADService
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    public class PADService : IPADService
    {
        /// <summary>
        /// Non-null only after a full, successful Start; both Start and the timer depend on this.
        /// </summary>
        public static Timer Timer;
        private static readonly object _syncFlag = new object();
        private static bool _writing = false;
        private static int _counter = 0;

        public string[] GetSecureFields()
        {
            Start();
            return InsightDataDBSecureField.GetSecure();
        }

        /// <summary>
        /// Only a NumberedSession carries WFAVersion, and the caller's version fills it only when
        /// blank, so an existing value is kept.
        /// </summary>
        public void SendSessionEx(string login, string password, Session s, string version)
        {
            var ns = s as NumberedSession;
            if (ns != null && string.IsNullOrWhiteSpace(ns.WFAVersion))
                ns.WFAVersion = version;
            SendSession(login, password, s);
        }

        public void SendSession(string login, string password, Session s)
        {
            if (s != null)
            {
                // A missing start time is set to the end time, giving the session a zero-length
                // span instead of a null.
                if (s.StartTime == null)
                    s.StartTime = s.EndTime;
                s.SessionReceivedTime = DateTime.UtcNow;
                if (s.Operator == null)
                    s.Operator = "";
            }

            try
            {
                // Login runs before Start, so bad credentials fail before any setup. A null
                // session still logs in and runs Start without queuing anything.
                Processor.Login(login, password);
                if (!Processor.ProxyMode)
                    Start();
                if (s == null)
                    return;
                LogSend("Send", s);
                Processor.Dump(s);
                SendSession(s);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SendSession.Error");
                throw ex;
            }
        }

        private void SendSession(Session s)
        {
            // CustomPrepare runs before Save, so the stored row already carries its adjustments.
            Processor.CustomPrepare(s);
            StageDBQueue.Save(s);
        }

        /// <summary>
        /// The _writing flag makes a tick that arrives while an earlier one is still writing return
        /// at once rather than queue up behind it. The flag is checked before the lock to skip
        /// waiting, and again inside it to close the race.
        /// </summary>
        private static void OnTimer(object state)
        {
            Thread.CurrentThread.Priority = ThreadPriority.Highest;

            if (_writing)
                return;
            lock (_syncFlag)
            {
                if (_writing)
                    return;
                _writing = true;

                try
                {
                    _counter++;
                    // Integer division sets how many ticks make one read cycle. With
                    // KCDBReadInterval 60 and WriteDBInterval 5, every 12th tick passes last =
                    // true and resets the counter.
                    var last = _counter >= Processor.KCDBReadInterval/Processor.WriteDBInterval;
                    if (last)
                        _counter = 0;
                    Processor.AddToBatchQueueAndCheckForFinishedAndWrite(last);
                }
                catch (Exception e)
                {
                    Log.Error(e, "OnTimer.Error");
                }

                // This sits after the catch, so the flag is cleared even when the write threw.
                _writing = false;
            }
        }

        private static void Start()
        {
            if (Timer != null)
                return;

            lock (_syncFlag)
            {
                if (Timer != null)
                    return;

                try
                {
                    if (Processor.Url == null)
                    {
                        string s = OperationContext.Current.EndpointDispatcher.EndpointAddress.Uri.AbsoluteUri.ToLower();
                        s = s.StartsWith("http://")
                            ? s.Substring("http://".Length)
                            : s.StartsWith("https://")
                                ? s.Substring("https://".Length)
                                : s;
                        Log.Key = Processor.Url = s.Replace("/padservice", "")
                            .Replace("/eventlistener.svc", "")
                            .Replace("/http", "")
                            .Replace("/kofaxanalyticsforcapture","");
                    }
                    // Config is read before the ProxyMode check, so that flag reflects the loaded
                    // settings. Proxy mode returns without a timer.
                    Processor.ReadConfig();

                    Processor.InitExternalLibraries();
                    if (Processor.ProxyMode)
                    {
                        Log.Trace("ProxyMode");
                        return;
                    }

                    InsightDataDBCustom.Load();
                    StageDB.Init();
                    Processor.Reset();
                    _writing = true;
                    // WriteDBInterval is in seconds. It is converted to milliseconds for both the
                    // first due time and the period.
                    Timer = new Timer(OnTimer, null, Processor.WriteDBInterval*1000, Processor.WriteDBInterval*1000);
                    _writing = false;
                    Log.Trace("Init.Complete",
                        Processor.WriteDBInterval + "",
                        Processor.FinishedBatchFreshInterval + "",
                        Processor.UnfinishedBatchTimeLimit + "");
                }

                catch (Exception ex)
                {
                    Log.Error(ex, "Init.Error");
                    // Clearing Timer on failure lets the next request retry the whole setup.
                    if (Timer != null)
                    {
                        Timer.Dispose();
                        Timer = null;
                    }
                    throw ex;
                }
            }
        }

        public string Check(string login, string password)
        {
            // The login is lowercased and encrypted before it is logged. Failures come back as the
            // exception text instead of being thrown.
            Log.Trace("Check", CryptoManager.Crypt(login.ToLower()));
            try
            {
                Processor.Login(login, password);
            }
            catch (Exception e)
            {
                Log.Error(e, null);
                return e.Message;
            }
            return "OK";
        }

        private static void LogSend(string type, Session s)
        {
            Log.Trace(type, s.BatchGuid, s.ModuleName, Session2.GetId(s), StageDBQueue.GetHash(s) +  "", s.GetType().Name);
        }
    }
}
