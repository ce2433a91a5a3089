/*
 * Holds the state of one job run: its executors, database connections, per-object metadata
 * containers kept in Times, and the temporary tables used for documents. GetConnection keeps one
 * open connection per id, falls back to connections supplied through AddExternalConnection
 * (matched by ConnectionInformation), or opens an uncached one when createNew is set. Close closes
 * only the cached connections. GetRecordContainer, GetConnection and GetTimes lock the container
 * object, while the on-demand table methods lock their own dictionary, so the snapshots returned
 * by GetTimes and GetOnDemandTables do not change when other threads add entries later.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseManager;

namespace IxbeDor.Insight.Storage
{
	public class ExecutionContainer
	{
		private readonly Guid _id;
		private readonly JobSettings _settings;
		private Guid _batchId;
		private ExecutionPlan _executionPlan;
		private bool _keepDate;
		private readonly List<IExecutor> _executers = new List<IExecutor>();
		/// <summary>
		/// Connections opened by GetConnection and cached per id; these are the only ones Close
		/// closes.
		/// </summary>
		private readonly Dictionary<Guid, IDbConnection> _connections = new Dictionary<Guid, IDbConnection>();
		/// <summary>
		/// Connections supplied by the caller; Close leaves them open, and lookups depend on how
		/// ConnectionInformation compares keys.
		/// </summary>
		private readonly Dictionary<ConnectionInformation, IDbConnection> _externalConnections = new Dictionary<ConnectionInformation, IDbConnection>();
		private readonly Dictionary<Guid, InfoContainer> _times = new Dictionary<Guid, InfoContainer>();
		private Guid _dataDBId;
		private DataSource _dataDBInfo;
		private LastEventTime _saveLastEventTimeAsFrom;
		private HashSet<TableDescription> _createdRecordTable = new HashSet<TableDescription>();
		/// <summary>
		/// Maps a document id to the temporary table holding its data during this run.
		/// </summary>
		private readonly Dictionary<Guid, TableDescription> _onDemandTables = new Dictionary<Guid, TableDescription>();

		public ExecutionContainer()
		{ }


		public ExecutionContainer(Guid id, JobSettings settings)
		{
			_id = id;
			_settings = settings;
		}

		public Guid DataDBId
		{
			get { return _dataDBId; }
			set { _dataDBId = value; }
		}

		public Guid ID
		{
			get { return _id; }
		}

		public JobSettings Settings
		{
			get { return _settings; }
		}

		public List<IExecutor> Executers
		{
			get { return _executers; }
		}

		public Dictionary<Guid, InfoContainer> Times
		{
			get { return _times; }
		}

		public HashSet<TableDescription> CreatedRecordTable
		{
			get { return _createdRecordTable; }
			set { _createdRecordTable = value; }
		}

		public Guid BatchId
		{
			get { return _batchId; }
			set { _batchId = value; }
		}

		public ExecutionPlan ExecutionPlan
		{
			get { return _executionPlan; }
			set { _executionPlan = value; }
		}

		public bool KeepDate
		{
			get { return _keepDate; }
			set { _keepDate = value; }
		}

		public LastEventTime SaveLastEventTimeAsFrom
		{
			get { return _saveLastEventTimeAsFrom; }
			set { _saveLastEventTimeAsFrom = value; }
		}

		/// <summary>
		/// Returns the stored container for the id, or a new one; with add false the new container
		/// is not stored, so each such call returns a fresh instance and its changes are not kept
		/// in Times.
		/// </summary>
		public InfoContainer GetRecordContainer(Guid id, EExecuteObject isRecord, bool add=true)
		{
			lock (this)
			{
				if (!_times.ContainsKey(id))
				{
					var record = new InfoContainer(isRecord, id);
					if (add)
					{
						_times.Add(id, record);
					}
					return record;
				}
				return _times[id];
			}
		}

		public IEnumerable<IDbConnection> GetConnections()
		{
			return _connections.Values;
		}

		/// <summary>
		/// Widens each field's stored range with the result's range. Example: stored 10:00–11:00
		/// and new 09:30–10:30 give 09:30–11:00; a field seen for the first time is stored as
		/// given.
		/// </summary>
		public void StoreRecordInformation(ExecuteResult executeResult, InfoContainer container)
		{
			foreach (var time in executeResult.Times)
			{
				if (!container.RecordTimes.ContainsKey(time.Key))
				{
					container.RecordTimes.Add(time.Key, time.Value );
				}
				else
				{
					Pair<DateTime, DateTime> pair = container.RecordTimes[time.Key];
					Pair<DateTime, DateTime> newPair = time.Value;
					if (pair.First > newPair.First)
					{
						pair.First = newPair.First;
					}
					if (pair.Second < newPair.Second)
					{
						pair.Second = newPair.Second;
					}
				}
			}
		}



		/// <summary>
		/// Returns the first executor in list order that is a T, or null when none matches.
		/// </summary>
		public IExecutor GetExecuter<T>()
			where T : IExecutor
		{
			foreach (var executer in _executers)
			{
				if (executer is T)
				{
					return (T)executer;
				}
			}
			return null;
		}

		public void AddExternalConnection(ConnectionInformation connectionInformation, IDbConnection connection)
		{
			_externalConnections.Add(connectionInformation,connection);
		}


		/// <summary>
		/// Lookup order is createNew, then the cache by connectionId, then external connections by
		/// information, then a newly opened connection cached under connectionId. connectionCreated
		/// is true only in the createNew case, where the connection is not cached and Close will
		/// not close it.
		/// </summary>
		public IDbConnection GetConnection(Guid connectionId, ConnectionInformation information, out bool connectionCreated, bool createNew = false)
		{
			lock (this)
			{
				connectionCreated = false;
				if (createNew)
				{
                    IDbConnection connection = ConnectionManager.GetDBConnection(information);
					ConnectionManager.OpenConnection(connection, information);
					connectionCreated = true;
					return connection;
				}
				if (_connections.ContainsKey(connectionId))
				{
					return _connections[connectionId];
				}
				if (_externalConnections.ContainsKey(information))
				{
					return _externalConnections[information];
				}
				IDbConnection cachedConnection = ConnectionManager.GetDBConnection(information);
				ConnectionManager.OpenConnection(cachedConnection, information);
				_connections.Add(connectionId, cachedConnection);
				return cachedConnection;
			}
		}

		/// <summary>
		/// Closes the cached connections without removing them from the dictionary; external and
		/// createNew connections stay open.
		/// </summary>
		public void Close()
		{
			foreach (var connection in GetConnections())
			{
				connection.Close();
			}
		}

		public bool CancelExecutionIfAnyStepFails
		{
			// Without an execution plan the run is treated as cancel-on-failure.
			get { return ExecutionPlan == null || ExecutionPlan.Scheduling.CancelExecutionIfAnyStepFails; }
		}

		public bool StartDateAllreadySet { get; set; }

		/// <summary>
		/// Registers the temporary table a document's data was loaded into during this run.
		/// </summary>
		public void AddOnDemandTable(IIdentifiable document, TableDescription table)
		{
			// Assigning by index replaces any earlier table registered for the same document.
			lock (_onDemandTables)
				_onDemandTables[document.Id] = table;
		}

		/// <summary>
		/// Forgets a document's temporary table (its data is in its own table again).
		/// </summary>
		public void RemoveOnDemandTable(IIdentifiable document)
		{
			lock (_onDemandTables)
				_onDemandTables.Remove(document.Id);
		}

		/// <summary>
		/// The run's metadata containers (a snapshot of Times).
		/// </summary>
		public InfoContainer[] GetTimes()
		{
			// Copies the values under the same lock GetRecordContainer uses, so a container added
			// later is not in the returned array.
			lock (this)
				return new List<InfoContainer>(_times.Values).ToArray();
		}

		/// <summary>
		/// The temporary tables registered so far (a snapshot).
		/// </summary>
		public OnDemandTables GetOnDemandTables()
		{
			// OnDemandTables gets its own copy of the dictionary, so tables registered or removed
			// afterwards do not affect it.
			lock (_onDemandTables)
				return new OnDemandTables(new Dictionary<Guid, TableDescription>(_onDemandTables));
		}

		public DataSource DataDBInfo
		{
			get { return _dataDBInfo; }
			set { _dataDBInfo = value; }
		}
	}
}
