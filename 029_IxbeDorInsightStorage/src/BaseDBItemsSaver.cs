/*
 * Buffers rows in memory and writes them to one table in batches through a FastInsert query. A
 * subclass sets _insertQuery and feeds rows through AddRowValue. The DBItemsSaver passed to the
 * constructor registers the instance, then calls Save and reads Count and LastSaveTime to decide
 * when to flush. _lock guards only the pending list, while _dbProcessingLock covers a whole flush,
 * so two flushes never run at once but rows can still be added during one. Save runs inside
 * Transaction when one is set, otherwise on the connection given at construction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DatabaseManager;
using log4net;

namespace IxbeDor.Insight.Storage
{
	public abstract class BaseDBItemsSaver : IDBItemsStorage
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof (BaseDBItemsSaver));
		protected readonly ConnectionInformation _db;
		/// <summary>
		/// Must be assigned by the subclass before the first Save; each flush loads the batch into
		/// it and clears it again after a successful insert.
		/// </summary>
		protected FastInsert _insertQuery;
		private readonly IDbConnection _connection;
		private readonly DBItemsSaver _saverManager;
		private readonly object _dbProcessingLock = new object();
		private readonly object _lock = new object();
		private List<object[]> _values = new List<object[]>();
		/// <summary>
		/// Starts at construction time, so the manager's timeout is measured from creation until
		/// the first flush.
		/// </summary>
		private DateTime _lastSaveTime = DateTime.Now;

		public BaseDBItemsSaver(ConnectionInformation information, IDbConnection connection, DBItemsSaver saver)
		{
			_saverManager = saver;
			if(_saverManager != null)
			{
				_saverManager.Register(this);
			}
			_db = information;
			_connection = connection;
		}

		public DateTime LastSaveTime
		{
			get { return _lastSaveTime; }
			private set { _lastSaveTime = value; }
		}

		public IDbTransaction Transaction { get; set; }

		/// <summary>
		/// Read under the same lock as AddRowValue and the list swap in Save, so the manager sees a
		/// consistent size.
		/// </summary>
		public int Count
		{
			get
			{
				lock(_lock)
				{
					return _values.Count;
				}
			}
		}


		public void LogError(Exception exception)
		{
		}


		public void Save()
		{
			lock(_dbProcessingLock)
			{
				List<object[]> valuesToSave;
				lock(_lock)
				{
					// Swapping in a fresh list lets writers keep adding while this batch goes to
					// the database; rows taken here are put back if the insert throws.
					valuesToSave = _values;
					_values = new List<object[]>();
				}
				if(valuesToSave.Count <= 0)
				{
					return;
				}
				// Set before the insert runs, so a failed insert still restarts the timeout clock
				// even though its rows return to the buffer.
				LastSaveTime = DateTime.Now;
				_insertQuery.SetRange(valuesToSave);

				try
				{
					if(Transaction == null)
					{
						SQLQueryExecutor.ExecuteNonQuery(_db, _connection, _insertQuery);
					}
					else
					{
						SQLQueryExecutor.ExecuteNonQuery(_db, _insertQuery, Transaction);
					}
				}
				catch
				{
					// The batch goes back in front of the rows added meanwhile, so the next flush
					// writes it again.
					lock(_lock)
					{
						_values.InsertRange(0, valuesToSave);
					}
					throw;
				}
				// Only reached after a successful insert, because the catch block rethrows.
				_insertQuery.ClearAllValues();
			}
		}

		/// <summary>
		/// Rows are appended in call order and wait in the buffer until the next Save swaps the
		/// list out.
		/// </summary>
		protected void AddRowValue(object[] aRowObject)
		{
			lock(_lock)
			{
				_values.Add(aRowObject);
			}
		}
	}
}
