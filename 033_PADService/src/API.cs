/*
 * Serves batch information as a WCF service. Every operation first calls Init, which logs in
 * through Processor on each call and initialises external libraries once per process, guarded by
 * the static _initFlag. GetBatchInfo and GetExportedOrDeletedBatchInfo load a DataTable and copy
 * each row into a data-contract object by column position. When the table is null or has no rows,
 * they return a shared empty array. GetListenerInfo_NotUsedYet combines StageDBInstance records
 * with queue statistics from StageDBQueue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Runtime.Serialization;

namespace PADService
{
    /// <summary>
    /// Per-instance view built by GetListenerInfo_NotUsedYet: HashKeys holds the instance's turf
    /// string, and the queue counts and oldest time are filled by StageDBQueue.ReadStats.
    /// </summary>
    [Serializable, DataContract]
    public class ListenerInfo
    {
        [DataMember]
        public string Name;
        [DataMember]
        public string HashKeys;
        [DataMember]
        public DateTime? LastUpdateTime;
        [DataMember]
        public int Status;
        [DataMember]
        public int SessionQueue;
        [DataMember]
        public int BatchQueue;
        [DataMember]
        public DateTime OldestQueuedSessionTime;
    }

    [Serializable, DataContract]
    public class BatchInfo
    {
        [DataMember]
        public int ExternalBatchId;
        [DataMember]
        public string BatchGuid;
        [DataMember]
        public string BatchName;
        [DataMember]
        public string NextState;
        [DataMember]
        public string NextModule;
        /// <summary>
        /// Filled from an integer column and sent as decimal text, so a priority of 5 arrives as
        /// "5".
        /// </summary>
        [DataMember]
        public string Priority;
        [DataMember]
        public string SiteName;
        [DataMember]
        public int SiteID;
    }

    [Serializable, DataContract]
    public class ExportedOrDeletedBatchInfo
    {
        [DataMember]
        public string BatchName;
        [DataMember]
        public int ExternalBatchId;
        [DataMember]
        public string BatchGuid;
        [DataMember]
        public string BatchReferenceId;
        [DataMember]
        public string SiteName;
        [DataMember]
        public int SiteID;
        [DataMember]
        public string ModuleUniqueId;
        [DataMember]
        public string ModuleName;
        [DataMember]
        public string UserId;
        /// <summary>
        /// StartTime and EndTime hold a default DateTime when their source column is null.
        /// </summary>
        [DataMember]
        public DateTime StartTime;
        [DataMember]
        public DateTime EndTime;
    }

    /// <summary>
    /// The host must enable ASP.NET compatibility, or WCF refuses to activate this service.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    public class API : IAPI
    {
        public static void Init(string login, string password)
        {
            Processor.Login(login, password);
            // Login above runs on every call, but library initialisation runs only until the
            // static flag is first set, and nothing clears it.
            if (!API._initFlag)
            {
                Processor.InitExternalLibraries();
                API._initFlag = true;
            }
        }

        public ListenerInfo[] GetListenerInfo_NotUsedYet(string login, string password)
        {
            API.Init(login, password);
            IList<StageDBInstance.Info> infos = StageDBInstance.GetAll();
            List<ListenerInfo> all = new List<ListenerInfo>(infos.Count);
            // Shared hash-key map with one slot per hash key. The first loop fills it for every
            // instance, and only then does the second loop read statistics from it.
            string[] turf = new string[StageDBQueue.MaxHashKey];
            foreach (StageDBInstance.Info info in infos)
            {
                ListenerInfo listenerInfo = new ListenerInfo
                {
                    Name = info.Name,
                    HashKeys = info.Turf,
                    LastUpdateTime = info.LastRun,
                    Status = info.Status
                };
                StageDB.SetTurf(listenerInfo.Name, listenerInfo.HashKeys, turf);
                all.Add(listenerInfo);
            }
            foreach (ListenerInfo listenerInfo in all)
            {
                // Counts the queue rows whose HashKey index in turf maps to this listener's name,
                // once for Batch rows and once for Session rows.
                StageDBQueue.ReadStats<Batch>(turf, listenerInfo.Name, out listenerInfo.BatchQueue, out listenerInfo.OldestQueuedSessionTime);
                StageDBQueue.ReadStats<Session>(turf, listenerInfo.Name, out listenerInfo.SessionQueue, out listenerInfo.OldestQueuedSessionTime);
            }
            return all.ToArray();
        }

        public BatchInfo[] GetBatchInfo(string login, string password, int siteId, string siteName)
        {
            API.Init(login, password);
            DataTable table = InsightDataDBInstantQueue.Load(siteId, siteName);
            if (table == null || table.Rows.Count == 0)
            {
                return API._emptyBatchInfoArray;
            }
            List<BatchInfo> all = new List<BatchInfo>(table.Rows.Count);
            foreach (DataRow row in table.Rows)
            {
                // Fields are taken by ordinal, so the loaded table must supply id, guid, name,
                // next state, next module, priority, site name and site id in that order.
                all.Add(new BatchInfo
                {
                    ExternalBatchId = h.i32(row, 0),
                    BatchGuid = h.str(row, 1),
                    BatchName = h.str(row, 2),
                    NextState = h.str(row, 3),
                    NextModule = h.str(row, 4),
                    Priority = h.i32(row, 5).ToString(),
                    SiteName = h.str(row, 6),
                    SiteID = h.i32(row, 7)
                });
            }
            return all.ToArray();
        }

        public ExportedOrDeletedBatchInfo[] GetExportedOrDeletedBatchInfo(string login, string password, string[] batchGuids)
        {
            API.Init(login, password);
            int limit = int.MaxValue;
            // The cutoff is UTC now minus Processor.UnfinishedBatchTimeLimit seconds, so a limit
            // of 600 gives ten minutes before the call. The largest int is passed as the limit.
            DataTable exportedOrDeletedBatches = GaltarixCaptureDB.GetFinished(limit, DateTime.UtcNow.AddSeconds(-Processor.UnfinishedBatchTimeLimit), new DateTime(), true, batchGuids);
            if (exportedOrDeletedBatches == null || exportedOrDeletedBatches.Rows.Count == 0)
            {
                return API._emptyExportedOrDeletedBatchInfoArray;
            }
            List<ExportedOrDeletedBatchInfo> all = new List<ExportedOrDeletedBatchInfo>(exportedOrDeletedBatches.Rows.Count);
            foreach (DataRow row in exportedOrDeletedBatches.Rows)
            {
                // Columns 0 to 9 are read by ordinal. Column 10 (BatchGuid) is read only when the
                // table has more than ten columns and is null otherwise.
                all.Add(new ExportedOrDeletedBatchInfo
                {
                    ExternalBatchId = h.i32(row, 0),
                    StartTime = ((h.d(row, 1) != null) ? h.d(row, 1).Value : new DateTime()),
                    EndTime = ((h.d(row, 2) != null) ? h.d(row, 2).Value : new DateTime()),
                    UserId = h.str(row, 3),
                    ModuleUniqueId = h.str(row, 4),
                    ModuleName = h.str(row, 5),
                    SiteName = h.str(row, 6),
                    SiteID = h.i32(row, 7),
                    BatchReferenceId = h.str(row, 8),
                    BatchName = h.str(row, 9),
                    BatchGuid = ((exportedOrDeletedBatches.Columns.Count > 10) ? h.str(row, 10) : null)
                });
            }
            return all.ToArray();
        }

        /// <summary>
        /// Shared by all service instances and calls. Init sets it after the first library
        /// initialisation.
        /// </summary>
        public static bool _initFlag = false;
        /// <summary>
        /// Zero-length arrays reused for every empty result, so no new array is allocated per call.
        /// </summary>
        public static ExportedOrDeletedBatchInfo[] _emptyExportedOrDeletedBatchInfoArray = new ExportedOrDeletedBatchInfo[0];
        public static BatchInfo[] _emptyBatchInfoArray = new BatchInfo[0];
    }
}
