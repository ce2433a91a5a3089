/*
 * Keeps static in-memory caches of InsightData lookup tables: stations, operators, module order,
 * batch classes, module-to-batch-class pairs, secure fields and single special values. Each cache
 * is filled by a Load that queries through a Select built once and reused. Several caches load on
 * the first read of their property, and InsightDataDBCustom.Load refreshes most of them together.
 * The batch class and module-batch-class Save methods check the cache, reload under a lock, write
 * a missing row through a Writer inside a transaction, and add it to the cache only after commit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace PADService
{
/// <summary>
/// This class updates records in "InsightData" database when they are read by PAD service from central location instead of local for client.
/// </summary>
public class InsightDataDBCustom
{
	/// <summary>
	/// The operator list, instant queue and execution plan state are not refreshed here.
	/// </summary>
	public static void Load()
	{
		InsightDataDBStation.Load() ;
		InsightDataDBSecureField.Load() ;
		InsightDataDBSpecialField.Load() ;
		InsightDataDBModuleOrder.Load() ;
		InsightDataDBBatchClass.Load() ;
		InsightDataDBModuleBatchClass.Load() ;
		InsightDataDBIngestionField.Load() ;
	}
}

/// <summary>
/// For center read "Session" is used to fill list of machines
/// </summary>
public class InsightDataDBStation
{
	/// <summary>
	/// Load and Save address these fields by position: the first two (Machine, Site) form the key
	/// and the rest are values. This relies on GetFields returning them in declaration order.
	/// </summary>
	public class Info
	{
		public string Machine ;
		public string Site ;
		public string KCVersion ;
		public string KTMVersion ;
		public string WFAVersion ;
		public string IPAddress ;
	}

	/// <summary>
	/// Null until the first Load; Find and Equal index into it without a null check.
	/// </summary>
	public static List<Info> Machines = null ;
	static Select _select = null ;

	/// <summary>
	/// Compare data received from center to data is already in local database
	/// </summary>
	/// <param name="x">New station data from center</param>
	/// <param name="r">Data about station currently in local database</param>
	/// <returns>true if local data is up to date</returns>
	public static bool Equal(Info x, int r)
	{
		// IPAddress is not compared, so a change in address alone counts as no change and is not
		// saved.
		var y = Machines[r] ;
		if(!y.Machine.Equals(x.Machine, StringComparison.InvariantCultureIgnoreCase)) return false ;
		if(!y.Site.Equals(x.Site, StringComparison.InvariantCultureIgnoreCase)) return false ;
		if(!y.KCVersion.Equals(x.KCVersion, StringComparison.InvariantCultureIgnoreCase)) return false ;
		if(!y.KTMVersion.Equals(x.KTMVersion, StringComparison.InvariantCultureIgnoreCase)) return false ;
		if(!y.WFAVersion.Equals(x.WFAVersion, StringComparison.InvariantCultureIgnoreCase)) return false ;
		return true ;
	}

	/// <summary>
	/// Interolate Machines (list) with information from StationInfo database table
	/// </summary>
	public static void Load()
	{
		// Columns come from Info's field names, so the query returns them in the same order Info
		// declares them.
		if(_select == null)
		{
			_select = new Select("StationInfo") ;
			var fs = typeof(Info).GetFields() ;
			for(int j = 0 ; j < fs.Length ; ++j) _select.AddColumn(fs[j].Name) ;
		}
		var t = sql.Table(_select, "InsightData") ;
		// An existing list is rebuilt only if the table has fewer rows than the list or holds a
		// machine/site pair the list lacks. Version changes alone do not trigger a rebuild.
		// Example: list A/S1 and B/S2, table A/S1 only, so 1 < 2 and the list is rebuilt.
		if(Machines != null)
		{
			bool bChanged = false ;
			if(t.Rows.Count < Machines.Count) bChanged = true ;
			if(!bChanged)
				foreach(DataRow s in t.Rows)
					if(Find(s[0].ToString(), s[1].ToString()) < 0)
					{
						bChanged = true ;
						break ;
					}
			if(!bChanged) return ;
		}
		Machines = new List<Info>() ;
		for(int j = 0 ; j < t.Rows.Count ; ++j)
		{
			// IPAddress, the sixth column, is queried but not copied into the cached entries.
			Machines.Add(new Info() { Machine = t.Rows[j][0].ToString(), Site = t.Rows[j][1].ToString(), KCVersion = t.Rows[j][2].ToString(), KTMVersion = t.Rows[j][3].ToString(), WFAVersion = t.Rows[j][4].ToString() }) ;
		}
	}

	/// <summary>
	/// Find the station by its name and site name.  Site name alone is not enough because non-unique ( blank site for center, as one example )
	/// </summary>
	/// <param name="machine"></param>
	/// <param name="siteName"></param>
	/// <returns>-1 or index in Machines list</returns>
	public static int Find(string machine, string siteName)
	{
		int i ;
		// Linear case-insensitive scan; the first match wins, and a full pass without a match
		// yields -1.
		for(i = 0 ; i < Machines.Count ; ++i)
			if(Machines[i].Machine.Equals(machine, StringComparison.InvariantCultureIgnoreCase) && Machines[i].Site.Equals(siteName, StringComparison.InvariantCultureIgnoreCase))
				break ;
		if(i == Machines.Count) return -1 ;
		return i ;
	}

	public static void Save(Session s)
	{
		// Null station and site become empty strings, so the Info built below carries empty text
		// rather than null for the site.
		if(s.StationId == null) s.StationId = "" ;
		if(s.SiteName == null) s.SiteName = "" ;
		var sNum = s as NumberedSession ;
		// Find indexes Machines, so the list must exist first.
		if(Machines == null) Load() ;
		if(sNum != null)
		{
			if(sNum.KCVersion == null) sNum.KCVersion = "" ;
			if(sNum.KTMVersion == null) sNum.KTMVersion = "" ;
			if(sNum.WFAVersion == null) sNum.WFAVersion = "" ;
		}
		// A plain Session without version data is recorded with empty KC and KTM versions and WFA
		// version 1.1.
		var x = new Info { IPAddress = s.IpAddress, Machine = s.MachineName, Site = s.SiteName, KCVersion = sNum != null ? sNum.KCVersion : "", KTMVersion = sNum != null ? sNum.KTMVersion : "", WFAVersion = sNum != null ? sNum.WFAVersion : "1.1" } ;

		int r = Find(s.MachineName, s.SiteName) ;
		if(r < 0)
		{
			// An unknown station whose operator is the [TIMEOUT] marker is neither cached nor
			// buffered.
			if(s.Operator != "[TIMEOUT]")
			{
				Machines.Add(x) ;
				InsightDataDB.StationInfo.Buffer(x) ; // Sent to database by thread
			}
		}
		else
		{
			if(Equal(x, r)) return ; // No change
			Machines[r] = x ;        // Update local list to same as saved now
			// Save to database:
			var u = new Update("StationInfo") ;
			u.Where = new SQLMathExpression() ;  // without it will be a disaster
			var fs = typeof(Info).GetFields() ;
			// Starting at index 2 skips Machine and Site, which become the condition below;
			// IPAddress and the versions are written as strings.
			for(int c = 2 ; c < fs.Length ; ++c)
				u.AddColumn(fs[c].Name, System.Data.DbType.String, fs[c].GetValue(x)) ;  // Values in database could be updated by something else so updating update conditions *
			for(int c = 0 ; c < 2 ; ++c)
			{
				// Explode machine and hostname from object data * into update conditions
				if(c > 0) u.Where.AddOperand(SQLOperator.And) ;
				// Builds Machine = value AND Site = value, so only this machine's row at this site
				// changes.
				u.Where.AddOperands(new SQLColumn(u.Table, fs[c].Name), SQLOperator.Equal, new SQLConstant(System.Data.DbType.String, fs[c].GetValue(x))) ;
			}
			sql.Update(u, "InsightData") ;
		}
	}
}

public class InsightDataDBOperator
{
	static Select _select;

	static Dictionary<string, string> _list = null;

	public static Dictionary<string, string> List
	{
		get
		{
			// Loaded on first access; later reads reuse it until Load is called again.
			if(_list == null)
				Load();
			return _list;
		}
	}

	public static void Load()
	{
		if(_select == null)
		{
			_select = new Select("Operator");
			_select.Distinct = true;
			_select.AddColumn("__ItemId");
			_select.AddColumn("__Name");
		}

		var t = sql.Table(_select, "InsightData");
		_list = new Dictionary<string, string>();
		foreach(DataRow s in t.Rows)
		{
			// When an item id repeats, the first name read is kept and later ones are skipped.
			if(!_list.ContainsKey(h.str(s, 0)))
				_list.Add(h.str(s, 0), h.str(s, 1));
		}
	}
}

public class InsightDataDBModuleOrder
{
	static Select _select;
	static List<string> _orders = null;
	public static List<string> Orders
	{
		get
		{
			if(_orders == null)
			{
				Load();
			}
			return _orders;
		}
	}
	public static void Load()
	{
		if(_select == null)
		{
			_select = new Select("ModuleOrder");
			_select.AddColumn("ModuleName");
			// List position follows the Order column.
			_select.OrderItems.Add(new OrderByItem(new SQLColumn(_select.From, "Order")));
		}

		var t = sql.Table(_select, "InsightData");
		_orders = new List<string>();
		foreach(DataRow s in t.Rows)
			_orders.Add(h.str(s, 0));
	}
}
public class InsightDataDBInstantQueue
{
	public static System.Data.DataTable Load(int siteId, string siteName)
	{
		var fs = new[] { "ExternalBatchId", "BatchGuid", "BatchName", "NextState", "NextQueue", "Priority", "SiteName", "SiteId" } ;
		var s = new Select(InsightDataDB.InstantQueue.Insert.Table.Name) ;
		foreach(var f in fs)
			s.AddColumn(new SQLColumn(s.From, f)) ;
		// Rows are filtered only when siteId is non-negative and siteName is not blank; otherwise
		// every row is returned. The filter uses the last two columns added, SiteId and SiteName,
		// so the tail of the field array must keep that order.
		if(siteId >= 0 && !string.IsNullOrWhiteSpace(siteName))
			s.Where = new SQLMathExpression(s.Columns[s.Columns.Count - 1], SQLOperator.Equal, new SQLConstant(siteId), SQLOperator.And, s.Columns[s.Columns.Count - 2], SQLOperator.Equal, new SQLConstant(siteName));

		return sql.Table(s, "InsightData");
	}


	 
}
public class InsightDataDBBatchClass
{
	class BatchClassRecord
	{
		public string BatchClassName;
	}

	static Select _hob = null ;
	static Select _bc = null;

	static HashSet<string> _list = null;

	static InsightDataDB.Writer BatchClassWriter = new InsightDataDB.Writer("BatchClass", "BatchClassName");
	static object _lockFlag = new object();

	public static HashSet<string> List
	{
		get
		{
			if(_list == null)
				Load();
			return _list;
		}
	}

	public static void Save(string batchClass)
	{
		// Lock-free fast path; on a miss the check is repeated after reloading inside the lock, so
		// two callers in this process do not both write the same name.
		if(_list != null && _list.Contains(batchClass))
			return;

		lock(_lockFlag)
		{
			Load();
			if(_list != null && _list.Contains(batchClass))
				return;

			BatchClassWriter.ClearBuffers();
			BatchClassWriter.Buffer(new BatchClassRecord { BatchClassName = batchClass });	// Sent to database by thread
			try
			{
				using(var c = sql.Connection("InsightData"))
				{
					using(var t = sql.Transaction(c))
					{
						BatchClassWriter.Write(t);
						t.Commit();

						// The name joins the cache only after commit; on failure the error is
						// logged and a later Save tries again.
						if(_list == null)
							_list = new HashSet<string>();
						_list.Add(batchClass);
					}
				}
			}
			catch(Exception e)
			{
				Log.Error(e, "Failed to save received batch class info");
			}
		}
	}

	public static void Load()
	{
		if(_bc == null)
		{
			_bc = new Select("BatchClass");
			_bc.Distinct = true;
			var bcf = _bc.AddColumn("BatchClassName");
			_bc.Where = new SQLMathExpression(bcf, SQLOperator.IsNotNull);
		}

		var r = sql.Table(_bc, "InsightData");
		_list = new HashSet<string>();
		bool empty = false;
		// With no names in BatchClass, falls back to distinct names from HistoryOfBatch received
		// within the last Processor.UnfinishedBatchTimeLimit seconds and marks the result as taken
		// from history. Example: a limit of 3600 keeps batches received in the last hour.
		if(r == null || r.Rows.Count == 0)
		{
			if(_hob == null)
			{
				_hob = new Select("HistoryOfBatch");
				_hob.Distinct = true;
				_hob.AddColumn("BatchClassName");
			}
			// Rebuilt on every call because the cutoff moves with the clock.
			_hob.Where = new SQLMathExpression(new SQLColumn(_hob.From, "ReceivedTime"), SQLOperator.Greater, new SQLParameter(DbType.DateTime, DateTime.Now.AddSeconds(-Processor.UnfinishedBatchTimeLimit)));
			r = sql.Table(_hob, "InsightData");
			empty = true;
		}
		if(r != null && r.Rows.Count > 0)
		{
			foreach(DataRow s in r.Rows)
			{
				var b = h.str(s, 0);
				if(!_list.Contains(b))
					_list.Add(b);
			}
			// Only the main instance seeds BatchClass from history, and it re-queries under the
			// lock so rows are written only if the table is still empty.
			if(empty && StageDB.IsMainInstance)
			{
				lock(_lockFlag)
				{

					r = sql.Table(_bc, "InsightData");
					if(r == null || r.Rows.Count == 0)
					{
						BatchClassWriter.ClearBuffers();
						foreach(var bc in _list)
							BatchClassWriter.Buffer(new BatchClassRecord { BatchClassName = bc });	// Sent to database by thread
						try
						{
							using(var c = sql.Connection("InsightData"))
							{
								using(var t = sql.Transaction(c))
								{
									BatchClassWriter.Write(t);
									t.Commit();
								}
							}
						}
						catch(Exception e)
						{
							Log.Error(e, "Failed to save received batch class history info");
						}
					}
				}
			}
		}
	}


}
public class InsightDataDBModuleBatchClass
{
	static InsightDataDB.Writer _writer = new InsightDataDB.Writer("ModuleWithBatchClass_01", "ModuleName");
	static object _lockFlag = new object();

	static Select _select = null;
	/// <summary>
	/// Module name mapped to its distinct batch class names.
	/// </summary>
	static Dictionary<string, List<string>> _map = null;

	public static Dictionary<string, List<string>> Map
	{
		get
		{
			if(_map == null)
				Load();
			return _map;
		}
	}

	public static void Load()
	{
		if(_select == null)
		{
			_select = new Select("ModuleWithBatchClass_01");
			_select.Distinct = true;
			_select.AddColumn("ModuleName");
			_select.AddColumn("BatchClassName");
		}

		var r = sql.Table(_select, "InsightData");
		_map = new Dictionary<string, List<string>>();
		foreach(DataRow s in r.Rows)
		{
			var m = h.str(s, 0);
			var c = h.str(s, 1);
			List<string> l;
			if(!_map.TryGetValue(m, out l))
				_map.Add(m, l = new List<string>());
			if(!l.Contains(c))
				l.Add(c);
		}
	}

	public static void Save(string m, string cl)
	{
		List<string> l = null ;
		// Same double check as batch class saving: quick test first, then a reload and retest
		// under the lock.
		if(_map != null && _map.TryGetValue(m, out l) && l.Contains(cl) )
			return ;

		lock(_lockFlag)
		{
			Load() ;
			if( _map != null)
			{
				if(_map.TryGetValue(m, out l))
					if(l.Contains(cl))
						return ;
			}

			_writer.ClearBuffers() ;
			_writer.Buffer(new { ModuleName = m, BatchClassName = cl }) ;	// Sent to database by thread
			try
			{
				using(var c = sql.Connection("InsightData"))
				{
					using(var t = sql.Transaction(c))
					{
						_writer.Write(t) ;
						t.Commit() ;
						if(_map == null)
							_map = new Dictionary<string, List<string>>() ;
						// For a module with no entry, the map gets a copy of a list holding cl and
						// l points to the original, so the check below finds cl and no trace is
						// logged.
						if(l == null) _map.Add(m, new List<string>(l = new List<string> { cl })) ;
						if(!l.Contains(cl))
						{
							l.Add(cl) ;
							Log.Trace("ModuleBatchClass", m, cl) ;
						}
					}
				}
			}
			catch(Exception e)
			{
				Log.Error(e, "Failed to save received module batch class info") ;
			}
		}
	}
}
public class InsightDataDBSecureField
{
	static Dictionary<string, bool> _list = null;

	static Select _select = null;
	/// <summary>
	/// Invariant, case-insensitive; used for the dictionary keys and for spotting repeated names in
	/// Load.
	/// </summary>
	static StringComparer _comparer = StringComparer.Create(System.Globalization.CultureInfo.InvariantCulture, true);

	public static void Load()
	{
		_list = new Dictionary<string, bool>(_comparer);

		if(_select == null)
		{
			_select = new Select("FieldDictionary");
			_select.AddColumn("FieldName");
			_select.AddColumn("MakeSecure");
			// The loop below keeps only the first row of each run of equal names, so it relies on
			// this ordering to group them.
			_select.OrderItems.Add(new OrderByItem(1));
		}

		using(var r = sql.ReaderWithCloseConnection(_select, "InsightData"))
		{
			string lfn = null;
			while(r.Read())
			{
				var fn = h.str(r, 0);
				// Example: rows (a, true), (A, false), (b, false) give a = true and b = false.
				if(!_comparer.Equals(fn, lfn))
				{
					_list[fn] = h.bit(r, 1);
					lfn = fn;
				}
			}
		}
	}

	public static string[] GetSecure()
	{
		if( _list == null)
			Load();

		return _list.Where(x => x.Value).Select(x => x.Key).ToArray() ;
	}

	public static bool IsSecure( Field f)
	{
		bool s ;
		if( _list != null)
		{
			// Before any Load, every field is reported as not secure and no load is triggered.
			if(_list.TryGetValue(f.FieldName, out s))
				return s ;
		}
		// If we don't know about the field - it is not secure, Admin will have to fix it.
		return false ;
	}

	public static void Save(Field2 f, InsightDataDB.Writer w)
	{
		var fn = f.Field.FieldName;
		// Requires Load to have run. A new name is cached as not secure and buffered once; known
		// names are skipped.
		if( _list.ContainsKey(fn))
			return ;
		_list.Add(fn, false);

		w.Buffer(f, f.Field) ;	// Sent to database by thread
		Log.Trace("Field", fn) ;
	}
}
public class InsightDataDBSpecialField
{
	static Select _select;
	public static string Field;
	public static void Load()
	{
		if(_select == null)
		{
			_select = new Select("Special Fields");
			_select.Distinct = true;
			_select.AddColumn("Vendor");
		}
		// Null becomes empty, so callers get a string without checking for null.
		Field = sql.String(_select, "InsightData");
		if(Field == null)
			Field = "";
	}
}
public class InsightDataDBExecutionPlanRunHistory
{
	private const string StartedState = "Started";

	private static Select _select = null;
	private static string m_strLastState = "";

	public static bool IsPlanRunning
	{
		get
		{
			// Queries only when Processor.SkipWritingWhenEPIsRunning is set. An empty result keeps
			// the previously read state in force.
			if(Processor.SkipWritingWhenEPIsRunning)
			{
				if(_select == null)
				{
					_select = new Select("ExecutionPlanInfo");
					_select.AddColumn("State");
				}
				var r = sql.Table(_select, "InsightData");
				if(r != null && r.Rows.Count > 0)
				{
					m_strLastState = h.str(r.Rows[0], 0);
				}

				if(StartedState.Equals(m_strLastState))
					return true;
			}

			return false;
		}
	}
}
public class InsightDataDBIngestionField
{
	static Select _select;
	public static string Field;
	public static void Load()
	{
		if(_select == null)
		{
			_select = new Select("Ingestion Field Name");
			_select.Distinct = true;
			_select.AddColumn("Name");
		}
		// Null becomes empty, as with the special field value.
		Field = sql.String(_select, "InsightData");
		if(Field == null)
			Field = "";
	}
}

}
