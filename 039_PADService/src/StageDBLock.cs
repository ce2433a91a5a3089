using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DBCore.SQLLayer;
using System;
using System.Data;
using SQLLayer = IxbeDor.Insight.DBCore.SQLLayer;

namespace PADService
{
	/// <summary>
	/// tblLock holds exactly one row. An empty Machine means the lock is free; otherwise it names
	/// the holder. Time records the last claim or release.
	/// </summary>
	public class StageDBLock
	{
		#region Data

		private static IxbeDor.Insight.DBCore.SQLLayer.Select _select = null;

		private static IxbeDor.Insight.DBCore.SQLLayer.Select GetLockSelect()
		{
			if (_select == null)
			{
				_select = new IxbeDor.Insight.DBCore.SQLLayer.Select("tblLock");
				_select.AddColumn("Machine");
				_select.AddColumn("Time");
			}
			return _select;
		}

		#endregion

		#region Methods

		public static void CreateIfNotExists()
		{
			if (sql.Exists("tblLock", "Master"))
				return;

			// The table is seeded with a single free row, because Acquire and Release refuse to
			// run unless exactly one row exists.
			SQLLayer.CreateTable create = new SQLLayer.CreateTable("tblLock", false);
			create.AddColumn("Machine", DbType.String, 99, true);
			create.AddColumn("Time", DbType.DateTime, false);

			sql.Create(create, "Master");

			IxbeDor.Insight.DBCore.SQLLayer.Insert insert = new SQLLayer.Insert("tblLock", new string[] { "Machine", "Time" });
			var row = new IxbeDor.Insight.DBCore.SQLLayer.ISQLExpression[insert.Columns.Count];
			row[0] = new IxbeDor.Insight.DBCore.SQLLayer.SQLParameter(DbType.String, "");
			row[1] = new IxbeDor.Insight.DBCore.SQLLayer.SQLParameter(DbType.DateTime, System.DateTime.UtcNow);
			insert.AddRow(row);

			sql.Insert(insert, "Master");
		}

		/// <summary>
		/// With the default until, a lock is stale when its Time is older than now minus 2 ×
		/// StageDB.MaxWait seconds. For example, with MaxWait 30 at 12:00:00, a lock last touched
		/// before 11:59:00 is taken over.
		/// </summary>
		public static bool Acquire(DateTime until = default(DateTime)) // True if acquired
		{
			DataTable tbl = sql.Table(GetLockSelect(), "Master");
			if (tbl.Rows.Count != 1)
			{
				Log.Error(null, "Missing tblLock record or more than one record?!");
				return false;
			}

			DataRow row = tbl.Rows[0];
			string machine = h.str(row, 0);
			DateTime? time = h.d(row, 1);

			if (until == default(DateTime))
				until = System.DateTime.UtcNow.AddSeconds(-StageDB.MaxWait * 2);

			if (String.IsNullOrEmpty(machine) || time.Value < until)  // if the record is free or stale (seems no one is waiting for it)
			{
				// The Where lets the claim through only while the lock is still free, stale or
				// this machine's, so a claim another machine wrote since the read is kept. The
				// claim time is fixed once, when the update is built.
				IxbeDor.Insight.DBCore.SQLLayer.Update update = new IxbeDor.Insight.DBCore.SQLLayer.Update("tblLock");
				update.AddColumn("Machine", DbType.String, StageDB.MachineName);
				update.AddColumn("Time", DbType.DateTime, System.DateTime.UtcNow);
				update.Where = new SQLLayer.SQLMathExpression(
					new SQLLayer.SQLColumn(update.Table, "Machine"), SQLLayer.SQLOperator.IsNull, SQLLayer.SQLOperator.Or,
					new SQLLayer.SQLColumn(update.Table, "Machine"), SQLLayer.SQLOperator.Equal, new SQLLayer.SQLParameter(DbType.String, ""), SQLLayer.SQLOperator.Or,
					new SQLLayer.SQLColumn(update.Table, "Time"), SQLLayer.SQLOperator.Less, new SQLLayer.SQLParameter(DbType.DateTime, until), SQLLayer.SQLOperator.Or,
					new SQLLayer.SQLColumn(update.Table, "Machine"), SQLLayer.SQLOperator.Equal, new SQLLayer.SQLParameter(DbType.String, StageDB.MachineName));

				// Write the claim, then re-read it. Another machine's name means that machine won
				// the race. An empty name repeats the write. If this machine already holds a stale
				// lock, the body never runs and Time is not refreshed.
				while (machine != StageDB.MachineName)
				{
					sql.Update(update, "Master");

					tbl = sql.Table(GetLockSelect(), "Master");
					if (tbl.Rows.Count != 1)
					{
						Log.Error(null, "Missing tblLock record or more than one record?!");
						return false;
					}

					machine = h.str(tbl.Rows[0], 0);
					if (!String.IsNullOrEmpty(machine) && machine != StageDB.MachineName)
					{
						Log.Info(null, "Failed to acquire DB lock because it is taken by {0}", machine);
						return false;
					}
				}

				return true;
			}
			else
				if (machine != StageDB.MachineName)
			{
				Log.Trace($"DB is locked", machine);
				return false;
			}
			else // already aquired?
			{
				Log.Error(null, "Tried to acquire lock for second time?");
				return true;
			}
		}

		public static void Release()
		{
			DataTable tbl = sql.Table(GetLockSelect(), "Master");
			if (tbl.Rows.Count != 1)
			{
				Log.Error(null, "Missing tblLock record or more than one record?!");
				return;
			}

			DataRow row = tbl.Rows[0];
			string machine = h.str(row, 0);
			DateTime? time = h.d(row, 1);

			// An empty Machine means the lock is already free, so releasing it does nothing.
			if(String.IsNullOrEmpty(machine))
				return;  // release of not acquired is OK

			// Only the holder clears the lock. Another machine's lock is left untouched.
			if (machine == StageDB.MachineName)
			{
				IxbeDor.Insight.DBCore.SQLLayer.Update update = new IxbeDor.Insight.DBCore.SQLLayer.Update("tblLock");
				update.AddColumn("Machine", DbType.String, "");
				update.AddColumn("Time", DbType.DateTime, System.DateTime.UtcNow);		// set time to indicate the time of when it is released. Time is used to signal that we WANT the lock. If we do not refresh the time we can reasonably assume that the lock holder has gone away

				sql.Update(update, "Master");
			}
			else
				Log.Error(null, "Tried to release other instance lock?");
		}

		#endregion
	}
}
