/*
 * Reads capture-workflow statistics and process tables through SQL selects and turns the results
 * into lookups and batch completions for the processor's batch queue. Each select is built on its
 * first use and cached in a static field. Later calls rerun it and change only its parameter
 * values or IN-list. Load fills a module-to-function map that IsAutomatic and IsValidation then
 * read. GetNewModuleOperatorData and GetNewModuleOrder keep their last result in static state and
 * return null when nothing changed. GetFinished records result-column positions in the static key
 * fields, and FinishBatches and ImportBatchesCreatedAndDeletedInScan read rows by those positions
 * to finish queued batches or to add and finish batches deleted in scan.
 */
using IxbeDor.Insight.DBCore.Common.Enums;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DBCore.SQLLayer.Expressions;
using IxbeDor.Insight.DataBaseManager.DBObjects;
using IxbeDor.Insight.DataBaseManager.Identifiers.Attributes;
using IxbeDor.Insight.DataBaseManager.SQLLayer;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Query;
using IxbeDor.Insight.DataBaseManager.SQLLayer.QueryElements;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PADService {
  public class GaltarixCaptureDB {
    #region Constants

    /// <summary>
    /// Table, column and function names shared by the query builders below. The three mixed-case
    /// values are function names matched against FUNCTIONS.NAME, not column names.
    /// </summary>
    private const string _batchGuidName = "BATCHGUID";
    private const string _externalBatchIdName = "EXTERNALBATCHID";
    private const string _batchNameName = "BATCHNAME";
    private const string _batchReferenceIdName = "BATCHREFERENCEID";
    private const string _statsBatchName = "STATSBATCH";
    private const string _statsModuleLaunchName = "STATSMODULELAUNCH";
    private const string _statsBatchModuleName = "STATSBATCHMODULE";
    private const string _sessionEndDateTimeName = "SESSIONENDDATETIME";
    private const string _sessionStartDateTimeName = "SESSIONSTARTDATETIME";
    private const string _priorityName = "PRIORITY";
    private const string _endDateTimeName = "ENDDATETIME";
    private const string _startDateTimeName = "STARTDATETIME";
    private const string _batchClassName = "BATCHCLASS";
    private const string _pagesScannedName = "PAGESSCANNED";
    private const string _documentsCreatedName = "DOCUMENTSCREATED";
    private const string _processIdName = "PROCESSID";
    private const string _functionIdName = "FUNCTIONID";
    private const string _formIdentificationName = "Form Identification";
    private const string _automaticIndexName = "Automatic Index";
    private const string _validationName = "Validation";
    private const string _nameName = "NAME";
    private const string _uniqueIdName = "UNIQUEID";
    private const string _moduleNameName = "MODULENAME";
    private const string _moduleUniqueIdName = "MODULEUNIQUEID";
    private const string _moduleLaunchIDName = "MODULELAUNCHID";
    private const string _deletedName = "DELETED";
    private const string _userIdName = "USERID";
    private const string _userNameName = "USERNAME";
    private const string _siteIDName = "SITEID";
    private const string _siteNameName = "SITENAME";
    private const string _stationIDName = "STATIONID";
    private const string _processesName = "PROCESSES";
    private const string _functionsName = "FUNCTIONS";

    #endregion
    #region Extended SELECTs

    /// <summary>
    /// Cached selects for finished and deleted-in-scan sessions, plus the column, parameter and
    /// IN-list objects embedded in them. Keeping these objects lets later calls change values
    /// without rebuilding the SQL.
    /// </summary>
    private static Select _finishedQuery = null;
    private static Select _createdAndDeletedInScanQuery = null;
    private static SQLColumn _finishedQueryBatchGuid = null;
    private static SQLColumn _finishedQueryExternalBatchId = null;
    private static SQLParameter _finishedQueryFrom = null;
    private static SQLParameter _createdAndDeletedInScanQueryFrom = null;
    private static SQLList _createdAndDeletedInScanQueryClasses = null;

    #endregion
    #region SELECT column keys

    /// <summary>
    /// Each key is the select's column count taken just before a column is added, so it is that
    /// column's index in the returned DataTable; -1 means the owning query has not been built yet.
    /// _finishedQueryKey also acts as a mode flag: above zero the finished query is keyed by batch
    /// GUID, and zero means it is keyed by external batch id.
    /// </summary>
    private static int _finishedQueryKey = -1;
    private static int _batchGuidKey = -1;
    private static int _startDateTimeKey = -1;
    private static int _endDateTimeKey = -1;
    private static int _batchClassKey = -1;
    private static int _siteNameKey = -1;
    private static int _siteIdKey = -1;
    private static int _stationIdKey = -1;
    private static int _batchReferenceIdKey = -1;
    private static int _batchNameKey = -1;
    private static int _pagesScannedKey = -1;
    private static int _documentsCreatedKey = -1;
    private static int _moduleNameKey = -1;
    private static int _moduleUniqueIdKey = -1;
    private static int _userIdKey = -1;
    private static int _externalBatchIdKey = -1;
    private static int _priorityKey = -1;

    #endregion
    #region Constant operands

    /// <summary>
    /// Shared zero operand, reused in the DELETED, ORPHANED, WORKFLOWAGENT and PUBLISHEDBATCHDEFID
    /// filters.
    /// </summary>
    private static readonly SQLConstant _zero = new SQLConstant(DbType.Int32, 0);

    #endregion

    /// <summary>
    /// One distinct open module launch row. The Contains helper compares only ModuleName, Operator,
    /// SiteID and StationId, so SiteName and UserName do not decide whether two entries count as
    /// equal.
    /// </summary>
    public class ModuleOperator {
      public string ModuleName;
      public string Operator;
      public string SiteName;
      public string UserName;
      public string StationId;
      public int SiteID;
    }

    #region Data loaders

    private static Select _functionSelect = null;
    /// <summary>
    /// Maps a module unique id to the recognized function names it performs. Load fills it and
    /// nothing here clears it, so repeated loads only add entries.
    /// </summary>
    private static Dictionary<string, List<string>> _functions = new Dictionary<string, List<string>>();
    private static Dictionary<string, int> _orders = new Dictionary<string, int>();
    /// <summary>
    /// Last order handed out by GetNewModuleOrder, seeded from the caller's list on the first call.
    /// </summary>
    private static List<string> _currentModuleOrder = null;
    /// <summary>
    /// Last operator set handed out; GetNewModuleOperatorData compares each fresh query result
    /// against it.
    /// </summary>
    private static List<ModuleOperator> _currentModuleOperatorData = new List<ModuleOperator>();

    public static void Load() {
      // Joins PROCESSES to PROCESSREPLACES on PROCESSID, limited to rows with PUBLISHEDBATCHDEFID
      // equal to 0. It then joins FUNCTIONS, limited to the three function names, and selects the
      // process UNIQUEID and the function NAME.
      if (_functionSelect == null) {
        _functionSelect = new Select(_processesName);
        var pl = _functionSelect.From;
        var pr = new SQLTable(@"PROCESSREPLACES");
        var f = new SQLTable(_functionsName);
        var name = new SQLColumn(f, _nameName);
        _functionSelect.JoinedTables.Add(new Join(EJoinType.InnerJoin, pr, new SQLMathExpression(new SQLColumn(pl, _processIdName), SQLOperator.Equal, new SQLColumn(pr, _processIdName),
          SQLOperator.And, new SQLColumn(pl, @"PUBLISHEDBATCHDEFID"), SQLOperator.Equal, new SQLConstant(DbType.Int32, 0))));
        _functionSelect.JoinedTables.Add(new Join(EJoinType.InnerJoin, f, new SQLMathExpression(new SQLColumn(pr, _functionIdName), SQLOperator.Equal, new SQLColumn(f, _functionIdName),
          SQLOperator.And, name, SQLOperator.In, new SQLList(new List<string> { _formIdentificationName, _automaticIndexName, _validationName }))));
        _functionSelect.AddColumn(_uniqueIdName);
        _functionSelect.AddColumn(name);
      }

      // Each row pairs a module unique id with one function. The first row for a module creates
      // its list with that function; later rows add a function only when the check passes and the
      // function is not already listed.
      foreach (DataRow r in sql.Multi(_functionSelect, "KC").Rows) {
        var mod = h.str(r, 0);
        var func = h.str(r, 1);
        List<string> d;
        if (!_functions.TryGetValue(mod, out d)) _functions.Add(mod, new List<string>{func});
        else if (h.v(func) && !d.Contains(func)) d.Add(func);
      }
    }

    /// <summary>
    /// Counts a module as automatic when its unique id is one of the fixed names here, or when Load
    /// recorded Automatic Index or Form Identification for it. Before Load has run, only the fixed
    /// names match.
    /// </summary>
    public static bool IsAutomatic(Session s) {
      var mod = s.ModuleUniqueId;
      if (mod == @"LCI.Mailroom" || mod == @"LCI.MailroomInst2" || mod == @"kfxpdf.exe" || mod == @"fp.exe" || mod == @"Galtarix.CMSplit.Sample" || mod == @"ocr.exe") return true;
      List<string> functions;
      return _functions.TryGetValue(s.ModuleUniqueId, out functions) && (functions.Contains(_automaticIndexName) || functions.Contains(_formIdentificationName));
    }

    /// <summary>
    /// True only when Load recorded the Validation function for the session's module; a module
    /// missing from the map gives false.
    /// </summary>
    public static bool IsValidation(Session s) {
      List<string> functions;
      return _functions.TryGetValue(s.ModuleUniqueId, out functions) && functions.Contains(_validationName);
    }

    /// <summary>
    /// Linear search, so deduplicating n rows costs up to n squared comparisons. Equality uses four
    /// of the six fields.
    /// </summary>
    private static bool Contains(List<ModuleOperator> mm, ModuleOperator m) {
      foreach (var mi in mm) {
        if (m.ModuleName == mi.ModuleName && m.Operator == mi.Operator && m.SiteID == mi.SiteID && m.StationId == mi.StationId) return true;
      }
      return false;
    }

    private static Select _operatorSelect = null;
    private static SQLColumn _operatorUserId = null;
    private static SQLColumn _operatorUserName = null;
    private static Select _moduleSelect = null;
    /// <summary>
    /// Returns the fresh deduplicated operator list and stores it as the new baseline when it
    /// differs from the previous one. Returns null when the set is unchanged, so a caller can treat
    /// null as nothing to update.
    /// </summary>
    public static List<ModuleOperator> GetNewModuleOperatorData() {
      if (_moduleSelect == null) {
        _moduleSelect = new Select(_statsModuleLaunchName);
        _moduleSelect.Distinct = true;
        var launch = _moduleSelect.From;
        _moduleSelect.AddColumn(new SQLColumn(launch, _moduleNameName));
        _moduleSelect.AddColumn(new SQLColumn(launch, _userIdName));
        _moduleSelect.AddColumn(new SQLColumn(launch, _siteIDName));
        _moduleSelect.AddColumn(new SQLColumn(launch, _siteNameName));
        _moduleSelect.AddColumn(new SQLColumn(launch, _userNameName));
        _moduleSelect.AddColumn(new SQLColumn(launch, _stationIDName));
        // Only open launches count: rows whose ENDDATETIME is null and whose ORPHANED is 0.
        _moduleSelect.Where = new SQLMathExpression(new SQLColumn(launch, _endDateTimeName), SQLOperator.IsNull, SQLOperator.And,
          new SQLColumn(launch, @"ORPHANED"), SQLOperator.Equal, _zero);
      }
      var d = sql.Multi(_moduleSelect, "KC");
      var mod = new List<ModuleOperator>(_currentModuleOperatorData.Count);
      foreach (DataRow r in d.Rows) {
        var t = new ModuleOperator {
          ModuleName = h.str(r, 0), 
          Operator = h.str(r, 1),
          SiteID = h.i32(r, 2),
          SiteName = h.str(r, 3),
          UserName = h.str(r, 4),
          StationId = h.str(r, 5)
        };
        if (!Contains(mod, t)) mod.Add(t);
      }
      // Both lists are deduplicated with the same Contains rule, so equal counts plus every fresh
      // entry found in the baseline means the sets match. Example: baseline {A,B} and fresh {A,C}
      // pass the count check, but C is missing, so the fresh list is stored and returned.
      if (mod.Count != _currentModuleOperatorData.Count) return _currentModuleOperatorData = mod;
      foreach (var md in mod) {
        if (!Contains(_currentModuleOperatorData, md)) return _currentModuleOperatorData = mod;
      }
      return null;
    }

    private static Select _classSelect = null;
    /// <summary>
    /// Maps each module name to the distinct batch classes of the batches it handled, joining
    /// STATSBATCHMODULE to STATSBATCH on EXTERNALBATCHID. The map is rebuilt on each call and keeps
    /// no state between calls.
    /// </summary>
    public static Dictionary<string, List<string>> GetModuleBatchClass() {
      if (_classSelect == null) {
        _classSelect = new Select(_statsBatchModuleName);
        _classSelect.Distinct = true;
        var module = _classSelect.From;
        var batch = new SQLTable(_statsBatchName);
        var moduleName = new SQLColumn(module, _moduleNameName);
        _classSelect.JoinedTables.Add(new Join(EJoinType.InnerJoin, batch, new SQLMathExpression(new SQLColumn(module, _externalBatchIdName), SQLOperator.Equal, new SQLColumn(batch, _externalBatchIdName), SQLOperator.And,
          moduleName, SQLOperator.IsNotNull)));
        _classSelect.AddColumn(moduleName);
        _classSelect.AddColumn(new SQLColumn(batch, _batchClassName));
      }
      var d = new Dictionary<string, List<string>>();
      foreach (DataRow r in sql.Multi(_classSelect, "KC").Rows) {
        var mod = h.str(r, 0);
        // Rows with a blank module name or a blank batch class are skipped, so no key or list
        // entry is empty.
        if (!String.IsNullOrWhiteSpace(mod)) {
          var bc = h.str(r, 1);
          if (!String.IsNullOrWhiteSpace(bc)) {
            List<string> z;
            if (!d.TryGetValue(mod, out z)) d.Add(mod, z = new List<string>());
            if (!z.Contains(bc)) z.Add(bc);
          }
        }
      }
      return d;
    }

    private static Select _orderSelect = null;
    /// <summary>
    /// Merges process names not yet in the caller's order into a copy of that order and returns the
    /// copy, which also becomes _currentModuleOrder. Returns null when every queried name is
    /// already present.
    /// </summary>
    public static List<string> GetNewModuleOrder(List<string> current) {
      if (_currentModuleOrder == null) _currentModuleOrder = current;
      if (_orderSelect == null) {
        _orderSelect = new Select(_processesName);
        var process = _orderSelect.From;
        var function = new SQLTable(_functionsName);
        var replaces = new SQLTable(@"QRYPROCESSREPLACESORDER");
        var procid = new SQLColumn(process, @"ORIGINALPROCESSID");

        _orderSelect.JoinedTables.Add(new Join(EJoinType.LeftJoin, function, new SQLMathExpression(new SQLColumn(process, @"AFTER"), 
            SQLOperator.Equal, new SQLColumn(function, _functionIdName))));
        _orderSelect.JoinedTables.Add(new Join(EJoinType.LeftJoin, replaces, new SQLMathExpression(new SQLColumn(process, _processIdName), 
          SQLOperator.Equal, new SQLColumn(replaces, _processIdName))));
          
        // Excludes two fixed ORIGINALPROCESSID values and any row with a nonzero DELETED,
        // WORKFLOWAGENT or PUBLISHEDBATCHDEFID.
        _orderSelect.Where =
          new SQLMathExpression(procid, SQLOperator.NotEqual, new SQLConstant(DbType.Int32, 8), SQLOperator.And,
          procid, SQLOperator.NotEqual, new SQLConstant(DbType.Int32, 15000), SQLOperator.And,
          new SQLColumn(process, _deletedName), SQLOperator.Equal, _zero, SQLOperator.And,
          new SQLColumn(process, @"WORKFLOWAGENT"), SQLOperator.Equal, _zero, SQLOperator.And,
          new SQLColumn(process, @"PUBLISHEDBATCHDEFID"), SQLOperator.Equal, _zero);
        _orderSelect.AddColumn(new SQLColumn(process, _nameName));
        _orderSelect.AddColumn(new SQLColumn(function, @"ORDERNUMBER"));
        _orderSelect.AddColumn(new SQLColumn(replaces, @"REPLACESORDER"));
      }
      var d = sql.Multi(_orderSelect, "KC");
      // Sorting by the joined ORDERNUMBER and then REPLACESORDER sets the order in which new names
      // are placed. The left joins leave these values null for processes with no match.
      d.DefaultView.Sort = d.Columns[1].ColumnName + ", " + d.Columns[2].ColumnName;
      var n = current;
      foreach (DataRowView r in d.DefaultView) {
        var mod = h.str(r.Row, 0);
        if (!n.Contains(mod)) {
          // Copies on the first addition, so the caller's list is not modified and n != current
          // later shows that something was added.
          if (n == current) n = new List<string>(current);
          // Scan goes first, and any other new name goes just before a trailing Export. Example:
          // current [Scan, Validation, Export] plus a new Recognition gives [Scan, Validation,
          // Recognition, Export]. Without a trailing Export, the new name is appended.
          if (mod == @"Scan") n.Insert(0, mod);
          else if (n.Count > 0 && n[n.Count - 1] == @"Export") n.Insert(n.Count - 1, mod);
          else n.Add(mod); 
        }
      }
      return n != current ? _currentModuleOrder = n : null;
    }

    /// <summary>
    /// Builds a map from user id to display name over distinct launch rows that have a non-null
    /// USERID.
    /// </summary>
    public static Dictionary<string, string> GetOperators() {
      if (_operatorSelect == null) {
        _operatorSelect = new Select(_statsModuleLaunchName);
        _operatorUserId = new SQLColumn(_operatorSelect.From, _userIdName);
        _operatorUserName = new SQLColumn(_operatorSelect.From, _userNameName);
        _operatorSelect.AddColumn(_operatorUserId);
        _operatorSelect.AddColumn(_operatorUserName);
        _operatorSelect.Distinct = true;
        _operatorSelect.Where = new SQLMathExpression(_operatorUserId, SQLOperator.IsNotNull);
      }
      var d = sql.Multi(_operatorSelect, "KC");
      var m = new Dictionary<string, string>();
      foreach (DataRow r in d.Rows) {
        var i = h.str(r, 0);
        var t = h.str(r, 1);
        string s;
        // When the name fails the check, the id stands in as its own name. A later row for the
        // same id replaces that placeholder with a name that passes the check and differs from the
        // id. A stored name that already differs from the id is not overwritten.
        if (!m.TryGetValue(i, out s)) m.Add(i, h.v(t) ? t : i);
        else if (s == i && h.v(t) && t != i) m[i] = t;
      }
      return m;
    }

    /// <summary>
    /// Fetches sessions that ended after from for a set of batches, either the ids given or the
    /// queue's pending batches. The rows are sorted so DefaultView.Find can locate them by the key
    /// FinishBatches builds. Returns null when there is nothing to look up or nothing matched.
    /// </summary>
    public static DataTable GetFinished(int max, DateTime from, DateTime queueReadUpTo, string[] ids) {
      if (_finishedQuery == null) {
        // The parameter object is created once and embedded in the join; later calls only assign
        // its Value.
        _finishedQueryFrom = new SQLParameter(DbType.DateTime, from);
        // The query layout is chosen once. When STATSBATCHMODULE has BATCHGUID, module rows are
        // read directly and keyed by GUID. Otherwise VIEWSTATSSESSION is joined to STATSBATCH and
        // keyed by external id, site and reference, with the GUID column added only if STATSBATCH
        // has it.
        if (sql.Exists(_statsBatchModuleName, _batchGuidName, "KC")) {
          var s = _finishedQuery = new Select(_statsBatchModuleName);
          _externalBatchIdKey = s.Columns.Count;
          _finishedQueryExternalBatchId = s.AddColumn(_externalBatchIdName);
          _startDateTimeKey = s.Columns.Count;
          s.AddColumn(_startDateTimeName);
          _endDateTimeKey = s.Columns.Count;
          var et = s.AddColumn(_endDateTimeName);

          var m = new SQLTable(_statsModuleLaunchName);
          // Keeps only rows with DELETED = 1 whose end time is later than the from parameter.
          s.JoinedTables.Add(new Join(EJoinType.InnerJoin, m, new SQLMathExpression(new SQLColumn(s.From, _moduleLaunchIDName), SQLOperator.Equal, new SQLColumn(m, _moduleLaunchIDName), SQLOperator.And,
            new SQLColumn(s.From, _deletedName), SQLOperator.Equal, new SQLConstant(1), SQLOperator.And, et, SQLOperator.Greater, _finishedQueryFrom)));
          _userIdKey = s.Columns.Count;
          s.AddColumn(new SQLColumn(m, _userIdName));
          _moduleUniqueIdKey = s.Columns.Count;
          s.AddColumn(new SQLColumn(m, _moduleUniqueIdName));
          _moduleNameKey = s.Columns.Count;
          s.AddColumn(new SQLColumn(m, _moduleNameName));
          _siteNameKey = s.Columns.Count;
          s.AddColumn(new SQLColumn(m, _siteNameName));
          _siteIdKey = s.Columns.Count;
          s.AddColumn(new SQLColumn(m, _siteIDName));
          _stationIdKey = s.Columns.Count;
          s.AddColumn(new SQLColumn(m, _stationIDName));

          _batchReferenceIdKey = s.Columns.Count;
          s.AddColumn(new SQLConstant(@""));
          _batchNameKey = s.Columns.Count;
          // The GUID column fills the batch-name position so both layouts share the same column
          // indexes. Counting from zero in an empty new select, the GUID key becomes 11 here.
          s.AddColumn(new SQLColumn(s.From, _batchGuidName, DbType.String));
          _finishedQueryKey = _batchGuidKey = s.Columns.Count;
          _finishedQueryBatchGuid = s.AddColumn(new SQLColumn(s.From, _batchGuidName, DbType.String));
        } else {
          var s = _finishedQuery = new Select(@"VIEWSTATSSESSION");
          // External id is the first column, so in an empty new select _finishedQueryKey is 0
          // here. Later code reads that as external-id mode unless the GUID step below raises the
          // key.
          _externalBatchIdKey = _finishedQueryKey = s.Columns.Count;
          _finishedQueryExternalBatchId = s.AddColumn(_externalBatchIdName);
          _startDateTimeKey = s.Columns.Count;
          s.AddColumn(_sessionStartDateTimeName);
          _endDateTimeKey = s.Columns.Count;
          var et = s.AddColumn(_sessionEndDateTimeName);
          _userIdKey = s.Columns.Count;
          s.AddColumn(_userIdName);
          _moduleUniqueIdKey = s.Columns.Count;
          s.AddColumn(_moduleUniqueIdName);
          _moduleNameKey = s.Columns.Count;
          s.AddColumn(_moduleNameName);
          _siteNameKey = s.Columns.Count;
          s.AddColumn(_siteNameName);
          _siteIdKey = s.Columns.Count;
          s.AddColumn(_siteIDName);
          _stationIdKey = s.Columns.Count;
          s.AddColumn(_stationIDName);

          var b = new SQLTable(_statsBatchName);
          s.JoinedTables.Add(new Join(EJoinType.InnerJoin, b, new SQLMathExpression(_finishedQueryExternalBatchId, SQLOperator.Equal,
            new SQLColumn(b, _externalBatchIdName), SQLOperator.And, new SQLColumn(s.From, _deletedName), SQLOperator.Equal, new SQLConstant(1), SQLOperator.And, new SQLColumn(s.From, et.Name), SQLOperator.Greater, _finishedQueryFrom)));
          _batchReferenceIdKey = s.Columns.Count;
          s.AddColumn(new SQLColumn(b, _batchReferenceIdName));
          _batchNameKey = s.Columns.Count;
          s.AddColumn(new SQLColumn(b, _batchNameName));
          if (sql.Exists(_statsBatchName, _batchGuidName, "KC")) {
            _finishedQueryKey = _batchGuidKey = s.Columns.Count;
            _finishedQueryBatchGuid = s.AddColumn(new SQLColumn(b, _batchGuidName, DbType.String));
          }
        }
        if (_finishedQueryBatchGuid != null) {
          _finishedQueryBatchGuid.Length = 99;
        }
        if (_finishedQueryExternalBatchId != null) {
          _finishedQueryExternalBatchId.Type = DbType.Int32;
        }
      }
      var ee = new List<string>();
      _finishedQueryFrom.Value = from;
      if (ids != null) {
        foreach (string id in ids) ee.Add(id);
      } else {
        // Without explicit ids, each unfinalized queued batch is looked up unless its final
        // session was first seen at or after queueReadUpTo. FinishBatches repeats the same skip
        // rule.
        foreach (var bd in Processor.BatchQueue) {
          if (!bd.Finalized) {
            if (bd.FinalSessionEncounterTime.HasValue && queueReadUpTo <= bd.FinalSessionEncounterTime) continue;
            ee.Add(_finishedQueryKey > 0 ? bd.BatchGuid : bd.ExternalBatchId);
          }
        }
      }
      if (ee.Count <= 0) return null;
      // The lookup column follows the mode: the GUID column when the key is above zero, the
      // external id otherwise.
      var d = sql.MultiDbWithTempTable(_finishedQuery, @"KC", 
        _finishedQueryKey > 0 ? (SQLColumn)_finishedQueryBatchGuid : _finishedQueryExternalBatchId,
        ee);
      if (d.Rows.Count == 0) return null;
      // This sort order must match the key arrays given to DefaultView.Find in FinishBatches, or
      // Find cannot locate the rows.
      d.DefaultView.Sort = _finishedQueryKey > 0
        ? String.Format(@"{0}", d.Columns[_finishedQueryKey].ColumnName)
        : String.Format(@"{0},{1},{2},{3}", d.Columns[_finishedQueryKey].ColumnName, d.Columns[_siteNameKey].ColumnName, d.Columns[_siteIdKey].ColumnName, d.Columns[_batchReferenceIdKey].ColumnName);
      return d;
    }

    /// <summary>
    /// Finishes up to max queued batches. It uses a batch's last deleted session when the database
    /// has one, or a timeout session when the batch has received nothing since the time limit.
    /// </summary>
    public static void FinishBatches(int max, int unfinishedBatchTimeLimit, DateTime sessionQueueReadUpTo) {
      var now = DateTime.UtcNow;
      // Cutoff for both the query and the timeouts. Example: unfinishedBatchTimeLimit 600 at 12:00
      // UTC gives 11:50, so sessions ending after 11:50 are fetched and batches last received at
      // or before 11:50 may time out.
      var fi = now.AddSeconds(-unfinishedBatchTimeLimit);
      var d = GetFinished(max, fi, sessionQueueReadUpTo, null);
      var count = 0;
      var tz = sql.GetTimezone(@"KC");
      foreach (var k in Processor.BatchQueue) {
        if (!k.Finalized) {
          if (k.FinalSessionEncounterTime.HasValue && sessionQueueReadUpTo <= k.FinalSessionEncounterTime) continue;
          StageDBInstance.Update();
          Batch b = null;
          Session s = null;
          if (d != null) {
            var i = d.DefaultView.Find(_finishedQueryKey > 0 ? new object[] { k.BatchGuid } : new object[] { k.ExternalBatchId, k.SiteName, k.SiteId, k.BatchReferenceId });
            if (i >= 0) {
              var r = d.DefaultView[i].Row;
              if (!r.IsNull(_userIdKey) && !r.IsNull(_moduleNameKey) && !r.IsNull(_moduleUniqueIdKey)) {
                // A batch seen here for the first time is stamped with the current time. It goes
                // on only when sessionQueueReadUpTo is later than that stamp; otherwise it waits
                // for a later pass.
                if (!k.FinalSessionEncounterTime.HasValue) k.FinalSessionEncounterTime = DateTime.UtcNow;
                if (sessionQueueReadUpTo <= k.FinalSessionEncounterTime) continue;
                b = Processor.BatchQueue[k];
                var sd = h.d(r, _startDateTimeKey);
                var ed = h.d(r, _endDateTimeKey);
                // A missing start falls back to the local clock and a missing end falls back to
                // the start, so both have values before conversion.
                if (!sd.HasValue) sd = DateTime.Now;
                if (!ed.HasValue) ed = sd;

                // Subtracting the database zone's offset turns the stored local times into UTC;
                // for example, 14:00 with a +02:00 offset becomes 12:00.
                sd = sd.Value.Subtract(tz.GetUtcOffset(sd.Value));
                ed = ed.Value.Subtract(tz.GetUtcOffset(ed.Value));

                s = b.FinalFromLastSession(sd.Value, ed.Value, h.str(r, _userIdKey), h.str(r, _moduleUniqueIdKey), h.str(r, _moduleNameKey), h.str(r, _stationIdKey));
              }
            }
          }
          // Reached when no row was found or the row lacked user or module values. A batch quiet
          // since the cutoff is then closed with placeholder session values.
          if (s == null && k.LastReceivedTime <= fi) {
            b = Processor.BatchQueue[k];
            s = b.FinalFromLastSession(DateTime.UtcNow, DateTime.UtcNow, @"[TIMEOUT]", @"[TIMEOUT]", @"[TIMEOUT]", @"[TIMEOUT]");
          }
          if (s != null) {
            b.Finish(s);
            count++;
            // count grows only for batches actually finished, so skipped batches do not use up
            // max.
            if (count >= max) break;
          }
        }
      }
    }

    /// <summary>
    /// Returns deleted sessions of the scan.exe module that ended at or after from and belong to a
    /// class in InsightDataDBBatchClass.List, sorted by end time. Returns null when the query
    /// cannot be built or returns no rows.
    /// </summary>
    public static DataTable GetCreatedAndDeletedInScan(DateTime from) {
      if (_createdAndDeletedInScanQuery == null) {
        // The query is built only when batch classes exist and both stats tables have BATCHGUID.
        // Otherwise null is returned, and the check runs again on the next call because the cached
        // query stays null.
        if (InsightDataDBBatchClass.List.Count > 0 && sql.Exists(_statsBatchModuleName, _batchGuidName, "KC") && sql.Exists(_statsBatchName, _batchGuidName, "KC")) {
          _createdAndDeletedInScanQueryFrom = new SQLParameter(DbType.DateTime, from);
          _createdAndDeletedInScanQueryClasses = new SQLList();
          var s = _createdAndDeletedInScanQuery = new Select(_statsBatchModuleName);
          var es = s.AddColumn(_externalBatchIdName);
          es.Type = DbType.Int32;
          s.AddColumn(_startDateTimeName);
          var et = s.AddColumn(_endDateTimeName);

          var m = new SQLTable(_statsModuleLaunchName);
          s.JoinedTables.Add(new Join(EJoinType.InnerJoin, m, new SQLMathExpression(new SQLColumn(s.From, _moduleLaunchIDName), SQLOperator.Equal, new SQLColumn(m, _moduleLaunchIDName), SQLOperator.And,
            new SQLColumn(s.From, _deletedName), SQLOperator.Equal, new SQLConstant(1), SQLOperator.And, et, SQLOperator.GreaterOrEqual, _createdAndDeletedInScanQueryFrom, SQLOperator.And,
            new SQLColumn(m, _moduleUniqueIdName), SQLOperator.Equal, new SQLConstant("scan.exe"))));
          // Columns keep the same positions as in GetFinished, so its shared keys such as
          // _userIdKey, _endDateTimeKey and _batchGuidKey also index this table. Those keys must
          // have been set by GetFinished before these rows are read; the four columns added last
          // get their own keys.
          s.AddColumn(new SQLColumn(m, _userIdName));
          s.AddColumn(new SQLColumn(m, _moduleUniqueIdName));
          s.AddColumn(new SQLColumn(m, _moduleNameName));
          s.AddColumn(new SQLColumn(m, _siteNameName));
          s.AddColumn(new SQLColumn(m, _siteIDName));
          s.AddColumn(new SQLColumn(m, _stationIDName));

          var b = new SQLTable(_statsBatchName);
          var batchClass = new SQLColumn(b, _batchClassName);
          s.JoinedTables.Add(new Join(EJoinType.InnerJoin, b, new SQLMathExpression(new SQLColumn(s.From, _batchGuidName), SQLOperator.Equal,
            new SQLColumn(b, _batchGuidName), SQLOperator.And, batchClass, SQLOperator.In, _createdAndDeletedInScanQueryClasses)));
          s.AddColumn(new SQLColumn(b, _batchReferenceIdName));
          s.AddColumn(new SQLColumn(b, _batchNameName));
          var bc = s.AddColumn(new SQLColumn(b, _batchGuidName, DbType.String));
          bc.Length = 99;
          _batchClassKey = s.Columns.Count;
          s.AddColumn(batchClass);
          _pagesScannedKey = s.Columns.Count;
          s.AddColumn(new SQLColumn(s.From, _pagesScannedName));
          _documentsCreatedKey = s.Columns.Count;
          s.AddColumn(new SQLColumn(s.From, _documentsCreatedName));
          _priorityKey = s.Columns.Count;
          s.AddColumn(new SQLColumn(s.From, _priorityName));
        }
        else return null;
      }
      _createdAndDeletedInScanQueryFrom.Value = from;
      // The IN-list is refilled on every call, so changes to the batch-class list apply without
      // rebuilding the query.
      _createdAndDeletedInScanQueryClasses.Clear();
      foreach (var c in InsightDataDBBatchClass.List) {
        _createdAndDeletedInScanQueryClasses.Add(new SQLConstant(c));
      }
      var d = sql.Multi(_createdAndDeletedInScanQuery, @"KC");
      d.DefaultView.Sort = String.Format(@"{0}", d.Columns[_endDateTimeKey].ColumnName);
      if (d.Rows.Count == 0) return null;
      return d;
    }

    private static DateTime _batchesCreatedAndDeletedInScanFrom = DateTime.MinValue;
    /// <summary>
    /// Adds to the queue and immediately finishes batches that were created and deleted in scan and
    /// are unknown both to the queue and to InsightDataDB, at most max per call.
    /// </summary>
    public static void ImportBatchesCreatedAndDeletedInScan(int max, int unfinishedBatchTimeLimit, int historyThreshold) {
      var historyThresholdDateTime = DateTime.Now.AddSeconds(-historyThreshold);
      var tz = sql.GetTimezone(@"KC");
      // On the first call the window starts historyThreshold seconds ago. Later calls start one
      // day before the stored cursor, but no earlier than the threshold. Example: a cursor at
      // 12:00 today and historyThreshold 3600 at 15:00 give candidates of 14:00 today and 12:00
      // yesterday, so 14:00 is used.
      if (_batchesCreatedAndDeletedInScanFrom == DateTime.MinValue) _batchesCreatedAndDeletedInScanFrom = historyThresholdDateTime;
      else {
        var bd = _batchesCreatedAndDeletedInScanFrom.AddSeconds(-86400);
        _batchesCreatedAndDeletedInScanFrom = historyThresholdDateTime > bd ? historyThresholdDateTime : bd;
      }
      var d = GetCreatedAndDeletedInScan(_batchesCreatedAndDeletedInScanFrom);
      if (d == null) return;
      int count, i;
      // max counts imported batches, not rows examined, so the loop may walk the whole view.
      for (count = 0, i = 0; count < max && i < d.DefaultView.Count; i++) {
        var r = d.DefaultView[i].Row;
        if (!r.IsNull(_endDateTimeKey) && !r.IsNull(_userIdKey) && !r.IsNull(_moduleNameKey) && !r.IsNull(_moduleUniqueIdKey)) {
          var batchGuid = h.str(r, _batchGuidKey);
          if (Processor.BatchQueue.FindBatchDescriptor(batchGuid) == null && !InsightDataDB.BatchExists(batchGuid)) {
            var sd = h.d(r, 1);
            var ed = h.d(r, _endDateTimeKey);
            if (!sd.HasValue) sd = DateTime.Now;
            // The cursor moves to the latest unconverted end time among imported rows; with the
            // ascending sort, that is the last imported row.
            if (ed.Value > _batchesCreatedAndDeletedInScanFrom) _batchesCreatedAndDeletedInScanFrom = ed.Value;

            sd = sd.Value.Subtract(tz.GetUtcOffset(sd.Value));
            ed = ed.Value.Subtract(tz.GetUtcOffset(ed.Value));

            var ses = new Session121();
            ses.ExternalBatchId = h.str(r, _externalBatchIdKey);
            ses.BatchGuid = h.str(r, _batchGuidKey);
            ses.BatchReferenceId = h.str(r, _batchReferenceIdKey);
            ses.BatchName = h.str(r, _batchNameKey);
            ses.SiteId = h.i32(r, _siteIdKey);
            ses.SiteName = h.str(r, _siteNameKey);
            ses.Priority = h.str(r, _priorityKey);
            // The synthetic session marks the batch as created, uses the start time as its
            // creation time, and takes page and document counts from the scan row.
            ses.BatchCreated = 1;
            ses.BatchCreationDateTime = sd;
            ses.SessionReceivedTime = DateTime.UtcNow;
            ses.BatchClassName = h.str(r, _batchClassKey);
            ses.PageCount = h.i32(r, _pagesScannedKey);
            ses.DocumentCount = h.i32(r, _documentsCreatedKey);
            var s = new Session2(ses, null, false);
            var b = new Batch(s);
            // The new batch is queued before its final session is built and finished, the same
            // order FinishBatches uses for batches already in the queue.
            Processor.BatchQueue.Add(b);

            var ses1 = b.FinalFromLastSession(sd.Value, ed.Value, h.str(r, _userIdKey), h.str(r, _moduleUniqueIdKey), h.str(r, _moduleNameKey), h.str(r, _stationIdKey));
            b.Last = null;
            b.Finish(ses1);
            count++;
          }
        }
      }
    }

    #endregion
  }
}
