/*
 * Reads the workflow, function and statistics tables through cached Select objects and turns the
 * results into lookups and batch completions for the batch queue. Each query is built once on
 * first use, kept in a static field and rerun on each later call. Values such as time windows and
 * class lists are rewritten in place on each call. Load fills the module-to-function map that
 * IsAutomatic and IsValidation read. FinishBatches calls GetFinished to match unfinalized batches
 * in Processor.BatchQueue against stats rows and finish them, then may import batches that were
 * created and deleted during scanning. All state is static and shared, and GetFinished must build
 * its query before GetCreatedAndDeletedInScan runs, because that query reads the class list
 * GetFinished creates.
 */
using IxbeDor.Insight.DBCore.SQLLayer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PADService
{
    public class GaltarixCaptureDB
    {
        #region Public Variables
        /// <summary>
        /// One open module launch as read by GetNewModuleOperatorData. Two entries count as the
        /// same when ModuleName, Operator, SiteID, StationId and StartTime all match, so SiteName
        /// and UserName play no part in that test.
        /// </summary>
        public class ModuleOperator
        {
            public string ModuleName;
            public string Operator;
            public string SiteName;
            public string UserName;
            public string StationId;
            public int SiteID;
            public DateTime StartTime;
        }
        #endregion

        #region Private Constant Variables
        /// <summary>
        /// Shared Int32 zero used in several WHERE clauses for the orphaned, deleted, workflow
        /// agent and published definition flags.
        /// </summary>
        private static readonly SQLConstant _zero = new SQLConstant(DbType.Int32, 0);
        /// <summary>
        /// Used by ImportBatchesCreatedAndDeletedInScan to move its window start back one day: 24 *
        /// 60 * 60 = 86400 seconds.
        /// </summary>
        private const int SecondsPerDay = 24 * 60 * 60;
        #endregion

        #region Private Variables
        /// <summary>
        /// Each Select here stays null until its method first runs, then is built once and reused
        /// on every later call.
        /// </summary>
        private static Select _classSelect = null;
        private static Select _moduleSelect = null;
        private static Select _operatorSelect = null;
        private static Select _functionSelect = null;
        private static Select _orderSelect = null;
        /// <summary>
        /// Maps a module unique id to the functions Load found for it. Load never clears it, so
        /// entries only grow across calls.
        /// </summary>
        private static Dictionary<string, List<string>> _functions = new Dictionary<string, List<string>>();
        private static Dictionary<string, int> _orders = new Dictionary<string, int>();

        /// <summary>
        /// Set to the caller's list on the first GetNewModuleOrder call and replaced whenever that
        /// call adds modules.
        /// </summary>
        private static List<string> _currentModuleOrder = null;
        /// <summary>
        /// The last set of open module launches returned by GetNewModuleOperatorData, kept as the
        /// baseline for telling whether a new read differs.
        /// </summary>
        private static List<ModuleOperator> _currentModuleOperatorData = new List<ModuleOperator>();

        /// <summary>
        /// Start of the next scan-import window. DateTime.MinValue marks that no import has run
        /// yet.
        /// </summary>
        private static DateTime _batchesCreatedAndDeletedInScanFrom = DateTime.MinValue;
        #endregion

        #region Constant keys for finished batch queries
        /// <summary>
        /// Column positions in the rows of both the finished query and the
        /// created-and-deleted-in-scan query; they hold only while columns are added in this order.
        /// In the guid form of the finished query, positions 9 and 10 hold an empty constant and
        /// the guid, not a reference id and a batch name.
        /// </summary>
        private const int ExternalBatchIdKey = 0;
        private const int StartDateTimeKey = 1;
        private const int EndDateTimeKey = 2;
        private const int UserIdKey = 3;
        private const int ModuleUniqueIdKey = 4;
        private const int ModuleNameKey = 5;
        private const int SiteNameKey = 6;
        private const int SiteIdKey = 7;
        private const int StationIdKey = 8;
        private const int BatchReferenceIdKey = 9;
        private const int BatchNameKey = 10;
        private const int BatchGuidKey = 11;
        #endregion

        #region Finished batch data
        /// <summary>
        /// Set once when the finished query is built. It is true only when both STATSBATCHMODULE
        /// and STATSBATCH have a batch guid column. It picks the query form and gates the scan
        /// import in FinishBatches.
        /// </summary>
        private static bool _batchGuidColumnExistsInStatsTables = false;
        private static Select _finishedQuery = null;
        private static Select _createdAndDeletedInScanQuery = null;
        private static SQLColumn _finishedQueryBatchGuid = null;
        private static SQLColumn _finishedQueryExternalBatchId = null;
        private static SQLParameter _finishedQueryFrom = null;
        private static SQLParameter _createdAndDeletedInScanQueryFrom = null;
        /// <summary>
        /// Created together with the finished query and filled by GetCreatedAndDeletedInScan with
        /// the batch classes to import. That method's query reads it through its IN clause.
        /// </summary>
        private static SQLList _nonWFAOnBatchDeleteQueryBatchClasses = null;
        /// <summary>
        /// Column position of the lookup key in the finished result: 0 when rows are matched by
        /// external batch id, and the guid column's position (11) when matched by guid. It is -1
        /// until the query is built.
        /// </summary>
        private static int _finishedQueryKey = -1;
        /// <summary>
        /// Positions of the extra columns in the created-and-deleted-in-scan query. They are set as
        /// those columns are appended after the twelve shared ones, so they become 12 to 15.
        /// </summary>
        private static int _batchClassKey = -1;
        private static int _pagesScannedKey = -1;
        private static int _documentsCreatedKey = -1;
        private static int _priorityKey = -1;
        #endregion

        #region Public methods
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public static void Load()
        {
            if (_functionSelect == null)
            {
                // Query of process unique id and function name for processes with a published
                // batch definition id of 0 whose replaced function is Form Identification,
                // Automatic Index or Validation.
                _functionSelect = new Select(PROCESSES.TABLE);

                var from = _functionSelect.From;
                var join = new SQLTable(PROCESSREPLACES.TABLE);
                var function = new SQLTable(FUNCTIONS.TABLE);
                var functionName = new SQLColumn(function, FUNCTIONS.FIELD_NAME);

                // The first join links each process to its replacement rows; the second keeps only
                // the three named functions.
                _functionSelect.JoinedTables.Add(new Join(
                    EJoinType.Inner, join,
                        new SQLMathExpression(
                            new SQLColumn(from, PROCESSES.FIELD_PROCESSID),
                            SQLOperator.Equal,
                            new SQLColumn(join, PROCESSREPLACES.FIELD_PROCESSID),
                            SQLOperator.And,
                            new SQLColumn(from, PROCESSES.FIELD_PUBLISHEDBATCHDEFID),
                            SQLOperator.Equal,
                            new SQLConstant(DbType.Int32, 0))
                ));

                _functionSelect.JoinedTables.Add(new Join(
                    EJoinType.Inner, function,
                        new SQLMathExpression(
                            new SQLColumn(join, PROCESSREPLACES.FIELD_FUNCTIONID),
                            SQLOperator.Equal,
                            new SQLColumn(function, FUNCTIONS.FIELD_FUNCTIONID),
                            SQLOperator.And,
                            functionName,
                            SQLOperator.In,
                            new SQLList(new List<string> {"Form Identification", "Automatic Index", "Validation"}))
                ));
                _functionSelect.AddColumn(PROCESSES.FIELD_UNIQUEID);
                _functionSelect.AddColumn(functionName);

            }

            // A module's first row always creates its list with that function. Later rows add a
            // function only when h.v accepts it and it is not listed yet.
            var functionData = sql.Multi(_functionSelect, "KC");

            foreach (DataRow row in functionData.Rows)
            {
                var module = h.str(row, 0);
                var function = h.str(row, 1);
                List<string> l;
                if (!_functions.TryGetValue(module, out l))
                {
                    _functions.Add(module, new List<string> {function});
                }
                else if (h.v(function) && !l.Contains(function))
                {
                    l.Add(function);
                }
            }
        }

        /// <summary>
        /// A module counts as automatic when it is one of the hard-coded modules, or when Load
        /// recorded Automatic Index or Form Identification for it. Before Load runs, only the
        /// hard-coded list can match.
        /// </summary>
        public static bool IsAutomatic(Session s)
        {
            var name = s.ModuleUniqueId;
            if ((name == "LCI.Mailroom") || (name == "LCI.MailroomInst2") || h.moduleEqual(name, "kfxpdf.exe") ||
                h.moduleEqual(name, "fp.exe") || (name == "Galtarix.CMSplit.Sample") || h.moduleEqual(name, "ocr.exe"))
            {
                return true;
            }

            List<string> l;
            return _functions.TryGetValue(s.ModuleUniqueId, out l) && (l.Contains("Automatic Index") || l.Contains("Form Identification"));
        }

        /// <summary>
        /// True only when Load recorded the Validation function for the session's module.
        /// </summary>
        public static bool IsValidation(Session s)
        {
            List<string> l;
            return _functions.TryGetValue(s.ModuleUniqueId, out l) && l.Contains("Validation");
        }

        /// <summary>
        /// Linear scan used both to drop duplicates and to compare snapshots. It matches on module,
        /// operator, site id, station and start time.
        /// </summary>
        private static bool Contains(List<ModuleOperator> mm, ModuleOperator m)
        {
            foreach (var mn in mm)
            {
                if ((m.ModuleName == mn.ModuleName) && (m.Operator == mn.Operator) && (m.SiteID == mn.SiteID) && (m.StationId == mn.StationId) && (m.StartTime == mn.StartTime))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the full current list of open module launches when it differs from the previous
        /// call's list, and stores it as the new baseline. Returns null when nothing changed.
        /// </summary>
        public static List<ModuleOperator> GetNewModuleOperatorData()
        {
            if (_moduleSelect == null)
            {
                _moduleSelect = new Select(STATSMODULELAUNCH.TABLE);
                _moduleSelect.Distinct = true;

                var from = _moduleSelect.From;

                _moduleSelect.AddColumn(new SQLColumn(from, STATSMODULELAUNCH.FIELD_MODULENAME));
                _moduleSelect.AddColumn(new SQLColumn(from, STATSMODULELAUNCH.FIELD_USERID));
                _moduleSelect.AddColumn(new SQLColumn(from, STATSMODULELAUNCH.FIELD_SITEID));
                _moduleSelect.AddColumn(new SQLColumn(from, STATSMODULELAUNCH.FIELD_SITENAME));
                _moduleSelect.AddColumn(new SQLColumn(from, STATSMODULELAUNCH.FIELD_USERNAME));
                _moduleSelect.AddColumn(new SQLColumn(from, STATSMODULELAUNCH.FIELD_STATIONID));
                _moduleSelect.AddColumn(new SQLColumn(from, STATSMODULELAUNCH.FIELD_STARTDATETIME));

                // Open launches only: no end time recorded and not flagged as orphaned.
                _moduleSelect.Where =
                    new SQLMathExpression(
                        new SQLColumn(from, STATSMODULELAUNCH.FIELD_ENDDATETIME),
                        SQLOperator.IsNull,
                        SQLOperator.And,
                        new SQLColumn(from, STATSMODULELAUNCH.FIELD_ORPHANED),
                        SQLOperator.Equal, _zero);
            }

            // Rebuilt on every call. The previous count is only a capacity hint.
            var moduleOperatorData = new List<ModuleOperator>(_currentModuleOperatorData.Count);

            foreach (DataRow row in sql.Multi(_moduleSelect, "StatsKC").Rows)
            {
                var session = new ModuleOperator
                {
                    ModuleName = h.str(row, 0),
                    Operator = h.str(row, 1),
                    SiteID = h.i32(row, 2),
                    SiteName = h.str(row, 3),
                    UserName = h.str(row, 4),
                    StationId = h.str(row, 5),
                    StartTime = h.dt(row, 6)
                };

                // DISTINCT still lets through rows that differ only in site name or user name.
                // This check keeps the first of those read.
                if (!Contains(moduleOperatorData, session))
                {
                    moduleOperatorData.Add(session);
                }
            }

            // A different count means a change with no further checks. For example, 3 entries
            // before and 4 now returns the new list at once.
            if (moduleOperatorData.Count != _currentModuleOperatorData.Count)
            {
                return _currentModuleOperatorData = moduleOperatorData;
            }

            // With equal counts, any entry missing from the previous list signals a change. Both
            // lists are free of duplicates, so equal counts with every entry present means the
            // sets match.
            foreach (var mod in moduleOperatorData)
            {
                if (!Contains(_currentModuleOperatorData, mod))
                {
                    return _currentModuleOperatorData = moduleOperatorData;
                }
            }

            // Unchanged: null tells the caller there is nothing new, and the stored list stays as
            // it is.
            return null;
        }

        /// <summary>
        /// Maps each module name in the batch stats to the distinct batch class names of the
        /// batches it handled. The map is rebuilt from scratch on every call, and rows with a blank
        /// module or class name are dropped.
        /// </summary>
        public static Dictionary<string, List<string>> GetModuleBatchClass()
        {
            if (_classSelect == null)
            {
                _classSelect = new Select(STATSBATCHMODULE.TABLE);
                _classSelect.Distinct = true;

                var from = _classSelect.From;
                var join = new SQLTable(STATSBATCH.TABLE);
                var moduleName = new SQLColumn(from, STATSBATCHMODULE.FIELD_MODULENAME);

                // Joins batch-module rows to batches on external batch id, keeping only rows that
                // have a module name.
                _classSelect.JoinedTables.Add(new Join(EJoinType.Inner, join,
                        new SQLMathExpression(
                            new SQLColumn(from, STATSBATCHMODULE.FIELD_EXTERNALBATCHID), SQLOperator.Equal,
                            new SQLColumn(join, STATSBATCH.FIELD_EXTERNALBATCHID), SQLOperator.And,
                            moduleName, SQLOperator.IsNotNull)));

                _classSelect.AddColumn(moduleName);
                _classSelect.AddColumn(new SQLColumn(join, STATSBATCH.FIELD_BATCHCLASS));
            }

            var result = new Dictionary<string, List<string>>();

            foreach (DataRow row in sql.Multi(_classSelect, "StatsKC").Rows)
            {
                var moduleName = h.str(row, 0);
                if (!string.IsNullOrWhiteSpace(moduleName))
                {
                    var batchClassName = h.str(row, 1);
                    if (!string.IsNullOrWhiteSpace(batchClassName))
                    {
                        List<string> batchClassNames;

                        if (!result.TryGetValue(moduleName, out batchClassNames))
                        {
                            result.Add(moduleName, batchClassNames = new List<string>());
                        }

                        if (!batchClassNames.Contains(batchClassName))
                        {
                            batchClassNames.Add(batchClassName);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Merges process names from the workflow tables into the caller's order. Returns a new
        /// list when any were added, otherwise null. The caller's list itself is never changed.
        /// </summary>
        public static List<string> GetNewModuleOrder(List<string> current)
        {
            if (_currentModuleOrder == null)
            {
                _currentModuleOrder = current;
            }

            if (_orderSelect == null)
            {
                _orderSelect = new Select(PROCESSES.TABLE);

                var from = _orderSelect.From;
                var function = new SQLTable(FUNCTIONS.TABLE);
                var replaces = new SQLTable(QRYPROCESSREPLACESORDER.TABLE);
                var originalId = new SQLColumn(from, PROCESSES.FIELD_ORIGINALPROCESSID);

                // Left joins keep a process even when it has no function or replacement row; the
                // order columns are then null.
                _orderSelect.JoinedTables.Add(new Join(EJoinType.Left, function,
                            new SQLMathExpression(
                                new SQLColumn(from, PROCESSES.FIELD_AFTER), SQLOperator.Equal,
                                new SQLColumn(function, FUNCTIONS.FIELD_FUNCTIONID))));

                _orderSelect.JoinedTables.Add(new Join(EJoinType.Left, replaces,
                            new SQLMathExpression(
                                new SQLColumn(from, PROCESSES.FIELD_PROCESSID), SQLOperator.Equal,
                                new SQLColumn(replaces, PROCESSREPLACES.FIELD_PROCESSID))));

                // Keeps processes that are not deleted, are not workflow agents, do not come from
                // a published batch definition, and whose original process id is neither 8 nor
                // 15000.
                _orderSelect.Where =
                    new SQLMathExpression(
                        originalId,
                        SQLOperator.NotEqual,
                        new SQLConstant(DbType.Int32, 8),
                        SQLOperator.And,
                        originalId,
                        SQLOperator.NotEqual,
                        new SQLConstant(DbType.Int32, 15000),
                        SQLOperator.And,
                        new SQLColumn(from, PROCESSES.FIELD_DELETED),
                        SQLOperator.Equal, _zero,
                        SQLOperator.And,
                        new SQLColumn(from, PROCESSES.FIELD_WORKFLOWAGENT),
                        SQLOperator.Equal, _zero,
                        SQLOperator.And,
                        new SQLColumn(from, PROCESSES.FIELD_PUBLISHEDBATCHDEFID),
                        SQLOperator.Equal, _zero);

                _orderSelect.AddColumn(new SQLColumn(from, PROCESSES.FIELD_NAME));
                _orderSelect.AddColumn(new SQLColumn(function, FUNCTIONS.FIELD_ORDERNUMBER));
                _orderSelect.AddColumn(new SQLColumn(replaces, PROCESSREPLACES.FIELD_REPLACESORDER));
            }

            var data = sql.Multi(_orderSelect, "KC");

            // Rows are walked ordered by function order number, then by replaces order, so missing
            // modules are placed in that order.
            data.DefaultView.Sort = data.Columns[1].ColumnName + ", " + data.Columns[2].ColumnName;

            var modules = current;

            foreach (DataRowView view in data.DefaultView)
            {
                var name = h.str(view.Row, 0);
                if (!modules.Contains(name))
                {
                    // Copy on the first change so that current stays untouched. The reference test
                    // at the end then tells whether anything was added.
                    if (ReferenceEquals(modules, current))
                    {
                        modules = new List<string>(current);
                    }

                    // Placement rule: Scan goes first; any other module goes before a trailing
                    // Export if there is one, otherwise at the end. For example, [Scan, Export]
                    // plus Validation gives [Scan, Validation, Export].
                    if (name == "Scan")
                    {
                        modules.Insert(0, name);
                    }
                    else if ((modules.Count > 0) && (modules[modules.Count - 1] == "Export"))
                    {
                        modules.Insert(modules.Count - 1, name);
                    }
                    else
                    {
                        modules.Add(name);
                    }
                }
            }

            // Only a changed list is stored and returned.
            if (!ReferenceEquals(modules, current))
            {
                return _currentModuleOrder = modules;
            }

            return null;
        }

        /// <summary>
        /// Maps each user id, compared ignoring case, to a display name, falling back to the id
        /// itself when no usable name is found.
        /// </summary>
        public static Dictionary<string, string> GetOperators()
        {
            if (_operatorSelect == null)
            {
                _operatorSelect = new Select(STATSMODULELAUNCH.TABLE);

                var userId = new SQLColumn(_operatorSelect.From, STATSMODULELAUNCH.FIELD_USERID);
                var userName = new SQLColumn(_operatorSelect.From, STATSMODULELAUNCH.FIELD_USERNAME);
                // The latest start time for each id and name pair is used only for ordering and is
                // never read back.
                var max = new SQLMathExpression(new SQLFunction("MAX", new SQLColumn(_operatorSelect.From, STATSMODULELAUNCH.FIELD_STARTDATETIME)));

                _operatorSelect.AddColumn(userId);
                _operatorSelect.AddColumn(userName);
                _operatorSelect.AddColumn(max);

                _operatorSelect.Where = new SQLMathExpression(userId, SQLOperator.IsNotNull);

                // Grouping by id and name gives one row for each name an id has used. Rows are
                // ordered by id and then by that latest start time.
                _operatorSelect.GroupBy.Add(userId);
                _operatorSelect.GroupBy.Add(userName);

                _operatorSelect.OrderItems.Add(new OrderByItem(1));
                _operatorSelect.OrderItems.Add(new OrderByItem(3));
            }

            var data = sql.Multi(_operatorSelect, "StatsKC");

            var result = new Dictionary<string, string>(StringIgnoreCaseComparer.Instance);

            foreach (DataRow row in data.Rows)
            {
                var id = h.str(row, 0);
                var op = h.str(row, 1);
                string last;
                // The first row for an id wins unless it left only the id. In that case a later
                // row whose name h.v accepts and which differs from the id replaces it. For
                // example, (u1, u1) then (u1, Ann) gives Ann, while (u1, Ann) then (u1, Bob) keeps
                // Ann.
                if (!result.TryGetValue(id, out last))
                {
                    result.Add(id, h.v(op) ? op : id);
                }
                else if ((last == id) && h.v(op) && (op != id))
                {
                    result[id] = op;
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up stats rows, for the given ids or for the unfinalized queued batches, whose
        /// batch-module record is flagged deleted and ended after from. Returns null when there is
        /// nothing to look up or nothing matched. The result's default view is sorted so
        /// FinishBatches can Find a row.
        /// </summary>
        public static DataTable GetFinished(int max, DateTime from, DateTime queueReadUpTo, bool all, string[] ids = null)
        {
            if (_finishedQuery == null)
            {
                // The schema is checked once. The form chosen here stays fixed for the rest of the
                // process.
                _batchGuidColumnExistsInStatsTables =
                    sql.Exists(STATSBATCHMODULE.TABLE, STATSBATCHMODULE.FIELD_BATCHGUID, "KC") &&
                    sql.Exists(STATSBATCH.TABLE, STATSBATCH.FIELD_BATCHGUID, "KC");

                // This parameter object stays inside the query; later calls change only its Value.
                _finishedQueryFrom = new SQLParameter(DbType.DateTime, from);

                _nonWFAOnBatchDeleteQueryBatchClasses = new SQLList();

                if (_batchGuidColumnExistsInStatsTables)
                {
                    // Guid form: batch-module rows joined to their module launch and to the batch
                    // on guid. Columns 9 and 10 are filler so the positions line up with the
                    // shared key constants, and the guid is appended at key position 11.
                    var result = _finishedQuery = new Select(STATSBATCHMODULE.TABLE);

                    _finishedQueryExternalBatchId = result.AddColumn(STATSBATCHMODULE.FIELD_EXTERNALBATCHID);
                    result.AddColumn(STATSBATCHMODULE.FIELD_STARTDATETIME);
                    var endDateTime = result.AddColumn(STATSBATCHMODULE.FIELD_ENDDATETIME);
                    var launch = new SQLTable(STATSMODULELAUNCH.TABLE);
                    result.JoinedTables.Add(new Join(EJoinType.Inner, launch,
                                    new SQLMathExpression(
                                        new SQLColumn(result.From, STATSBATCHMODULE.FIELD_MODULELAUNCHID), SQLOperator.Equal,
                                        new SQLColumn(launch, STATSMODULELAUNCH.FIELD_MODULELAUNCHID), SQLOperator.And,
                                        new SQLColumn(result.From, STATSBATCHMODULE.FIELD_DELETED), SQLOperator.Equal, new SQLConstant(1), SQLOperator.And,
                                        endDateTime, SQLOperator.Greater, _finishedQueryFrom)));

                    result.AddColumn(new SQLColumn(launch, STATSMODULELAUNCH.FIELD_USERID));
                    result.AddColumn(new SQLColumn(launch, STATSMODULELAUNCH.FIELD_MODULEUNIQUEID));
                    result.AddColumn(new SQLColumn(launch, STATSMODULELAUNCH.FIELD_MODULENAME));
                    result.AddColumn(new SQLColumn(launch, STATSMODULELAUNCH.FIELD_SITENAME));
                    result.AddColumn(new SQLColumn(launch, STATSMODULELAUNCH.FIELD_SITEID));
                    result.AddColumn(new SQLColumn(launch, STATSMODULELAUNCH.FIELD_STATIONID));

                    var batch = new SQLTable(STATSBATCH.TABLE);
                    var batchClass = new SQLColumn(batch, STATSBATCH.FIELD_BATCHCLASS);

                    result.JoinedTables.Add(new Join(EJoinType.Inner, batch,
                                    new SQLMathExpression(
                                        new SQLColumn(result.From, STATSBATCHMODULE.FIELD_BATCHGUID), SQLOperator.Equal,
                                        new SQLColumn(batch, STATSBATCH.FIELD_BATCHGUID))));

                    result.AddColumn(new SQLConstant(""));
                    result.AddColumn(new SQLColumn(result.From, STATSBATCHMODULE.FIELD_BATCHGUID, DbType.String));

                    // Read before the guid column is added, so it holds that column's position.
                    _finishedQueryKey = result.Columns.Count;

                    _finishedQueryBatchGuid = result.AddColumn(new SQLColumn(result.From, STATSBATCHMODULE.FIELD_BATCHGUID, DbType.String));
                }
                else
                {
                    // Fallback form over the session view, matched by external batch id at column
                    // 0. If the batch table has a guid column after all, the key moves to the
                    // appended guid column.
                    var result = _finishedQuery = new Select(VIEWSTATSSESSION.TABLE);

                    _finishedQueryKey = result.Columns.Count;
                    _finishedQueryExternalBatchId = result.AddColumn(VIEWSTATSSESSION.FIELD_EXTERNALBATCHID);
                    result.AddColumn("SESSIONSTARTDATETIME");
                    var endDateTime = result.AddColumn("SESSIONENDDATETIME");
                    result.AddColumn(VIEWSTATSSESSION.FIELD_USERID);
                    result.AddColumn(VIEWSTATSSESSION.FIELD_MODULEUNIQUEID);
                    result.AddColumn(VIEWSTATSSESSION.FIELD_MODULENAME);
                    result.AddColumn(VIEWSTATSSESSION.FIELD_SITENAME);
                    result.AddColumn(VIEWSTATSSESSION.FIELD_SITEID);
                    result.AddColumn(VIEWSTATSSESSION.FIELD_STATIONID);

                    var batch = new SQLTable(STATSBATCH.TABLE);
                    var batchClass = new SQLColumn(batch, STATSBATCH.FIELD_BATCHCLASS);

                    result.JoinedTables.Add(new Join(EJoinType.Inner, batch,
                                    new SQLMathExpression(
                                        _finishedQueryExternalBatchId, SQLOperator.Equal,
                                        new SQLColumn(batch, STATSBATCH.FIELD_EXTERNALBATCHID), SQLOperator.And,
                                        new SQLColumn(result.From, VIEWSTATSSESSION.FIELD_DELETED), SQLOperator.Equal, new SQLConstant(1), SQLOperator.And,
                                        new SQLColumn(result.From, endDateTime.Name), SQLOperator.Greater, _finishedQueryFrom)));

                    result.AddColumn(new SQLColumn(batch, STATSBATCH.FIELD_BATCHREFERENCEID));
                    result.AddColumn(new SQLColumn(batch, STATSBATCH.FIELD_BATCHNAME));
                    if (sql.Exists(STATSBATCH.TABLE, STATSBATCH.FIELD_BATCHGUID, "KC"))
                    {
                        _finishedQueryKey = result.Columns.Count;
                        _finishedQueryBatchGuid = result.AddColumn(new SQLColumn(batch, STATSBATCH.FIELD_BATCHGUID, DbType.String));
                    }
                }

                // Either of these column objects can be the key column handed to
                // MultiDbWithTempTable below.
                if (_finishedQueryBatchGuid != null)
                {
                    _finishedQueryBatchGuid.Length = 99;
                }
                if (_finishedQueryExternalBatchId != null)
                {
                    _finishedQueryExternalBatchId.Type = DbType.Int32;
                }
            }

            var batchIds = new List<string>();

            // Rewrites the shared parameter with this call's window start.
            _finishedQueryFrom.Value = from;

            // Batches asked for by guid (the API) are looked up as given.
            if (ids != null)
                batchIds.AddRange(ids);
            else
            foreach (var batch in Processor.BatchQueue)
            {
                // A batch whose final session time is at or after queueReadUpTo is skipped. Unless
                // all is set, a batch whose publish guid GetWFAOnBatchDelete flags is left out.
                if (!batch.Finalized)
                {
                    if (batch.FinalSessionEncounterTime.HasValue && (queueReadUpTo <= batch.FinalSessionEncounterTime.Value))
                    {
                        continue;
                    }

                    if (all || !PublishDocumentClassField.GetWFAOnBatchDelete(batch.PublishGuid))
                    {
                        // The id kind must match the key column: the guid when _finishedQueryKey
                        // is above zero, the external batch id otherwise.
                        batchIds.Add((_finishedQueryKey > 0) ? batch.BatchGuid : batch.ExternalBatchId);
                    }
                }
            }

            // An empty id list returns null without running the query.
            if (batchIds.Count <= 0)
            {
                return null;
            }

            // The ids are matched through a temporary table keyed on the chosen column.
            var table = sql.MultiDbWithTempTable(_finishedQuery, "StatsKC",
                                                _finishedQueryKey > 0 ? _finishedQueryBatchGuid : _finishedQueryExternalBatchId,
                                                batchIds);
            if (table.Rows.Count == 0)
            {
                return null;
            }

            // The sort keys match the Find values in FinishBatches: the single guid column, or
            // external id, site name, site id and reference id in that order.
            table.DefaultView.Sort = (_finishedQueryKey > 0)
                                ? $"{table.Columns[_finishedQueryKey].ColumnName}"
                                : $"{table.Columns[_finishedQueryKey].ColumnName},{table.Columns[SiteNameKey].ColumnName},{table.Columns[SiteIdKey].ColumnName},{table.Columns[BatchReferenceIdKey].ColumnName}";

            return table;
        }

        /// <summary>
        /// Finishes up to max unfinalized queued batches, each from its last stats row or, after
        /// unfinishedBatchTimeLimit seconds without news, by timeout. Afterwards the main instance
        /// may import batches created and deleted in scan.
        /// </summary>
        public static void FinishBatches(int max, int unfinishedBatchTimeLimit, DateTime sessionQueueReadUpTo, bool all)
        {
            var currentTime = DateTime.UtcNow;
            // Cut-off time: with a 600-second limit at 12:00 UTC it is 11:50. It is passed as from
            // to GetFinished and also used for the timeout test below.
            var timeout = currentTime.AddSeconds(-unfinishedBatchTimeLimit);
            var data = GetFinished(max, timeout, sessionQueueReadUpTo, all);
            var finished = 0;
            var tz = sql.GetTimezone("KC");

            foreach (var batchDescriptor in Processor.BatchQueue)
            {
                if (!batchDescriptor.Finalized)
                {
                    if (batchDescriptor.FinalSessionEncounterTime.HasValue && (sessionQueueReadUpTo <= batchDescriptor.FinalSessionEncounterTime.Value))
                    {
                        continue;
                    }

                    StageDBInstance.Update();

                    Batch batch = null;
                    Session session = null;

                    if (data != null)
                    {
                        // The lookup values must match the view's sort keys set in GetFinished.
                        var index = data.DefaultView.Find((_finishedQueryKey > 0)
                            ? new object[] {batchDescriptor.BatchGuid}
                            : new object[] {batchDescriptor.ExternalBatchId, batchDescriptor.SiteName, batchDescriptor.SiteId, batchDescriptor.BatchReferenceId});
                        if (index >= 0)
                        {
                            var row = data.DefaultView[index].Row;
                            // A row missing the user, module name or module unique id cannot
                            // describe a final session, so the batch falls through to the timeout
                            // test.
                            if (!row.IsNull(UserIdKey) && !row.IsNull(ModuleNameKey) && !row.IsNull(ModuleUniqueIdKey))
                            {
                                if (batchDescriptor.FinalSessionEncounterTime.HasValue && (sessionQueueReadUpTo <= batchDescriptor.FinalSessionEncounterTime.Value))
                                {
                                    continue;
                                }

                                batch = Processor.BatchQueue[batchDescriptor];

                                // A missing start falls back to local now, and a missing end to
                                // the start. Both are then shifted from the KC time zone to UTC;
                                // for example, 10:00 at an offset of +02:00 becomes 08:00.
                                var from = h.d(row, StartDateTimeKey) ?? DateTime.Now;
                                var to = h.d(row, EndDateTimeKey) ?? from;

                                from = from.Subtract(tz.GetUtcOffset(from));
                                to = to.Subtract(tz.GetUtcOffset(to));

                                session = batch.FinalFromLastSession(from, to, h.str(row, UserIdKey), h.str(row, ModuleUniqueIdKey), h.str(row, ModuleNameKey), h.str(row, StationIdKey));
                            }
                        }
                    }

                    // With no usable row, a batch whose last data arrived at or before the cut-off
                    // is closed with a session that has [TIMEOUT] in every name field.
                    if (session == null && (batchDescriptor.LastReceivedTime <= timeout))
                    {
                        batch = Processor.BatchQueue[batchDescriptor];
                        session = batch.FinalFromLastSession(DateTime.UtcNow, DateTime.UtcNow, "[TIMEOUT]", "[TIMEOUT]", "[TIMEOUT]", "[TIMEOUT]");
                    }

                    if (session != null)
                    {
                        batch.Finish(session);
                        // Only finished batches are counted. Reaching max ends the pass; for
                        // example, max 50 stops after the fiftieth.
                        if (++finished >= max)
                        {
                            break;
                        }
                    }
                }
            }

            // The scan import needs the guid columns and runs only on the main instance. Its
            // history window is twelve times the unfinished limit, so 600 seconds gives 7200.
            if (StageDB.IsMainInstance && _batchGuidColumnExistsInStatsTables)
            {
                ImportBatchesCreatedAndDeletedInScan(Processor.SessionQueueProcessingChunk, Processor.UnfinishedBatchTimeLimit,
                                        Processor.UnfinishedBatchTimeLimit * 12, all);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Returns deleted scan-module batch records that ended at or after from and whose batch
        /// class is in the chosen set, sorted by end time. Returns null when no class qualifies or
        /// no rows come back.
        /// </summary>
        private static DataTable GetCreatedAndDeletedInScan(DateTime from, bool all)
        {
            var batchClasses = InsightDataDBBatchClass.List;
            if ((batchClasses == null) || (batchClasses.Count == 0))
            {
                return null;
            }

            // Unless all is set, PublishDocumentClassField is reloaded and the classes returned by
            // GetWFAOnBatchDeleteBatchClasses are removed from the set.
            if (!all)
            {
                PublishDocumentClassField.Load();
                var nonWFAOnBatchDeleteBatchClasses = PublishDocumentClassField.GetWFAOnBatchDeleteBatchClasses();
                if (nonWFAOnBatchDeleteBatchClasses != null)
                {
                    batchClasses = new HashSet<string>(batchClasses.Except(nonWFAOnBatchDeleteBatchClasses));
                }

                if ((batchClasses == null) || (batchClasses.Count == 0))
                {
                    return null;
                }
            }

            // The query object is cached, but the parameter and class list it refers to are
            // refilled on every call.
            if (_createdAndDeletedInScanQuery == null)
            {
                _createdAndDeletedInScanQueryFrom = new SQLParameter(DbType.DateTime, from);

                var result = _createdAndDeletedInScanQuery = new Select(STATSBATCHMODULE.TABLE);
                result.AddColumn(STATSBATCHMODULE.FIELD_EXTERNALBATCHID).Type = DbType.Int32;
                result.AddColumn(STATSBATCHMODULE.FIELD_STARTDATETIME);
                var endDateTime = result.AddColumn(STATSBATCHMODULE.FIELD_ENDDATETIME);
                var launch = new SQLTable(STATSMODULELAUNCH.TABLE);
                var moduleUniqueId = new SQLColumn(launch, STATSMODULELAUNCH.FIELD_MODULEUNIQUEID);
                // Keeps only deleted batch-module records that ended at or after from and whose
                // module unique id is scan.exe exactly or ends in a space followed by scan.exe.
                result.JoinedTables.Add(new Join(EJoinType.Inner, launch,
                                new SQLMathExpression(
                                    new SQLColumn(result.From, STATSBATCHMODULE.FIELD_MODULELAUNCHID), SQLOperator.Equal,
                                    new SQLColumn(launch, STATSMODULELAUNCH.FIELD_MODULELAUNCHID), SQLOperator.And,
                                    new SQLColumn(result.From, STATSBATCHMODULE.FIELD_DELETED), SQLOperator.Equal, new SQLConstant(1), SQLOperator.And,
                                    endDateTime, SQLOperator.GreaterOrEqual, _createdAndDeletedInScanQueryFrom, SQLOperator.And,
                                    SQLOperator.LeftBracket,
                                    moduleUniqueId, SQLOperator.Equal, new SQLConstant("scan.exe"), SQLOperator.Or,
                                    moduleUniqueId, SQLOperator.Like, new SQLConstant("% scan.exe"), SQLOperator.RightBracket)));

                result.AddColumn(new SQLColumn(launch, STATSMODULELAUNCH.FIELD_USERID));
                result.AddColumn(new SQLColumn(launch, STATSMODULELAUNCH.FIELD_MODULEUNIQUEID));
                result.AddColumn(new SQLColumn(launch, STATSMODULELAUNCH.FIELD_MODULENAME));
                result.AddColumn(new SQLColumn(launch, STATSMODULELAUNCH.FIELD_SITENAME));
                result.AddColumn(new SQLColumn(launch, STATSMODULELAUNCH.FIELD_SITEID));
                result.AddColumn(new SQLColumn(launch, STATSMODULELAUNCH.FIELD_STATIONID));

                var batch = new SQLTable(STATSBATCH.TABLE);
                var batchClassName = new SQLColumn(batch, STATSBATCH.FIELD_BATCHCLASS);

                result.JoinedTables.Add(new Join(EJoinType.Inner, batch,
                                new SQLMathExpression(
                                    new SQLColumn(result.From, STATSBATCHMODULE.FIELD_BATCHGUID), SQLOperator.Equal,
                                    new SQLColumn(batch, STATSBATCH.FIELD_BATCHGUID), SQLOperator.And,
                                    batchClassName, SQLOperator.In, _nonWFAOnBatchDeleteQueryBatchClasses)));

                result.AddColumn(new SQLColumn(batch, STATSBATCH.FIELD_BATCHREFERENCEID));
                result.AddColumn(new SQLColumn(batch, STATSBATCH.FIELD_BATCHNAME));
                result.AddColumn(new SQLColumn(batch, STATSBATCH.FIELD_BATCHGUID, DbType.String)).Length = 99;

                // The extra columns follow the twelve shared ones, so their positions are 12, 13,
                // 14 and 15.
                _batchClassKey = result.Columns.Count;
                result.AddColumn(batchClassName);

                _pagesScannedKey = result.Columns.Count;
                result.AddColumn(STATSBATCHMODULE.FIELD_PAGESSCANNED);

                _documentsCreatedKey = result.Columns.Count;
                result.AddColumn(STATSBATCHMODULE.FIELD_DOCUMENTSCREATED);

                _priorityKey = result.Columns.Count;
                result.AddColumn(STATSBATCH.FIELD_PRIORITY);
            }

            _createdAndDeletedInScanQueryFrom.Value = from;

            if (batchClasses == null)
            {
                batchClasses = InsightDataDBBatchClass.List;
                if (batchClasses == null)
                {
                    return null;
                }
            }

            if (batchClasses.Count == 0)
            {
                return null;
            }

            // The list object lives inside the cached query, so it must be cleared first;
            // otherwise classes from earlier calls would remain in the IN clause.
            _nonWFAOnBatchDeleteQueryBatchClasses.Clear();

            foreach (var batchClass in batchClasses)
            {
                _nonWFAOnBatchDeleteQueryBatchClasses.Add(new SQLConstant(batchClass));
            }

            var table = sql.Multi(_createdAndDeletedInScanQuery, "StatsKC");

            // Sorted by ascending end time, so the import takes older batches first before it
            // reaches its cap.
            table.DefaultView.Sort = $"{table.Columns[EndDateTimeKey].ColumnName}";

            return (table.Rows.Count == 0) ? null : table;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private static void ImportBatchesCreatedAndDeletedInScan(int max, int unfinishedBatchTimeLimit, int historyThreshold, bool all)
        {
            var from = DateTime.Now.AddSeconds(-historyThreshold);
            var tz = sql.GetTimezone("KC");

            // The first run starts historyThreshold seconds back. Later runs start at the later of
            // that point and one day before the stored mark. For example, with a 7200-second
            // threshold at 12:00 and a mark of 11:58, the start is 10:00, since 11:58 on the day
            // before is older.
            if (_batchesCreatedAndDeletedInScanFrom == DateTime.MinValue)
            {
                _batchesCreatedAndDeletedInScanFrom = from;
            }
            else
            {
                var last = _batchesCreatedAndDeletedInScanFrom.AddSeconds(-1 * SecondsPerDay);
                _batchesCreatedAndDeletedInScanFrom = (from > last) ? from : last;
            }

            var data = GetCreatedAndDeletedInScan(_batchesCreatedAndDeletedInScanFrom, all);
            // After the query the mark moves to local now, and below it moves to any imported
            // row's end time later than that; the next window is measured from there.
            _batchesCreatedAndDeletedInScanFrom = DateTime.Now;

            if (data != null)
            {
                var importCount = 0;

                // Stops after max imports even if more rows remain. Rows that are skipped do not
                // count.
                for (var n = 0; (importCount < max) && (n < data.DefaultView.Count); ++n)
                {
                    var row = data.DefaultView[n].Row;
                    // A row needs an end time and the user and module fields to build a final
                    // session.
                    if (!row.IsNull(EndDateTimeKey) && !row.IsNull(UserIdKey) && !row.IsNull(ModuleNameKey) && !row.IsNull(ModuleUniqueIdKey))
                    {
                        var batchGuid = h.str(row, BatchGuidKey);

                        // Guids already in the queue or already stored are skipped, so overlapping
                        // windows do not import a batch twice.
                        if ((Processor.BatchQueue.FindBatchDescriptor(batchGuid) == null) && !InsightDataDB.BatchExists(batchGuid))
                        {
                            var creationDateTime = h.d(row, StartDateTimeKey) ?? DateTime.Now;
                            var receivedDateTime = h.d(row, EndDateTimeKey) ?? default(DateTime);

                            if (receivedDateTime > _batchesCreatedAndDeletedInScanFrom)
                            {
                                _batchesCreatedAndDeletedInScanFrom = receivedDateTime;
                            }

                            // The same shift from the KC time zone to UTC as in FinishBatches.
                            creationDateTime = creationDateTime.Subtract(tz.GetUtcOffset(creationDateTime));
                            receivedDateTime = receivedDateTime.Subtract(tz.GetUtcOffset(receivedDateTime));

                            // The batch's first session carries the stats row's batch data, is
                            // marked as created, and has session number 1.
                            var batch = new Batch(
                                            new Session2(
                                                new Session121
                                                {
                                                    ExternalBatchId = h.str(row, ExternalBatchIdKey),
                                                    BatchGuid = h.str(row, BatchGuidKey),
                                                    BatchReferenceId = h.str(row, BatchReferenceIdKey),
                                                    BatchName = h.str(row, BatchNameKey),
                                                    SiteId = h.i32(row, SiteIdKey),
                                                    SiteName = h.str(row, SiteNameKey),
                                                    Priority = h.str(row, _priorityKey),
                                                    BatchCreated = 1,
                                                    BatchCreationDateTime = creationDateTime,
                                                    SessionReceivedTime = DateTime.UtcNow,
                                                    BatchClassName = h.str(row, _batchClassKey),
                                                    PageCount = h.i32(row, _pagesScannedKey),
                                                    DocumentCount = h.i32(row, _documentsCreatedKey),
                                                    SessionNumber = 1
                                                },
                                                null, false));

                            // The batch is queued before its final session is built from it.
                            Processor.BatchQueue.Add(batch);

                            var session = batch.FinalFromLastSession(creationDateTime, receivedDateTime,
                                                                    h.str(row, UserIdKey),
                                                                    h.str(row, ModuleUniqueIdKey),
                                                                    h.str(row, ModuleNameKey),
                                                                    h.str(row, StationIdKey));

                            // The final session is also flagged as creating the batch, matching
                            // the created flag on the first session, before Finish closes it.
                            batch.Last = null;
                            session.BatchCreated = 1;

                            batch.Finish(session);

                            ++importCount;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
