/*
 * Keeps a database table and a static cache of batch class publish events. Each event maps a
 * publish guid to the fields published for each document class, along with its WFAOnBatchDelete
 * flag. Save turns an incoming Publish into a PublishEvent. It writes one row per field to
 * InsightData, replaces the batch class's module order when the publish is a Publish2100, and then
 * adds the event to the cache. Load rebuilds both the cache and the set of batch classes with the
 * WFAOnBatchDelete flag from the table. All static state is read and written under _lockFlag, and
 * the getters return null or false when nothing is cached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Data.Common;
using System.Web;
using System.Linq;
using log4net.Config;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DataBaseManager;
namespace PADService
{
    public class PublishDocumentClassField
    {
        /// <summary>
        /// Returns null if nothing is cached, the publish is unknown or the class has no fields;
        /// otherwise returns the cached set itself.
        /// </summary>
        public static HashSet<string> GetFieldList(Guid publishGuid, string documentClass)
        {
            lock (_lockFlag)
            {
                if (_published == null)
                    return null;
                PublishEvent x;
                if (!_published.TryGetValue(publishGuid, out x))
                    return null;
                HashSet<string> result;
                return x.Classes.TryGetValue(documentClass, out result) ? result : null;
            }
        }
        public static bool GetWFAOnBatchDelete(Guid publishGuid)
        {
            lock (_lockFlag)
            {
                if (_published == null)
                    return false;
                PublishEvent x;
                return _published.TryGetValue(publishGuid, out x) && x.WFAOnBatchDelete;
            }
        }
        /// <summary>
        /// Built only by Load, so an event added by Save shows up here only after the next Load.
        /// </summary>
        public static HashSet<string> GetWFAOnBatchDeleteBatchClasses()
        {
            lock (_lockFlag)
            {
                return _wfaOnBatchDeleteBatchClasses;
            }
        }
        class PublishEvent
        {
            public DateTime ReceivedTime;
            public Guid Guid;
            public string BatchClass;
            public bool WFAOnBatchDelete;
            public Dictionary<string, HashSet<string>> Classes = new Dictionary<string, HashSet<string>>();
            /// <summary>
            /// Load fills the fields directly through this constructor.
            /// </summary>
            public PublishEvent() { }
            public PublishEvent(Publish p, DateTime receivedTime)
            {
                ReceivedTime = receivedTime;
                Guid = p.Guid;
                BatchClass = p.BatchClass;
                var v2002 = p as Publish2002;
                WFAOnBatchDelete = v2002 != null && v2002.WFAOnBatchDelete;
                foreach (var dc in p.Classes)
                {
                    // Classes with no name or an empty field list are skipped.
                    if (dc.Fields == null || dc.Fields.Length == 0 || string.IsNullOrWhiteSpace(dc.Class))
                        continue;
                    var fields = dc.Fields;
                    bool hasNull = false, hasNotNull = false;
                    foreach (var f in fields)
                        if (string.IsNullOrWhiteSpace(f))
                            hasNull = true;
                        else
                            hasNotNull = true;
                    // A class whose fields are all blank is skipped; a mixed list keeps only the
                    // non-blank names, e.g. "", "Amount", " " gives {"Amount"}.
                    if (hasNull && !hasNotNull)
                        continue;
                    // Dictionary.Add throws if the same class name appears twice in one publish.
                    Classes.Add(dc.Class, new HashSet<string>(hasNull && hasNotNull ? fields.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray() : fields));
                }
            }
        }
        /// <summary>
        /// Keyed by publish guid; null while no event is known.
        /// </summary>
        private static Dictionary<Guid, PublishEvent> _published = null;
        private static HashSet<string> _wfaOnBatchDeleteBatchClasses = null;
        private static object _lockFlag = new object();
        private class PublishDocumentClassRecord
        {
            public Guid PublishGuid;
            public string BatchClassName;
            public string DocumentClass;
            public string Field;
            public bool WFAOnBatchDelete;
            public DateTime ReceivedTime;
        }
        private static InsightDataDB.Writer PublishDocumentClassFieldWriter = new InsightDataDB.Writer("PublishDocumentClassField", "PublishGuid");
        private class BCModuleOrderRecord
        {
            public string BatchClassName;
            public string ModuleName;
            public int ModuleOrder;
        }
        private static InsightDataDB.Writer BCModuleOrderWriter = new InsightDataDB.Writer("BCModuleOrder", "BatchClassName");
        public static void Save(Publish publish)
        {
            // A publish without classes is ignored.
            if (publish == null || publish.Classes == null || publish.Classes.Length == 0)
                return;
            var pdocclass = new PublishEvent(publish, DateTime.UtcNow);
            // Nothing is saved when every class was filtered out.
            if (pdocclass.Classes == null || pdocclass.Classes.Count == 0)
                return;
            lock (_lockFlag)
            {
                // Reloading first makes a guid already stored in the table count as a duplicate,
                // so each publish is written once.
                Load();
                if (_published != null && _published.ContainsKey(publish.Guid))
                    return;
                PublishDocumentClassFieldWriter.ClearBuffers();
                var v2002 = publish as Publish2002;
                // All rows of one publish share its ReceivedTime, which keeps them together when
                // Load sorts by time.
                foreach (var dc in pdocclass.Classes)
                    foreach (var field in dc.Value)
                        PublishDocumentClassFieldWriter.Buffer(new PublishDocumentClassRecord
                        {
                            PublishGuid = publish.Guid,
                            BatchClassName = publish.BatchClass,
                            DocumentClass = dc.Key,
                            Field = field,
                            WFAOnBatchDelete = v2002 != null && v2002.WFAOnBatchDelete,
                            ReceivedTime = pdocclass.ReceivedTime
                        });
                var v2100 = publish as Publish2100;
                if (v2100 != null)
                {
                    BCModuleOrderWriter.ClearBuffers();
                    // A delete for the batch class is buffered before the new rows, so the module
                    // order is replaced in one transaction.
                    BCModuleOrderWriter.BufferDelete(v2100.BatchClass);
                    // Orders are one-based in queue order; for example, queues Scan, Quality
                    // Control and Release get 1, 2 and 3.
                    int order = 1;
                    bool qcMet = false;
                    foreach (var queueName in v2100.Queues)
                    {
                        if (!qcMet && h.moduleNameIsQC(queueName))
                            qcMet = true;
                        BCModuleOrderWriter.Buffer(new BCModuleOrderRecord
                        {
                            BatchClassName = v2002.BatchClass,
                            ModuleName = queueName,
                            ModuleOrder = order++
                        });
                    }
                    // When no queue is a QC module, a "Quality Control" row with order -1 is
                    // added.
                    if (!qcMet)
                        BCModuleOrderWriter.Buffer(new BCModuleOrderRecord
                        {
                            BatchClassName = v2002.BatchClass,
                            ModuleName = "Quality Control",
                            ModuleOrder = -1
                        });
                    // The module order has its own transaction, so a failure here is logged and
                    // the field rows are still written.
                    try
                    {
                        using (var conn = sql.Connection("InsightData"))
                        using (var tr = sql.Transaction(conn))
                        {
                            BCModuleOrderWriter.Write(tr);
                            tr.Commit();
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Failed to save batch class module order info");
                    }
                }
                else
                    Log.Warning("Batch class was published by old WFA version");
                try
                {
                    using (var conn = sql.Connection("InsightData"))
                    using (var tr = sql.Transaction(conn))
                    {
                        PublishDocumentClassFieldWriter.Write(tr);
                        tr.Commit();
                        // The event is cached only after the commit; after a failed write it is
                        // missing from the cache, so a later Save of the same publish tries again.
                        if (_published == null)
                            _published = new Dictionary<Guid, PublishEvent>();
                        _published.Add(publish.Guid, pdocclass);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to save published batch class info");
                }
            }
        }
        private static Select _select = null;
        /// <summary>
        /// Rebuilds the cache from the table, grouping consecutive rows with the same publish guid
        /// and document class into one field set. The ordering by time, guid and class keeps those
        /// rows next to each other. On error it logs and keeps the previous cache.
        /// </summary>
        public static void Load()
        {
            try
            {
                lock (_lockFlag)
                {
                    if (_select == null)
                    {
                        _select = new Select("PublishDocumentClassField");
                        _select.Distinct = true;
                        _select.AddColumn("PublishGuid");
                        _select.AddColumn("BatchClassName");
                        _select.AddColumn("DocumentClass");
                        _select.AddColumn("Field");
                        _select.AddColumn("WFAOnBatchDelete");
                        _select.AddColumn("ReceivedTime");
                        _select.OrderItems.Add(new OrderByItem(6/*ReceivedTime*/));
                        _select.OrderItems.Add(new OrderByItem(1/*PublishGuid*/));
                        _select.OrderItems.Add(new OrderByItem(3/*DocumentClass*/));
                    }
                    var np = new Dictionary<Guid, PublishEvent>();
                    PublishEvent pEvt = null;
                    var batchClassToWFAOnBatchDelete = new Dictionary<string/*Batch Class Name*/, bool/*WFA on batch delete*/>();
                    var dt = sql.Table(_select, "InsightData");
                    Guid publishGuid = Guid.Empty;
                    string docClass = null;
                    HashSet<string> fields = null;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        var row = dt.Rows[i];
                        var pg = h.guid(row, 0);
                        var bClass = h.str(row, 1);
                        var dClass = h.str(row, 2);
                        var fld = h.str(row, 3);
                        var wfa = h.bit(row, 4);
                        var rTime = h.dt(row, 5);
                        // Usually runs once per row. After the last row it repeats with an empty
                        // guid and null values, which stores the pending class and event in np;
                        // the ++i then moves past the end so the loops stop.
                        while (true)
                        {
                            if (dClass != docClass || pg != publishGuid)
                            {
                                // Stores the fields gathered for the previous class before a new
                                // class or publish begins.
                                if (docClass != null)
                                    pEvt.Classes[docClass] = fields;
                                docClass = dClass;
                                fields = new HashSet<string>();
                            }
                            if (pg != publishGuid)
                            {
                                if (publishGuid != Guid.Empty)
                                    np[publishGuid] = pEvt;
                                if (pg != Guid.Empty)
                                {
                                    pEvt = new PublishEvent
                                    {
                                        Guid = pg,
                                        BatchClass = bClass,
                                        ReceivedTime = rTime,
                                        WFAOnBatchDelete = wfa
                                    };
                                    // Rows come sorted by ReceivedTime, so the newest publish of a
                                    // batch class sets its flag.
                                    batchClassToWFAOnBatchDelete[bClass] = wfa;
                                    publishGuid = pg;
                                }
                            }
                            // A row with no field still creates the class, with an empty set.
                            if (fld != null)
                                fields.Add(fld);
                            if (i != dt.Rows.Count - 1)
                                break;
                            pg = Guid.Empty;
                            bClass = dClass = fld = null;
                            ++i;
                        }
                    }
                    _published = np.Count > 0 ? np : null;
                    // Holds only batch classes whose latest publish had WFAOnBatchDelete set; it
                    // is empty rather than null when there are none.
                    _wfaOnBatchDeleteBatchClasses = new HashSet<string>(batchClassToWFAOnBatchDelete.Where(x => x.Value).Select(i => i.Key));
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to read published batch class info");
            }
        }
    }
}
