/*
 * Keeps static in-memory caches of reference tables read through the "InsightData" connection:
 * stations, operators, module order, recent batch classes, the module-to-batch-class map, secure
 * field names and the special field. Each class builds its Select once and reruns it on every
 * Load; properties with a lazy getter call Load when their cache is still null.
 * InsightDataDBCustom.Load refreshes five of these caches in a fixed order. The station and
 * secure-field caches also write back: Save adds unseen entries to the cache and buffers them for
 * insert through InsightDataDB, and a known station whose versions changed is updated in place.
 */
using IxbeDor.Insight.Storage.Serializable;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.DataBaseManager.SQLLayer;
using System.Reflection;
using Sql = IxbeDor.Insight.DataBaseManager.SQLLayer;

namespace PADService {
public class InsightDataDBCustom {
	/// <summary>
	/// Until InsightDataDBSecureField.Load runs, IsSecure answers false, so Field2.Value shows raw
	/// values.
	/// </summary>
	public static void Load () {
		InsightDataDBStation.Load ();
		InsightDataDBSecureField.Load ();
		InsightDataDBSpecialField.Load ();
		InsightDataDBModuleOrder.Load ();
		InsightDataDBBatchClass.Load (); }
}
/*==================================================================================*/
public class InsightDataDBStation {
	public const string StationInfoTableName = "StationInfo";
	/// <summary>
	/// Null until the first Load; Find and Equal index into it directly.
	/// </summary>
	public static List<Info> Machines;
	static Sql.Query.Select _select;
	/// <summary>
	/// IPAddress is not compared, so a station whose address alone changed is not updated.
	/// </summary>
	public static bool Equal (Info x, int r) {
		Info y = Machines[r];
		if (!y.Machine.Equals (x.Machine, System.StringComparison.InvariantCultureIgnoreCase)) return false;
		if (!y.Site.Equals (x.Site, System.StringComparison.InvariantCultureIgnoreCase)) return false;
		if (!y.KCVersion.Equals (x.KCVersion, System.StringComparison.InvariantCultureIgnoreCase)) return false;
		if (!y.KTMVersion.Equals (x.KTMVersion, System.StringComparison.InvariantCultureIgnoreCase)) return false;
		if (!y.WFAVersion.Equals (x.WFAVersion, System.StringComparison.InvariantCultureIgnoreCase)) return false;
		return true;
	}
	public class Info {
		public string Machine, Site, KCVersion, KTMVersion, WFAVersion, IPAddress; }
	public static void Load () {
		if (_select == null) {
			_select = new Sql.Query.Select (StationInfoTableName);
			// The positional reads below and Save's split of key and value columns both rely on
			// the fields coming back as Machine, Site, the three versions, then IPAddress.
			foreach (var f in typeof (Info).GetFields ()) {
				_select.AddColumn (f.Name); }}
		DataTable t = sql.Table (_select, "InsightData");
		// The cached list is kept unless the table has fewer rows or holds a machine and site not
		// cached. The kept list includes stations that Save added but has only buffered; a rebuilt
		// list keeps them too while the StationInfo buffer still holds rows to write.
		if (Machines != null) {
			bool g = false;
			// A table with fewer rows than the cache forces a rebuild.
			if (t.Rows.Count < Machines.Count) g = true;
			if (!g) foreach (DataRow r in t.Rows) {
					if (Find (r[0].ToString(), r[1].ToString()) < 0) {
						g = true;
						break; }}
			if (!g) return; }
		List<Info> old = Machines;
		Machines = new List<Info> ();
		for (int i = 0; i < t.Rows.Count; i++) {
			Machines.Add (new Info {
				Machine  = t.Rows[i][0].ToString(), Site = t.Rows[i][1].ToString(),
				KCVersion = t.Rows[i][2].ToString(), KTMVersion = t.Rows[i][3].ToString(),
				WFAVersion = t.Rows[i][4].ToString()}); }
		if (old != null && InsightDataDB.StationInfo.Insert.RowsCount > 0)
			foreach (Info m in old) {
				if (Find (m.Machine, m.Site) < 0) Machines.Add (m); }}
	/// <summary>
	/// Linear case-insensitive search on machine and site; returns -1 when absent.
	/// </summary>
	public static int Find (string machine, string siteName) {
		for (int i = 0; i < Machines.Count; i++) {
			if (Machines [i].Machine.Equals (machine, System.StringComparison.InvariantCultureIgnoreCase) && Machines [i].Site.Equals (siteName, System.StringComparison.InvariantCultureIgnoreCase)) {
				return i; }}
		return -1; }
	public static void Save (Session s) {
		// Missing site and station text is stored as empty strings before lookup.
		if (s.StationId == null) s.StationId = "";
		if (s.SiteName == null) s.SiteName = "";
		NumberedSession n = s as NumberedSession;
		if (Machines == null) Load ();
		if (n != null) {
			if (n.KCVersion == null) n.KCVersion = "";
			if (n.KTMVersion == null) n.KTMVersion = "";
			if (n.WFAVersion == null) n.WFAVersion = ""; }
		Info inf = new Info {IPAddress = s.IpAddress, Machine = s.MachineName, Site = s.SiteName,
			KCVersion = (n == null ? "" : n.KCVersion),
			KTMVersion = (n == null ? "" : n.KTMVersion),
			WFAVersion = (n == null ? "1.1" : n.WFAVersion)};
		int i = Find (s.MachineName, s.SiteName);
		if (i < 0) {
			// A new station seen only with the "[TIMEOUT]" operator is neither cached nor
			// buffered.
			if (s.Operator != "[TIMEOUT]") {
				Machines.Add (inf);
				InsightDataDB.StationInfo.Buffer (inf); }}
		else {
			// Identical data means no database write.
			if (Equal (inf, i)) return;
			Machines [i] = inf;
			Sql.Query.Update u = new Sql.Query.Update (StationInfoTableName);
			u.Where = new Sql.Expressions.SQLMathExpression ();
			var fs = typeof(Info).GetFields ();
			// Fields from index 2 on (the versions and IPAddress) become SET columns; the first
			// two, Machine and Site, form the WHERE key "Machine = value AND Site = value".
			for (int j = 2; j < fs.Length; j++) {
				u.AddColumn(fs[j].Name, DbType.String, fs[j].GetValue(inf));
			}
			for (int j = 0; j < 2; j++) {
				if (j > 0) {
					u.Where.AddOperand(Sql.Expressions.SQLOperator.And);
				}
				u.Where.AddOperands (
				new Sql.QueryElements.SQLColumn(u.Table, fs[j].Name), Sql.Expressions.SQLOperator.Equal,
					new IxbeDor.Insight.DBCore.SQLLayer.Expressions.SQLConstant (System.Data.DbType.String, fs[j].GetValue (inf))
				);
			}
			sql.Update (u, "InsightData"); }}
}
/*==================================================================================*/
public class InsightDataDBOperator {
	public const string Table = "Operator";
	static Sql.Query.Select _select;
	static Dictionary<string, string> _list;
	public static Dictionary<string, string> List {get {if (_list == null) Load (); return _list;}}
	public static void Load () {
		if (_select == null) {
			_select = new Sql.Query.Select (Table);
			// Distinct rows; when an __ItemId repeats, the first name read is kept.
			_select.Distinct = true;
			_select.AddColumn ("__ItemId");
			_select.AddColumn ("__Name"); }
		DataTable t = sql.Table (_select, "InsightData");
		_list = new Dictionary<string, string> ();
		foreach (DataRow r in t.Rows) {
			if (!_list.ContainsKey (h.str (r, 0)))
				_list.Add (h.str (r, 0), h.str (r, 1)); }}
}
/*==================================================================================*/
public class InsightDataDBModuleOrder {
	public const string Table = "ModuleOrder";
	static Sql.Query.Select _select;
	static List<string> _orders;
	public static List<string> Orders {get {if (_orders == null) Load (); return _orders;}}
	public static void Load () {
		if (_select == null) {
			_select = new Sql.Query.Select (Table);
			_select.AddColumn ("ModuleName");
			// Names come back sorted by the "Order" column, so list position gives module
			// sequence.
			_select.OrderItems.Add (new Sql.QueryElements.OrderByItem (
				new Sql.QueryElements.SQLColumn (_select.From, "Order"))); }
		DataTable t = sql.Table (_select, "InsightData");
		_orders = new List<string> ();
		foreach (DataRow r in t.Rows) {
			_orders.Add (h.str (r, 0)); }}
}
/*==================================================================================*/
public class InsightDataDBModuleOperator {
	public const string Table = "ModuleOperator";
}
/*==================================================================================*/
public class InsightDataDBInstantQueue {
	/// <summary>
	/// The filter is applied only when siteId is at least 0 and siteName is non-blank; Load(-1,
	/// "X") returns every row.
	/// </summary>
	public static DataTable Load (int siteId, string siteName) {
		string[] fs = {"ExternalBatchId",
			"BatchGuid", "BatchName", "NextState", "NextQueue",
			"Priority", "SiteName", "SiteId"};
		Sql.Query.Select s = new Sql.Query.Select (InsightDataDB.InstantQueue.Insert.Table.Name);
		foreach (string f in fs) {
			s.AddColumn (new Sql.QueryElements.SQLColumn (s.From, f)); }
		if (siteId >= 0 && !string.IsNullOrWhiteSpace (siteName)) {
			// The last selected column is SiteId and the one before it SiteName, so reordering fs
			// would change the filter.
			s.Where = new Sql.Expressions.SQLMathExpression (
				s.Columns [s.Columns.Count - 1], Sql.Expressions.SQLOperator.Equal,
				new IxbeDor.Insight.DBCore.SQLLayer.Expressions.SQLConstant (siteId),
Sql.Expressions.SQLOperator.And,
				s.Columns [s.Columns.Count - 2], Sql.Expressions.SQLOperator.Equal,
				new IxbeDor.Insight.DBCore.SQLLayer.Expressions.SQLConstant (siteName)); }
		return sql.Table (s, "InsightData"); }
}
/*==================================================================================*/
public class InsightDataDBBatchClass {
	public const  string Table = "HistoryOfBatch";
	static Sql.Query.Select _select;
	static HashSet<string> _list;
	public static HashSet<string> List {get {if (_list == null) Load (); return _list;}}
	public static void Load () {
		if (_select == null) {
			_select = new Sql.Query.Select (Table);
			_select.Distinct = true;
			_select.AddColumn ("BatchClassName");}
		// The cutoff is taken from the clock on every Load.
		_select.Where = new Sql.Expressions.SQLMathExpression (
			new Sql.QueryElements.SQLColumn (_select.From, "ReceivedTime"), Sql.Expressions.SQLOperator.Greater,
			new Sql.Expressions.SQLParameter (DbType.DateTime,
			System.DateTime.Now.AddSeconds (-Processor.UnfinishedBatchTimeLimit)));
		DataTable t = sql.Table (_select, "InsightData");
		_list = new HashSet<string> ();
		foreach (DataRow r in t.Rows) {
			string c = h.str (r, 0);
			if (!_list.Contains (c))
				_list.Add (c);
		}
	}
}
/*==================================================================================*/
public class InsightDataDBModuleBatchClass {
	public const  string Table = "ModuleWithBatchClass_01";
	static Sql.Query.Select _select;
	static Dictionary<string, List<string>> _map;
	public static Dictionary<string, List<string>> Map {
		get {
			if (_map == null) Load();
			return _map;}
	}
	public static void Load() {
		if (_select == null) {
			_select = new Sql.Query.Select (Table);
			_select.Distinct = true;
			_select.AddColumn ("ModuleName");
			_select.AddColumn ("BatchClassName");}
		DataTable t = sql.Table (_select, "InsightData");
		// Rebuilt on each Load: module name maps to its distinct batch class names, in first-seen
		// order.
		_map = new Dictionary<string, List<string>> ();
		foreach (DataRow r in t.Rows) {
			string m = h.str (r, 0);
			string b = h.str (r, 1);
			List<string> bs;
			if (!_map.TryGetValue (m, out bs))
				_map.Add (m, bs = new List<string>());
			if (!bs.Contains (b))
				bs.Add (b);}}
}
/*==================================================================================*/
public class InsightDataDBSecureField {
	public  const     string                   Table = "FieldDictionary";
	static            Sql.Query.Select         _select = null;
	static            List<string>             _secure = null, _notSecure = null;
	/// <summary>
	/// Field names are matched ignoring case under the invariant culture.
	/// </summary>
	static StringComparer _comparer = StringComparer.Create(System.Globalization.CultureInfo.InvariantCulture, true);
	public static void Load () {
		// Both lists are replaced on every Load, and rows are split between them by the MakeSecure
		// bit.
		_notSecure = new List<string> ();
		_secure = new List<string> ();
		if (_select == null) {
			_select = new Sql.Query.Select (Table);
			_select.Distinct = true;
			_select.AddColumn ("FieldName");
			_select.AddColumn ("MakeSecure"); }
		DataTable t = sql.Table (_select, "InsightData");
		foreach (DataRow r in t.Rows)
			(h.bit (r, 1) ? _secure : _notSecure).Add (h.str (r, 0)); }
	/// <summary>
	/// Returns a copy, so callers cannot change the cache.
	/// </summary>
	public static string [] GetSecure ()                               {if (_secure == null) Load (); return _secure.ToArray ();}
	public static bool      IsSecure  (Field field)                    {return _secure != null && _secure.Contains (field.FieldName, _comparer);}
	/// <summary>
	/// Reads both lists without a null check, so Load must have run first; a field name seen for
	/// the first time is recorded as not secure and buffered once, and later calls for that name do
	/// nothing.
	/// </summary>
	public static void      Save      (Field2 f, InsightDataDB.Writer writer) {
		if (!_secure.Contains (f.Field.FieldName, _comparer) &&
		    !_notSecure.Contains (f.Field.FieldName, _comparer)) {
			_notSecure.Add (f.Field.FieldName);
			writer.Buffer (f, f.Field);
			Log.Trace ("Field", f.Field.FieldName); }}
}
/*==================================================================================*/
public class InsightDataDBSpecialField {
	static              Sql.Query.Select _select;
	public  static      string   Field;
	public  static void Load ()  {
		if (_select == null) {
			_select = new Sql.Query.Select ("Special Fields");
			_select.Distinct = true;
			_select.AddColumn ("Vendor"); }
		// A null result becomes an empty string, so Field is never null after Load.
		Field = sql.String (_select, "InsightData"); if (Field == null) Field = ""; }
}
}
