/*
 * Polls each configured license server on a background timer and stores what it reports as
 * station-license and volume-license records. Start loads existing records and creates the timer
 * once. On each tick, OnTimer calls PollingLicense for every server in Processor.LicServers, which
 * fetches a LicServerState through GetServerState and turns each reported license into zero or
 * more records appended to two shared lists. Station records are saved on every tick that yields
 * any, while volume records are saved at most once per volume polling interval. A static lock and
 * the _writing flag keep ticks from overlapping with each other or with startup.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using ACLicInf;
using Installer.Controls;
using Galtarix.SAL.Client;
using Galtarix.SAL.Client.Constants;
using Galtarix.SAL.Inf;


namespace PADService
{
    public class LicensePolling
    {
        #region CONSTANTS
        /// <summary>
        /// Placeholder date stored in ExpirationDate or RenewalDate of a volume record when that
        /// date does not apply, such as the expiration of a periodic volume or the renewal of a
        /// non-periodic one.
        /// </summary>
        public static readonly DateTime m_sNullDate = new DateTime(1899,12,30,0,0,0);
        /// <summary>
        /// Sentinel for an unlimited periodic volume: when PeriodicVolumeMax equals this value,
        /// both Remaining and FullCount are stored as this value instead of being computed.
        /// </summary>
        private const long c_lUnlimited = 2000000000L;
        #endregion CONSTANTS

        #region DATA MEMBERS
        /// <summary>
        /// Lock shared by Start and OnTimer; _writing is only set to true while this lock is held.
        /// </summary>
        static object _syncFlag = new object();
        /// <summary>
        /// True while startup loading or a poll is running; OnTimer returns at once when it sees it
        /// set, so a tick that arrives during a long poll is dropped rather than queued.
        /// </summary>
        static bool _writing = false;

        /// <summary>
        /// Earliest local time at which volume records may be saved again; starting at MinValue
        /// lets the first poll that finds volume licenses save them immediately.
        /// </summary>
        static DateTime _nextUpdateVolLicTime = DateTime.MinValue;

        /// <summary>
        /// Non-null once Start has succeeded; its presence is what makes later Start calls return
        /// without doing anything.
        /// </summary>
        static Timer Timer;
        #endregion DATA MEMBERS


        #region PUBLIC
        /// <summary>
        /// Checks Timer outside and again inside the lock, so concurrent callers create only one
        /// timer. Existing records are loaded before the timer exists, and the first tick comes two
        /// seconds after creation. On any exception the error is logged and a timer already created
        /// is disposed and cleared, so a later Start does not return early and can try again.
        /// </summary>
        public static void Start()
        {
            try
            {
                if (null != Timer)
                {
                    return;
                }
                lock (_syncFlag)
                {
                    if (null != Timer)
                    {
                        return;
                    }
                    // Set while loading and creating the timer so that OnTimer's unlocked check
                    // sees the poller as busy.
                    _writing = true;
                    // Load existed records during startup. Avoid existed records sent repeatedly 
                    InsightDataDBLicense.Load();

                    // Create an event that fires after two seconds and thereafter at the station polling interval
                    Timer = new Timer(OnTimer, null, 2000, Processor.StationPollingIntervalSeconds * 1000);
                    _writing = false;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "LicensePolling.Start");
                // Only a timer that was actually created needs disposing; if the failure came
                // earlier, Timer is still null.
                if (null != Timer)
                {
                    Timer.Dispose();
                    Timer = null;
                }
            }
        }

        /// <summary>
        /// Kind of a volume record, stored as its integer value: Periodically (1) for volumes that
        /// renew every period, OTUExpirable (2) for volume stores with an expiration date,
        /// OTUNotExpirable (3) for the non-expirable volume total.
        /// </summary>
        public enum VolumeLicenseType
        {
            Periodically = 1,
            OTUExpirable,
            OTUNotExpirable
        }

        /// <summary>
        /// Timer callback, run on a thread-pool thread every station polling interval; only the
        /// main instance polls. Each server is polled inside its own try, so one unreachable server
        /// is logged and skipped without losing the records gathered from the others. Records a
        /// server appended before it threw stay in the lists and are saved too.
        /// </summary>
        private static void OnTimer(object state)
        {
            if( StageDB.IsMainInstance == false )
            {
                return;
            }

            // Quick check without the lock so a busy poller does not make timer threads queue on
            // the lock; it is repeated under the lock because the flag can change in between.
            if (_writing)
            {
                return;
            }

            lock (_syncFlag)
            {
                if (_writing)
                {
                    return;
                }
                _writing = true;
                try
                {
                    // New lists each tick; PollingLicense appends to them for every server, so
                    // after the loop they hold all servers' records for this poll.
                    List<StationLicense> stationLicenses = new List<StationLicense>();
                    List<VolumeLicense> volumeLicenses = new List<VolumeLicense>();

                    // Read license status from all License servers
                    foreach (LicServerInfo lsi in Processor.LicServers)
                    {
                        try
                        {
                            PollingLicense(lsi.ServerName, lsi.Port, stationLicenses, volumeLicenses);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "LicensePolling.OnTimer");
                        }
                    }

                    // Write station licenses to into database
                    if (stationLicenses.Count > 0)
                        InsightDataDBLicense.Save(stationLicenses);

                    // Write volume licenses to into database
                    if (volumeLicenses.Count > 0 && _nextUpdateVolLicTime.CompareTo(DateTime.Now) < 0)
                    {
                        // Volume data is gathered on every tick but written only once the deadline
                        // has passed. For example, with a 60-second station interval and a
                        // 300-second volume interval, roughly one tick in five saves its volumes
                        // and the others discard them.
                        InsightDataDBLicense.Save(volumeLicenses);
                        // Advanced only after the save returns, so a save that throws leaves the
                        // deadline in the past and the next tick tries again.
                        _nextUpdateVolLicTime = DateTime.Now.AddSeconds(Processor.VolumePollingIntervalSeconds);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "LicensePolling.OnTimer");
                }
                // Cleared after the catch, so an exception during the poll or the save does not
                // leave later ticks skipping forever.
                _writing = false;
            }
        }

        /// <summary>
        /// Converts one server's state into records appended to the caller's lists. GetServerState
        /// never throws; it reports a failed query in ThreadConnectionException and passes back
        /// GetServerInfo's exception in ThreadBackgroundException. This method rethrows either one
        /// so OnTimer logs it and moves on. All records from one call share the same UTC poll time.
        /// Licenses split into volume licenses, system licenses (which produce nothing) and all
        /// others, which become station records.
        /// </summary>
        private static void PollingLicense(string strServerName, int nPort, List<StationLicense> stationLicenses, List<VolumeLicense> volumeLicenses)
        {
            LicServerState serverState = GetServerState(strServerName, nPort);
            DateTime polldate = DateTime.UtcNow;     // get Now in zulu

            if (null != serverState.ThreadConnectionException)
            {
                //Connection failure message has been logged
                throw serverState.ThreadConnectionException;
            }
            if (null != serverState.ThreadBackgroundException)
            {
                throw serverState.ThreadBackgroundException;
            }

            string productCode = serverState.ProductCode;
            string productDisplayNumber = serverState.DisplayProductSerialNumber;
            bool hasSoftwareLicense = serverState.HasSoftwareLicense;

            // Gather Licnes Data
            int licensCount = serverState.LicenseCount;
            // LicenseCount is taken from the same list stored in ClientInfo, so indexing
            // ClientInfo up to it stays in range; after a failed query it is 0, but that case has
            // already thrown above.
            for (int i = 0; i < licensCount; i++)
            {
                SALicClientInfo cInfo = serverState.ClientInfo[i];

                if( cInfo.IsVolumeLicense() )
                {
                    // A volume license with ID 103 produces no volume records.
                    if (cInfo.ID != 103)
                    {
                        // A PeriodicVolumeTime of -1 skips the periodic record; the absolute
                        // volumes below are still checked.
                        if ((int)cInfo.PeriodicVolumeTime != -1)
                        {
                            // Renewal is one period after PeriodStart. AddMonths clamps to the end
                            // of a shorter month, so a start on the 31st followed by a 30-day
                            // month renews on the 30th. A period that is neither Month nor Year
                            // leaves the renewal at PeriodStart itself.
                            DateTime renewalDate = cInfo.PeriodStart;
                            switch (cInfo.PeriodicVolumeTime)
                            {
                                case SALicClientInfo.LicensePeriods.Month:
                                    renewalDate = renewalDate.AddMonths(1);
                                    break;
                                case SALicClientInfo.LicensePeriods.Year:
                                    renewalDate = renewalDate.AddYears(1);
                                    break;
                            }
                            long max = cInfo.PeriodicVolumeMax;
                            // Example: max 500 with 120 used gives Remaining 380 and FullCount
                            // 500, while a max equal to c_lUnlimited stores 2000000000 for both
                            // whatever has been used.
                            bool bUnlimited = max == c_lUnlimited;
                            VolumeLicense vl = new VolumeLicense()
                            {
                                ID = cInfo.ID,
                                LicenseName = cInfo.Name,
                                SerialNumber = productDisplayNumber,
                                ServerName = strServerName,
                                ReceivedDate = polldate,
                                Remaining = (bUnlimited ? c_lUnlimited : max - cInfo.PeriodicVolumeCurrent),
                                FullCount = (bUnlimited ? c_lUnlimited : max),
                                ExpirationDate = m_sNullDate,
                                RenewalDate = renewalDate,
                                LicensePeriods = (int)cInfo.PeriodicVolumeTime,
                                VolumeLicenseType = (int)VolumeLicenseType.Periodically
                            };
                            volumeLicenses.Add(vl);
                        }
                        // A negative AbsoluteVolumeMax skips both kinds of absolute record.
                        // Inside, the non-expirable total yields one record only when its maximum
                        // is above zero, with Remaining as max minus current, e.g. 1000 − 250 =
                        // 750.
                        if (cInfo.AbsoluteVolumeMax >= 0)
                        {
                            // Non-EOL
                            if (cInfo.NonExpirableAbsoluteVolumeMax > 0)
                            {
                                VolumeLicense vl = new VolumeLicense()
                                {
                                    ID = cInfo.ID,
                                    LicenseName = cInfo.Name,
                                    SerialNumber = productDisplayNumber,
                                    ServerName = strServerName,
                                    ReceivedDate = polldate,
                                    Remaining = cInfo.NonExpirableAbsoluteVolumeMax - cInfo.NonExpirableAbsoluteVolumeCurrent,
                                    FullCount = cInfo.NonExpirableAbsoluteVolumeMax,
                                    ExpirationDate = m_sNullDate,
                                    RenewalDate = m_sNullDate,
                                    LicensePeriods = -1,
                                    VolumeLicenseType = (int)VolumeLicenseType.OTUNotExpirable
                                };

                                volumeLicenses.Add(vl);
                            }

                            // EOL
                            foreach (SALicClientExpirableVolume volStore in cInfo.ExpirableVolumes)
                            {
                                // Each expirable volume store becomes its own record with that
                                // store's expiration, so a license with three stores adds three
                                // records.
                                VolumeLicense vl = new VolumeLicense()
                                {
                                    ID = cInfo.ID,
                                    LicenseName = cInfo.Name,
                                    SerialNumber = productDisplayNumber,
                                    ServerName = strServerName,
                                    ReceivedDate = polldate,
                                    Remaining = volStore.VolumeMax - volStore.VolumeCurrent,
                                    FullCount = volStore.VolumeMax,
                                    ExpirationDate = volStore.Expires,
                                    RenewalDate = m_sNullDate,
                                    LicensePeriods = -1,
                                    VolumeLicenseType = (int)VolumeLicenseType.OTUExpirable
                                };
                                volumeLicenses.Add(vl);
                            }
                        }
                    } // else bypass OTU scan

                }
                else if (cInfo.IsSystemLicense())
                {
                    // System licenses yield no record.
                    continue;
                }
                else
                {
                    // Station feature: a negative FeatureCountMax leaves Available at -1;
                    // otherwise Available is max minus in use, e.g. 10 − 4 = 6.
                    long maximum = cInfo.FeatureCountMax;
                    long avaliable = -1;
                    if (maximum >= 0)
                        avaliable = maximum - cInfo.FeatureCountCurrent;

                    // When reserve features exist, one record is added per reserve feature, each
                    // taking Available from that reserve's own count instead of the feature-level
                    // figure above (maximum 10 with a reserve using 3 gives 7).
                    if (cInfo.ReserveFeatures.Count > 0)
                    {
                        foreach (SALicClientReserveFeature reserv in cInfo.ReserveFeatures)
                        {
                            // Station records take ServerName from serverState, which is the name
                            // the connection reports, whereas volume records use the name passed
                            // in.
                            StationLicense stationLicense = new StationLicense()
                            {
                                ID = cInfo.ID,
                                LicenseName = cInfo.Name,
                                SerialNumber = productDisplayNumber,
                                ServerName = serverState.ServerName,
                                ReceivedDate = polldate,
                                Available = maximum - reserv.FeatureCountCurrent,
                                Maximum = maximum
                            };
                            stationLicenses.Add(stationLicense);
                        }
                    }
                    else
                    {
                        StationLicense stationLicense = new StationLicense()
                        {
                            ID = cInfo.ID,
                            LicenseName = cInfo.Name,
                            SerialNumber = productDisplayNumber,
                            ServerName = serverState.ServerName,
                            ReceivedDate = polldate,
                            Available = avaliable,
                            Maximum = maximum
                        };
                        stationLicenses.Add(stationLicense);
                    }
                }
            }
        }

        /// <summary>
        /// Snapshot of one server, filled by GetServerState. When the query fails,
        /// ThreadConnectionException is set and any field not reached before the failure keeps the
        /// initial value shown here: empty strings and arrays, an empty ClientInfo, a LicenseCount
        /// of 0 and a null ConnectedStationLicenses.
        /// </summary>
        public class LicServerState
        {
            public string RealDisplayProductSerialNumber = string.Empty;
            public string DisplayProductSerialNumber = string.Empty;

            public int LicenseCount;
            public int Version;
            public string ExpireSoonWarning = string.Empty;
            public string ServerName = string.Empty;
            public string ServerPort = string.Empty;
            public string ServerBootGuid = string.Empty;

            public List<SALicClientInfo> ClientInfo = new List<SALicClientInfo>();

            public long ProductSerialNumber;
            public string ProductCode = string.Empty;

            public string[] Hosts = new string[] { };
            public string[] MachineIDs = new string[] { };

            public bool HasSoftwareLicense;
            public IConnectedStationLicense[] ConnectedStationLicenses;
            public int LastUnlockCode;

            public Exception ThreadConnectionException;
            public Exception ThreadBackgroundException;
        };

        /// <summary>
        /// Queries one license server and never throws: any exception is logged with an error
        /// number and stored in ThreadConnectionException for the caller to act on. The using block
        /// disposes the connection whether or not the query succeeds. The steps run in a set order:
        /// load or seed the saved server list, point the connection at this server, Init, then
        /// query.
        /// </summary>
        public static LicServerState GetServerState(string strServerName, int nPort)
        {
            LicServerState serverState = new LicServerState();
            try
            {
                using (SALicClientConnection conn = new SALicClientConnection())
                {
                    conn.Retry = false;
                    SALicServerInfo serverInfo = new SALicServerInfo(strServerName, nPort);
                    SALicServerInfoArray serverInfoList = conn.LoadServerInfoList();
                    // The substitute list is empty, so the count check below seeds it with this
                    // server.
                    if (null == serverInfoList)
                    {
                        // We should never be here since LoadServerInfoList wasn't designed to return
                        // null, but some hide SALicClientException within. Added null check for safety.
                        serverInfoList = new SALicServerInfoArray(30, 300, false);
                    }

                    // The saved list is only written when it was empty; an existing list is left
                    // as is, and SetExplicitServerInfo below still points this connection at the
                    // requested server.
                    if (serverInfoList.Count == 0)
                    {
                        serverInfoList.Add(serverInfo);
                        conn.SaveServerInfoList(serverInfoList);
                    }

                    conn.SetExplicitServerInfo(serverInfo);

                    SALicClientOptions options = new SALicClientOptions();
                    options.DebugName = GetModuleID();

                    conn.Init(options);

                    serverState.HasSoftwareLicense = conn.HasLicense(515);

                    ServerData<DateTime> DateData;
                    ServerData<int> iData;
                    ServerData<Boolean> bData;
                    ServerData<int> lData;
                    ServerData<string> sData;
                    ServerData<string> RealDisplayPSNData;
                    ServerData<string> DisplayPSNData;
                    ServerData<string> ActivationCodeData;
                    ServerData<int> UnlockData;
                    ServerData<List<SALicClientInfo>> ByteArData;
                    ServerData<Dictionary<int, string>> APPIDData;
                    System.Exception ThreadBackgroundException;
                    ServerData<string> ExpireSoonWarning;
                    ServerData<int> LastUnlockETA;
                    ServerData<List<string>> ThreadMachineIDs;

                    // Only some outputs are copied into the state; ThreadBackgroundException is
                    // handed on for PollingLicense to rethrow.
                    conn.GetServerInfo(out DateData, out iData, 
                        out bData, out lData, out sData, 
                        out RealDisplayPSNData, out DisplayPSNData, out ActivationCodeData, 
                        out LastUnlockETA, out ByteArData, out APPIDData, out ThreadBackgroundException, 
                        out ExpireSoonWarning, out UnlockData, out ThreadMachineIDs);

                    serverState.ExpireSoonWarning = ExpireSoonWarning.Data;
                    serverState.Version = iData.Data;
                    // LicenseCount and ClientInfo come from the same list, so they agree.
                    serverState.LicenseCount = ByteArData.Data.Count;
                    serverState.ProductSerialNumber = lData.Data;
                    serverState.DisplayProductSerialNumber = sData.Data;
                    serverState.ProductCode = ActivationCodeData.Data;
                    serverState.RealDisplayProductSerialNumber = RealDisplayPSNData.Data;
                    serverState.LastUnlockCode = UnlockData.Data;
                    serverState.ClientInfo = ByteArData.Data;
                    // Hosts is filled from the machine-ID list that GetServerInfo returns.
                    serverState.Hosts = ThreadMachineIDs.Data.ToArray();
                    serverState.ServerName = conn.ServerName;
                    serverState.ThreadBackgroundException = ThreadBackgroundException;
                    serverState.ConnectedStationLicenses = conn.GetConnectedStations();
                }
            }
            catch (Exception ex)
            {
                // Default number for any failure. Only a SALicClientException whose code is
                // something other than NotConnected switches to FailedToConnectLicServer; a client
                // exception carrying NotConnected keeps this default.
                int errorCode = (int)Constants.SALicErrorCodes.kSALicErrFailedToHandleRequestFromAClient;

                if (ex is SALicClientException && ((SALicClientException)ex).Error != (int)Constants.SALicErrorCodes.kSALicErrNotConnected)
                {
                    errorCode = (int)Constants.SALicErrorCodes.kSALicErrFailedToConnectLicServer;
                }

                // An SAException keeps its own message; any other exception is wrapped in a new
                // SAException with this module's ID and the chosen code, so the logged text
                // carries an error number.
                string errMsg = ex is SAException ? ((SAException)ex).Message : new SAException(GetModuleID(), errorCode, ex.Message, null, ex).MessageWithNumber;

                Log.Error(ex, "PADService.LicensePolling.GetServerState: " + errMsg);

                // Stored rather than thrown; PollingLicense rethrows it.
                serverState.ThreadConnectionException = ex;
            }

            return serverState;
        }

        /// <summary>
        /// Compares an integer read back from a record's VolumeLicenseType with the enum value: 1
        /// is true, 2 and 3 are false.
        /// </summary>
        public static bool IsPeriodically(int type)
        {
            return (type == (int)VolumeLicenseType.Periodically);
        }

        /// <summary>
        /// 2 is true, 1 and 3 are false.
        /// </summary>
        public static bool IsOTUExpirable(int type)
        {
            return (type == (int)VolumeLicenseType.OTUExpirable);
        }

        /// <summary>
        /// Fixed module ID, used as the connection's DebugName and in wrapped error messages.
        /// </summary>
        private static string GetModuleID()
        {
            return "RALNETOR_Listener";
        }
        #endregion PUBLIC
    }
}
