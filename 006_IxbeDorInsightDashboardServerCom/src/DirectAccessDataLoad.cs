/*
 * Runs data-load work against one relational database. This covers session setup and teardown,
 * creating load tables and their indexes, deleting rows that a new batch overwrites, reading batch
 * date ranges, single-row inserts and updates, swapping or refilling tables, and handing process,
 * batch and task work to other managers. StartSession opens a connection and stores it with the
 * document loader and storage. Most operations call GetDataConnection, which hands back that
 * stored connection only while one-connection mode is on; otherwise many methods open a temporary
 * connection and close it in a finally block. StartSession must run before any method that reads
 * DocumentLoader or Storage. EndSession or Dispose releases the stored connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Logs;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.Process.Interfaces;
using IxbeDor.Insight.DataDefs.Query2;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.StateEngine.ProcessScheduler;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataFileProcessor.FtpDownloader;
using IxbeDor.Insight.DataFileProcessor.ParsingEngine;
using IxbeDor.Insight.Storage.RecordsStorage;
using IxbeDor.Insight.Storage.TranslationTablesStorage;
using log4net;

namespace IxbeDor.Insight.DashboardServer.Common
{
	public class DirectAccessDataLoad : IDataLoad, IUpdateRow, IDisposable
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(DirectAccessDataLoad));

		/// <summary>
		/// Connection opened by StartSession; GetDataConnection exposes it to callers only while
		/// _useOneConnection is true, and EndSession or Dispose releases it.
		/// </summary>
		private IDbConnection _dataConnection;

		private Guid _dataConnectionId;

		/// <summary>
		/// Defaults to true, so until SetUseOneConnection(false) is called every operation shares
		/// the session connection.
		/// </summary>
		private bool _useOneConnection = true;

		/// <summary>
		/// Backing cache for AllIndexNames; null until that property is first read.
		/// </summary>
		private IndexCollection _allIndexNames;

		private ProjectDefinition _project;

		/// <summary>
		/// Passed to each DataAccessManager this class builds, in RunBatch, GetJobErrors and
		/// RunTask.
		/// </summary>
		private readonly bool _allowFullPath;

		/// <summary>
		/// Loads every index name for the data connection on first read and caches it. Nothing in
		/// this class clears the cache, so later reads, including those after CreateTableIndexes,
		/// reuse that first result.
		/// </summary>
		private IndexCollection AllIndexNames
		{
			get
			{
				if (_allIndexNames == null)
				{
					_allIndexNames = ConnectionManager.GetAllIndexName(DataConnectionInformation);
				}

				return _allIndexNames;
			}
		}

		/// <summary>
		/// Only flips the mode flag; it neither opens nor closes the stored connection, so
		/// switching it off leaves that connection open but unused.
		/// </summary>
		public void SetUseOneConnection(bool value)
		{
			_useOneConnection = value;
		}

		/// <summary>
		/// Set by the constructor and replaced by StartSession with the connection information the
		/// session was opened with.
		/// </summary>
		public ConnectionInformation DataConnectionInformation { get;private set; }

		public ConnectionInformation MetaConnectionInformation { get; set; }

		public IDocumentStorage Storage { get; private set; }

		/// <summary>
		/// Stores the connection without opening it; EndSession later disposes whatever was stored
		/// here.
		/// </summary>
		public void SetDataConnection(IDbConnection value)
		{
			_dataConnection = value;
		}

		/// <summary>
		/// Returns null whenever one-connection mode is off, even if a connection was stored.
		/// Callers then open a temporary connection of their own.
		/// </summary>
		public IDbConnection GetDataConnection()
		{
			if (!_useOneConnection)
			{
				return null;
			}

			return _dataConnection;
		}

		public IDocumentLoader DocumentLoader { get; private set; }

		public ComponentToken ComponentToken { get; set; }

		/// <summary>
		/// Kept from StartSession and passed to DataLoadTableProvider when a data-load table is
		/// created.
		/// </summary>
		private Guid SessionId { get; set; }
		
		public string TenantId { get; private set; }

        /// <summary>
        /// Opens no connection; DocumentLoader and Storage stay null until StartSession supplies
        /// them.
        /// </summary>
        public DirectAccessDataLoad(ConnectionInformation dataConnectionInfo, ProjectDefinition project, string tenantId, bool allowFullPath)
		{
			DataConnectionInformation = dataConnectionInfo;
			_project = project;
			_allowFullPath = allowFullPath;
			TenantId = tenantId;
		}
		
		/// <summary>
		/// Runs EndSession through Dispose(false) if a connection is still stored; any failure
		/// there is swallowed without logging.
		/// </summary>
		~DirectAccessDataLoad()
		{
			Dispose(false);
		}

		/// <summary>
		/// Ends the session only when a connection is stored. An exception is logged only on an
		/// explicit Dispose and is never rethrown.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			try
			{
				if (_dataConnection != null)
				{
					EndSession();
				}
			}
			catch (Exception ex)
			{
				if (disposing)
				{
					Logger.Error("Data load session close", ex);
				}
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(disposing: true);
		}

		#endregion

		#region IDataLoad Members

		public Guid ServerLogPId { get; set; }

		public Guid DataConnectionId
		{
			get
			{
				return _dataConnectionId; 
			}
			set
			{
				_dataConnectionId = value;
			}
		}

		/// <summary>
		/// Opens a new connection from the given information and makes it the session connection,
		/// replacing DataConnectionInformation as well. The tenant id tags log output until
		/// EndSession clears it.
		/// </summary>
		public void StartSession(Guid sessionId, ConnectionInformation connectionInformation, IDocumentLoader documentLoader, IDocumentStorage repository, Guid dataConnectionId, string tenantId)
		{
			SessionId = sessionId;
			MultiTenancyLogAppender.SetTenantId(tenantId);
			IDbConnection dataConnection = ConnectionManager.GetDBConnection(connectionInformation);
			ConnectionManager.OpenConnection(dataConnection, connectionInformation);
            DataConnectionInformation = connectionInformation;
			SetDataConnection(dataConnection);
			DocumentLoader = documentLoader;
			Storage = repository;
			DataConnectionId = dataConnectionId;
		}

		/// <summary>
		/// Disposes the session connection and clears it, Storage and the log tenant tag.
		/// DocumentLoader and DataConnectionInformation are kept, so the object can be given a new
		/// session.
		/// </summary>
		public void EndSession()
		{
			if (_dataConnection != null)
			{
				_dataConnection.Dispose();
			}

			SetDataConnection(null);
			Storage = null;
			MultiTenancyLogAppender.SetTenantId(null);
		}

		/// <summary>
		/// Loads the translation table by id through DocumentLoader, so a session must be started
		/// first. It then merges the events using the shared connection or, if none is exposed, a
		/// temporary one closed afterwards.
		/// </summary>
		public void MergeDimension(Guid ttDefinitionId, IEvent[] events)
		{
			TranslationTable tt = DocumentLoader.LoadDocument<TranslationTable>(ttDefinitionId);
			IDbConnection connection = GetDataConnection();
			bool connectionCreated = false;
			if (connection == null)
			{
				connectionCreated = true;
				connection = ConnectionManager.GetDBConnection(DataConnectionInformation);
				ConnectionManager.OpenConnection(connection, DataConnectionInformation);
			}

			try
			{
				BaseTranslationTablesDataProvider.Merge(tt, events, DataConnectionInformation, true, Storage, connection, null, null, null);
			}
			finally
			{
				if (connectionCreated)
				{
					connection.Close();
				}
			}
		}

		/// <summary>
		/// Computes the process over the interval with a ProcessManager bound to the shared or a
		/// temporary connection. The temporary connection is closed even when the calculation
		/// throws.
		/// </summary>
		public ProcessLoadResult CalculateProcess(DateTimeInterval interval, DataDefs.Process.Process process
			, bool includeRightBorder, IOnDemandTables onDemandTables)
		{
			IDbConnection connection = GetDataConnection();
			bool connectionCreated = false;
			if (connection == null)
			{
				connectionCreated = true;
				connection = ConnectionManager.GetDBConnection(DataConnectionInformation);
				ConnectionManager.OpenConnection(connection, DataConnectionInformation);
			}

			try
			{
				// The current time is read once per call and given to the manager as its reference
				// time.
				ProcessManager manager = new ProcessManager(connection, process, DataConnectionInformation, DateTimeOffset.Now, onDemandTables);
				return manager.CalculateProcess(interval, includeRightBorder);
			}
			finally
			{
				if (connectionCreated)
				{
					connection.Close();
				}
			}
		}

		/// <summary>
		/// Creates the data-load table named after this session. A database error comes back
		/// wrapped by ExceptionWrapFault rather than as the raw IxbeDorDBException.
		/// </summary>
		public TableDescription CreateDataLoadTable(IDimensionItemsHolder holder, bool createIdColumn = false)
		{
			try
			{
				// Locks on the shared connection so that only one thread uses it at a time. With
				// no shared connection each call locks its own new object, so such calls run
				// unserialized.
				lock (GetDataConnection() ?? new object())
				{
					return DataLoadTableProvider.CreateDataLoadTable(holder, Storage, SessionId, DataConnectionInformation, GetDataConnection(), createIdColumn);
				}
			}
			catch (IxbeDorDBException ex)
			{
				throw ExceptionWrapFault<IxbeDorDBException>.CreateException(ex);
			}
		}

        /// <summary>
        /// Creates the table's columns with no indexes; CreateTableIndexes adds them in a later,
        /// separate step.
        /// </summary>
        public void CreateTableWithoutIndexes(IDimensionItemsHolder record, TableDescription tablename, bool createIdColumn = false)
		{
			try
			{
				lock (GetDataConnection() ?? new object())
				{
					TableUpdaterUtil.CreateTableWithoutIndexes(
						record, Storage, DataConnectionInformation, tablename, GetDataConnection(), createIdColumn, true);
				}
			}
			catch (IxbeDorDBException ex)
			{
				throw ExceptionWrapFault<IxbeDorDBException>.CreateException(ex);
			}
		}

		/// <summary>
		/// Adds the table's indexes, checked against the cached AllIndexNames; isClustered stays
		/// null unless the caller picks one.
		/// </summary>
		public void CreateTableIndexes(IDimensionItemsHolder record, TableDescription tablename, bool? isClustered = null)
		{
			try
			{
				lock (GetDataConnection() ?? new object())
				{
					TableUpdaterUtil.CreateTableIndexes(
						record, Storage, DataConnectionInformation, tablename, GetDataConnection(), AllIndexNames, isClustered);
				}
			}
			catch (IxbeDorDBException ex)
			{
				throw ExceptionWrapFault<IxbeDorDBException>.CreateException(ex);
			}
		}

		/// <summary>
		/// Every entry is stored under ServerLogPId, so that property should be set before logging.
		/// </summary>
		public void AddServerLog(LogItem item)
		{
			ServerLogger.AddToLog(item, ServerLogPId, DataConnectionInformation);
		}

		public void ClearServerLog(int indays)
		{
			ServerLogger.ClearLog(indays, DataConnectionInformation);
		}

		/// <summary>
		/// A new HistoryDateManager is built on every call; no state is kept between calls.
		/// </summary>
		public List<HistoryItem> LoadHistoryData()
		{
			HistoryDateManager manager = new HistoryDateManager(DataConnectionInformation);
			return manager.LoadData();
		}

		public void SaveHistoryDate(HistoryItem item)
		{
			HistoryDateManager manager = new HistoryDateManager(DataConnectionInformation);
			manager.SaveHistoryDate(item);
		}

		/// <summary>
		/// Turns the existing indexes of the named tables on or off, optionally rebuilding them.
		/// Each progress message is written to the server log as an Info entry.
		/// </summary>
		public void SwitchExistIndexesByTableNames(IEnumerable<string> tableName, bool isActiveState, bool rebuild = false)
		{
			Action<string, Exception> write = delegate (string message, Exception ex)
			{
				LogItem logItem = new LogItem(EMessageLevel.Info, message, ex);
				AddServerLog(logItem);
			};
			ConnectionManager.SwitchIndex(DataConnectionInformation, GetDataConnection(), tableName, isActiveState, rebuild, write, AllIndexNames);
		}
		
		/// <summary>
		/// Counts the rows, then truncates the table in a second statement, and returns the count
		/// taken before truncation. For example, a table holding 250 rows returns 250 and is left
		/// empty.
		/// </summary>
		public int ClearAllItems(string tableName)
		{
			int count = int.Parse(SqlQueryExecutor.ExecuteScalar(DataConnectionInformation,
					new SqlSelect(tableName,
						new SqlFunction("COUNT(*)")))
				.ToString());
			SqlQueryExecutor.ExecuteScalar(DataConnectionInformation,
				new SqlTruncateTable(tableName));
			return count;
		}

		/// <summary>
		/// Deletes rows in tableName that the batch overwrites, using one of two modes. The
		/// connection is made here, is not the shared one, and is closed in the finally block
		/// whatever the outcome.
		/// </summary>
		public int DeleteOldItems(string tableName, List<Pair<string, ETypeKind>> overwriteColumns
			, EColumnsScheme columnsScheme, DateFilter overwriteDateFilter, bool includeEndDate, string fromColumnName
			, Guid batchId, bool byOverwriteDimension, string tableWithBatch = null)
		{
			IDbConnection connection = ConnectionManager.GetDBConnection(DataConnectionInformation);
			try
			{
				// Without a separate batch table, the batch's values are read from the target
				// table itself.
				if (string.IsNullOrEmpty(tableWithBatch))
				{
					tableWithBatch = tableName;
				}

				PredefinedColumnsScheme scheme = PredefinedColumnsScheme.GetScheme(columnsScheme);
				SqlDelete delete = new SqlDelete(tableName);
				// Per-dimension mode: each distinct combination of overwrite-column values gets
				// its own date span, not one shared date filter.
				if (byOverwriteDimension && overwriteColumns.Count > 0 && !string.IsNullOrEmpty(fromColumnName))
				{
					Logger.Info("Delete old values using Separate datetime values by dimension mechanism.");
					// Groups the batch rows by the overwrite columns and reads MIN and MAX of the
					// date column for each group; one result row equals one group.
					SqlSelect subSelect = new SqlSelect(tableWithBatch);
					subSelect.AddColumns(new ISqlExpression[] { new SqlFunction("MIN", new SqlColumn(subSelect.From, fromColumnName)), new SqlFunction("MAX", new SqlColumn(subSelect.From, fromColumnName)) });
					foreach (Pair<string, ETypeKind> column in overwriteColumns)
					{
						subSelect.AddColumn(column.First);
						subSelect.GroupBy.Add(new SqlColumn(subSelect.From, column.First));
					}

					if (!string.IsNullOrEmpty(scheme.BatchIdColumnName))
					{
						subSelect.Where.Items.Add(GetBatchIdCondition(scheme, subSelect.From, batchId));
					}

					bool added = false;
					// Joins with AND only if conditions already exist, so the clause never starts
					// with an operator.
					if (delete.Where.Items.Count > 0)
					{
						delete.Where.Items.Add(SqlOperator.And);
					}

					// Opens the bracket that wraps the OR list of per-group conditions.
					delete.Where.Items.Add(SqlOperator.LeftBracket);
					using (ReaderWrapper reader = SqlQueryExecutor.ExecuteReader(DataConnectionInformation, subSelect, connection))
					{
						while (reader.Read())
						{
							added = true;
							DateTime from = reader.GetDateTime(0), to = reader.GetDateTime(1);
							// Each group begins its own bracket holding the inclusive range MIN <=
							// date <= MAX.
							delete.Where.Items.Add(new ISqlOperand[]
							{
								SqlOperator.LeftBracket,
								delete.From.CreateColumn(fromColumnName), SqlOperator.GreaterOrEqual, new SqlConstant(from),
								SqlOperator.And,
								delete.From.CreateColumn(fromColumnName), SqlOperator.LessOrEqual, new SqlConstant(to)
							});

							for (int i = 0; i < overwriteColumns.Count; i++)
							{
								Pair<string, ETypeKind> column = overwriteColumns[i];
								// Reader columns 0 and 1 hold MIN and MAX, so overwrite column i
								// is read at index i + 2.
								object value = reader.GetValue(i + 2);
								if (delete.Where.Items.Count > 0)
								{
									delete.Where.Items.Add(SqlOperator.And);
								}

								// A NULL group value must be matched with IS NULL, since an =
								// comparison with NULL matches no row.
								if (value == DBNull.Value)
								{
									delete.Where.Items.Add(new ISqlOperand[]
									{
										new SqlColumn(delete.From, column.First), SqlOperator.IsNull,
									});
								}
								else
								{
									delete.Where.Items.Add(new ISqlOperand[]
									{
										new SqlColumn(delete.From, column.First), SqlOperator.Equal, new SqlConstant(value),
									});
								}
							}

							// Closes this group's bracket and adds OR before the next group.
							delete.Where.Items.Add(new ISqlOperand[] { SqlOperator.RightBracket, SqlOperator.Or });
						}

						if (added)
						{
							// Drops the OR that trails the last group. For example, with groups
							// Region=A spanning d1..d3 and Region=NULL spanning d2..d2, the clause
							// becomes ((date>=d1 AND date<=d3 AND Region=A) OR (date>=d2 AND
							// date<=d2 AND Region IS NULL)).
							delete.Where.Items.RemoveAt(delete.Where.Items.Count - 1);
						}
					}

					if (added)
					{
						delete.Where.Items.Add(SqlOperator.RightBracket);
					}
					else
					{
						// No group was read, so the lone opening bracket is removed and nothing is
						// deleted; the method returns 0 without running any DELETE.
						delete.Where.Items.RemoveAt(delete.Where.Items.Count - 1);
						return 0;
					}

					return SqlQueryExecutor.ExecuteNonQuery(DataConnectionInformation, delete, connection);
				}
				else
				{
					// Single-range mode: one date window from the filter, whose end is inclusive
					// only when includeEndDate is true.
					if (!string.IsNullOrEmpty(fromColumnName))
					{
						SqlOperator lessOperator = includeEndDate ? SqlOperator.LessOrEqual : SqlOperator.Less;
						if (delete.Where.Items.Count > 0)
						{
							delete.Where.Items.Add(SqlOperator.And);
						}
						delete.Where.Items.Add(new ISqlOperand[] {
							delete.From.CreateColumn(fromColumnName), SqlOperator.GreaterOrEqual, new SqlConstant(overwriteDateFilter.FromDate),
							SqlOperator.And,
							delete.From.CreateColumn(fromColumnName), lessOperator, new SqlConstant(overwriteDateFilter.ToDate)
						});
					}

					// For each overwrite column, a row is deleted only if its value appears among
					// the distinct values in the batch. The conditions are joined with AND, so a
					// row must match on every column.
					if (overwriteColumns.Count > 0)
					{
						foreach (Pair<string, ETypeKind> column in overwriteColumns)
						{
							SqlSelect subQuery = new SqlSelect(tableWithBatch, new string[] { column.First });
							subQuery.Distinct = true;
							if (!string.IsNullOrEmpty(scheme.BatchIdColumnName))
							{
								subQuery.Where.Items.Add(GetBatchIdCondition(scheme, subQuery.From, batchId));
							}

							if (delete.Where.Items.Count > 0)
							{
								delete.Where.Items.Add(SqlOperator.And);
							}

							delete.Where.Items.Add(SqlOperator.GetIn(new SqlColumn(delete.From, column.First), subQuery));
						}
					}

					try
					{
						return SqlQueryExecutor.ExecuteNonQuery(DataConnectionInformation, delete, connection);
					}
					catch (IxbeDorDBException ex)
					{
						throw ExceptionWrapFault<IxbeDorDBException>.CreateException(ex);
					}
				}
			}
			finally
			{
				connection.Close();
			}
		}

		/// <summary>
		/// Returns the MIN and MAX of the time column, limited to the batch when batchId is not
		/// empty. An empty time column name gives an empty interval without querying, and a NULL
		/// maximum, meaning no value was found, gives null.
		/// </summary>
		public DateTimeInterval GetDateRange(string tableName, Guid batchId, EColumnsScheme columnsScheme, string timeColumnName)
		{
			if (string.IsNullOrEmpty(timeColumnName))
			{
				return new DateTimeInterval();
			}

			// Builds a one-column subquery applying the given aggregate to the time column.
			SqlSelect GetSubSelect(string function)
			{
				SqlSelect subSelect = new SqlSelect(tableName);
				subSelect.Columns.Add(new SqlFunction(function, new SqlColumn(subSelect.From, timeColumnName)));
				// The prefix is the function name, so the MIN and MAX subqueries get different
				// alias prefixes.
				subSelect.AliasPrefix = function;
				return subSelect;
			}

			PredefinedColumnsScheme scheme = PredefinedColumnsScheme.GetScheme(columnsScheme);
			DateTimeInterval interval = new DateTimeInterval();
			SqlSelect query;
			// SQL Server with no batch filter selects the two aggregates as separate subqueries;
			// every other case uses one SELECT with both aggregates and a batch condition.
			if (DataConnectionInformation.DatabaseType == EDatabaseType.MS_SQL_Server && batchId == Guid.Empty)
			{
				query = new SqlSelect();
				query.Columns.Add(GetSubSelect("MIN"));
				query.Columns.Add(GetSubSelect("MAX"));
			}
			else
			{
				query = new SqlSelect(tableName);
				query.Columns.Add(new SqlFunction("MIN", new SqlColumn(query.From, timeColumnName)));
				query.Columns.Add(new SqlFunction("MAX", new SqlColumn(query.From, timeColumnName)));
				// With an empty batchId the condition is an empty operand array, so all rows are
				// read.
				query.Where.Items.Add(GetBatchIdCondition(scheme, query.From, batchId));
			}

			using (IDataReader reader = SqlQueryExecutor.ExecuteReader(DataConnectionInformation, query, GetDataConnection()))
			{
				if (reader.Read())
				{
					// A NULL minimum leaves From unset, while a NULL maximum makes the whole
					// result null.
					if (reader.GetValue(0) != DBNull.Value)
					{
						interval.From = (DateTime)reader.GetValue(0);
					}

					if (reader.GetValue(1) != DBNull.Value)
					{
						interval.To = (DateTime)reader.GetValue(1);
					}
					else
					{
						return null;
					}
				}
			}

			return interval;
		}

		/// <summary>
		/// Old-generation form: isTemporary is not read, the batch id already picks the rows the load wrote.
		/// </summary>
		public DateTimeInterval GetDateRange(string tableName, Guid batchId, EColumnsScheme columnsScheme, string timeColumnName, bool isTemporary)
		{
			return GetDateRange(tableName, batchId, columnsScheme, timeColumnName);
		}

		/// <summary>
		/// Old-generation data load: marks the rows of the batch valid (__IsValidValue). A data-load
		/// (temporary) table has no __IsValidValue column, so nothing is updated there.
		/// </summary>
		public void UpdateItems(string tableName, bool isTempTable, Guid bathId, EColumnsScheme columnsScheme)
		{
			if (isTempTable)
			{
				return;
			}

			PredefinedColumnsScheme scheme = PredefinedColumnsScheme.GetScheme(columnsScheme);
			SqlUpdate query = new SqlUpdate(tableName);
			query.AddColumn("__IsValidValue", new SqlParam(DbType.Boolean, true));
			// Every row carrying the batch id is marked valid through typed parameters.
			query.Where.Items.Add(new ISqlOperand[] { new SqlColumn(query.Table, scheme.BatchIdColumnName), SqlOperator.Equal, new SqlParam(DbType.Guid, bathId) });
			SqlQueryExecutor.ExecuteNonQuery(DataConnectionInformation, query, GetDataConnection());
		}

		/// <summary>
		/// Old-generation data load: removes the rows of the batch; in a data table only those not
		/// yet made valid by UpdateItems.
		/// </summary>
		public void DeleteItems(string tableName, bool isTempTable, Guid bathId, EColumnsScheme columnsScheme)
		{
			PredefinedColumnsScheme scheme = PredefinedColumnsScheme.GetScheme(columnsScheme);
			SqlDelete delete = new SqlDelete(tableName);
			delete.Where.Items.Add(new ISqlOperand[] { new SqlColumn(delete.From, scheme.BatchIdColumnName), SqlOperator.Equal, new SqlParam(DbType.Guid, bathId) });
			if (!isTempTable)
			{
				// In a data table only rows still marked invalid are removed, so rows already
				// validated by UpdateItems survive.
				delete.Where.Items.Add(new ISqlOperand[] { SqlOperator.And, new SqlColumn(delete.From, "__IsValidValue"), SqlOperator.Equal, new SqlParam(DbType.Boolean, false) });
			}
			SqlQueryExecutor.ExecuteNonQuery(DataConnectionInformation, delete, GetDataConnection());
		}

		/// <summary>
		/// Builds "batch column = batchId". An empty batchId yields an empty operand array, which
		/// callers add to a WHERE clause so that it adds no condition.
		/// </summary>
		private ISqlOperand[] GetBatchIdCondition(PredefinedColumnsScheme scheme, SqlTable table, Guid batchId)
		{
			if (batchId != Guid.Empty)
			{
				return new ISqlOperand[]{
					new SqlColumn(table, scheme.BatchIdColumnName),
					SqlOperator.Equal,
					new SqlConstant(batchId)
				};
			}
			else
			{
				return new ISqlOperand[0];
			}
		}

		/// <summary>
		/// Inserts one row with each column's typed value, shortened first by TryTruncate. It does
		/// not use the shared connection.
		/// </summary>
		public void InsertRow(string tableName, List<ColumnValue> values)
		{
			SqlInsert query = new SqlInsert(tableName);
			foreach (ColumnValue value in values)
			{
				object val = TryTruncate(value);

				query.AddColumn(value.Name);
				query.AddValue(value.Type, val);
			}

			SqlQueryExecutor.ExecuteNonQuery(DataConnectionInformation, query);
		}

		/// <summary>
		/// Updates the row whose key column equals key.Value through parameters; only the new
		/// values go through TryTruncate, never the key.
		/// </summary>
		public void UpdateRow(string tableName, List<ColumnValue> values, ColumnValue key)
		{
			SqlUpdate query = new SqlUpdate(tableName);
			foreach (ColumnValue val in values)
			{
				object value = TryTruncate(val);

				query.AddColumn(val.Name, new SqlParam(val.Type, value));
			}

			query.Where.Items.Add(new ISqlOperand[]{new SqlColumn(query.Table, key.Name),
				SqlOperator.Equal,
				new SqlParam(key.Type, key.Value)});

			SqlQueryExecutor.ExecuteNonQuery(DataConnectionInformation, query);
		}

		/// <summary>
		/// Shortens a value only when it is a string column marked IsTruncated and longer than the
		/// database's maximum string length. That limit is read from ConnectionManager on every
		/// call. For example, with a limit of 10, a 12-character string keeps its first 10
		/// characters; all other values pass through unchanged.
		/// </summary>
		private object TryTruncate(ColumnValue value)
		{
			int limit = ConnectionManager.GetMaxStringLength(DataConnectionInformation);
			object val = value.Value;
			if (value.IsTruncated && value.Type == DbType.String)
			{
				string str = val as string;
				if (str != null && str.Length > limit)
				{
					val = ((string)val).Substring(0, limit);
				}
			}
			return val;
		}

		public void SetProperty(string name, string value)
		{
			PropertyManager.SetProperty(name, value, DataConnectionInformation);
		}

		/// <summary>
		/// Runs the raw SQL with its parameters converted to SQL parameters, on the shared
		/// connection when one is exposed.
		/// </summary>
		public int DirectExecuteNonQuery(string sql, List<ColumnValue> parameters, bool useOneConnection)
		{
			return SqlDirectQueryExecutor.ExecuteNonQuery(DataConnectionInformation, sql, 
				GetDataConnection(), null, parameters.ToSqlParamList());
		}

		/// <summary>
		/// Hands the raw SQL and its converted parameters to QueryUtils, on the shared connection
		/// when one is exposed.
		/// </summary>
		public int DirectExecuteNonQueryWithReRunQuery(string sql, List<ColumnValue> par)
		{
			return QueryUtils.ExecuteNonQuery(GetDataConnection(), DataConnectionInformation, sql, QueryUtils.ConvertParamToContainer(par.ToSqlParamList()));
		}

		/// <summary>
		/// Reads at most one row: true means the query returned any row at all.
		/// </summary>
		public bool IsQueryReturnRow(string query, List<ColumnValue> parameters)
		{
			using (ReaderWrapper reader = SqlDirectQueryExecutor.ExecuteReader(DataConnectionInformation, query, GetDataConnection(), null, parameters.ToSqlParamList()))
			{
				if (!reader.Read())
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Drops the data-load table through DataLoadTableProvider, on the shared connection when
		/// one is exposed.
		/// </summary>
		public void DropTable(string tableName)
		{
			IDbConnection connection = GetDataConnection();
			DataLoadTableProvider.DropDataLoadTable(tableName, DataConnectionInformation, connection);
		}

		public bool IsTableExist(string tableName)
		{
			return DataConnectionInformation.IsTableExist(tableName);
		}

		/// <summary>
		/// Runs the rename on its own connection, not on the shared one.
		/// </summary>
		public void RenameTable(string tableName, string newTableName)
		{
			SqlQueryExecutor.ExecuteNonQuery(DataConnectionInformation, new SqlRenameTable(tableName, newTableName));
		}

		/// <summary>
		/// Rebuilds the named indexes of the table.
		/// </summary>
		public void RebuildIndexes(string tableName, List<string> indexNames)
		{
			ConnectionManager.RebuildIndex(tableName, indexNames, DataConnectionInformation, GetDataConnection());
		}

		/// <summary>
		/// True when the data source's connection equals the connection information this object
		/// loads into.
		/// </summary>
		public bool IsDeployConnection(DataSource connectionInformation)
		{
			return DataConnectionInformation.Equals(connectionInformation.Connection);
		}

		/// <summary>
		/// Bulk-saves the event rows into tableName, tagged with the batch id. It uses the shared
		/// connection or a temporary one, which is closed even if saving fails.
		/// </summary>
		public void Insert(Guid eventBatchId, List<object[]> events, string tableName, List<ColumnDescription> columns, bool generateValueForIdColumn = false)
		{
			IDbConnection connection = GetDataConnection();
			bool connectionCreated = false;
			// The connection was read before the lock; the lock target is taken from a second
			// GetDataConnection call.
			lock (GetDataConnection() ?? new object())
			{
				if (connection == null)
				{
					connectionCreated = true;
					connection = ConnectionManager.GetDBConnection(DataConnectionInformation);
					ConnectionManager.OpenConnection(connection, DataConnectionInformation);
				}

				try
				{
					// The saver gathers the rows and writes them all on Save; no transaction is
					// passed.
					FastEventRecordsSaver fastEventRecordsSaver = new FastEventRecordsSaver(DataConnectionInformation, null, connection, columns.ToSqlColumnList(), tableName, generateValueForIdColumn);
					fastEventRecordsSaver.AddEvents(events, eventBatchId);
					fastEventRecordsSaver.Save();
				}
				finally
				{
					if (connectionCreated)
					{
						connection.Close();
					}
				}
			}
		}

        /// <summary>
        /// Asks for a fresh connection only when neither the request nor this object uses a single
        /// connection; otherwise the request is left as it is.
        /// </summary>
        public ExecuteResult LoadDataForRecord(RecordExecutor executor, ExecuteRequest request)
        {
            if (!request.UseOneConnection && !_useOneConnection)
            {
                request.CreateNewConnection = true;
            }
            return executor.Execute(request);
        }

        /// <summary>
        /// Generates the record queries for the translation table and registers the data connection
        /// as an external connection in the execution container. It then reads the mapping events,
        /// passing this object for row updates.
        /// </summary>
        public IEvent[] DataLoadForDimension(IDocumentStorage storage, TranslationTable translationTable, List<ParameterContainer> getParameters, ExecutionContainer executionContainer, List<DataLoadFilter> filters, Guid rowId)
		{
			IOnDemandTables tables = executionContainer.GetOnDemandTables();
			QueryGenerator.GenerateRecordQueries(translationTable, storage, null, true, tables);
			executionContainer.AddExternalConnection(DataConnectionInformation, GetDataConnection());
			return TranslationTablesReader.ReadMappingEvents(storage, translationTable, getParameters, executionContainer, filters, rowId, this);
		}
        
		/// <summary>
		/// Uses the project argument, not the one given to the constructor, and returns the results
		/// of BatchManager.Parse.
		/// </summary>
		public IEnumerable<long> RunBatch(Guid batchId, ProjectDefinition project)
		{
			DataAccessManager dataAccessManager = new DataAccessManager(DataConnectionInformation, Storage, project, _allowFullPath);
			var fileAccessManager = new FileAccessManager(dataAccessManager.GetFilePathSettings());
			return BatchManager.Parse(batchId, dataAccessManager, fileAccessManager);
		}

		/// <summary>
		/// Formats up to count error entries of the job, one "time message" line each; the out id
		/// is not used further.
		/// </summary>
		public string GetJobErrors(long jobId, int count)
		{
			StringBuilder stringBuilder = new StringBuilder();
			long id;
			new DataAccessManager(DataConnectionInformation, Storage, _project, _allowFullPath).GetJobErrors(jobId, count, out id, 0L).ForEach(delegate (JobLogItemDS item)
			{
				stringBuilder.AppendLine($"{item.Time} {item.Message}");
			});
			return stringBuilder.ToString();
		}

		public void RunTask(Guid taskId)
		{
			new TaskRunner(new DataAccessManager(DataConnectionInformation, Storage, _project, _allowFullPath)).Run(taskId);
		}

		public int RemoveInvalidRows(string dbName)
		{
			return 0;
		}

		/// <summary>
		/// Sets CurrentTime to the database's current-time function in every Tasks row whose
		/// BatchId equals sessionId. It runs on its own connection.
		/// </summary>
		public void StoreTimeForTask(Guid sessionId)
		{
			ConnectionInformation connectionInformation = DataConnectionInformation;
			SqlUpdate sqlUpdate = new SqlUpdate("Tasks");
			sqlUpdate.AddColumn("CurrentTime", QueryUtils.GetCurrentTimeFunction());
			sqlUpdate.Where.Items.Add(new ISqlOperand[3]
			{
				new SqlColumn(sqlUpdate.Table, "BatchId"),
				SqlOperator.Equal,
				new SqlConstant(sessionId)
			});
			SqlQueryExecutor.ExecuteNonQuery(connectionInformation, sqlUpdate);
		}

		/// <summary>
		/// Returns the largest value of fieldName among rows whose __BatchId is sessionId. A NULL
		/// result, or one that is not a DateTime, gives null.
		/// </summary>
		public DateTime? GetMaxDate(string tableName, string fieldName, Guid sessionId)
		{
			SqlSelect sqlSelect = new SqlSelect(tableName);
			sqlSelect.AddColumn(new SqlFunction("MAX", new SqlColumn(sqlSelect.From, fieldName)));
			sqlSelect.Where.Items.Add(new ISqlOperand[3]
			{
				new SqlColumn(sqlSelect.From, "__BatchId"),
				SqlOperator.Equal,
				new SqlConstant(System.Data.DbType.Guid, sessionId)
			});
			lock (GetDataConnection() ?? new object())
			{
				return SqlQueryExecutor.ExecuteScalar(DataConnectionInformation, sqlSelect, GetDataConnection()) as DateTime?;
			}
		}

		/// <summary>
		/// Moves the data from sourceTable into the holder's table. With replaceTable the source
		/// table takes the destination's place, with a MySQL-specific path; otherwise the rows are
		/// copied into the existing destination.
		/// </summary>
		public void MoveData(TableDescription sourceTable, IDimensionItemsHolder holder, bool replaceTable = true)
		{
			if (sourceTable is null)
			{
				throw new ArgumentNullException(nameof(sourceTable));
			}
			if (holder is null)
			{
				throw new ArgumentNullException(nameof(holder));
			}
			if (replaceTable)
			{
				if (DataConnectionInformation.DatabaseType == EDatabaseType.MySql5)
				{
					ReplaceTableMySql(sourceTable.TableName, holder.DBName);
				}
				else
				{
					ReplaceTable(sourceTable.TableName, holder.DBName);
				}
			}
			else
			{
				// Copies the holder's columns plus __BatchId, in the same order for the SELECT and
				// the INSERT.
				string[] columns = holder.Items.Select(item => item.DBName)
					.Concat(new[] { "__BatchId" }).ToArray();
				ReplaceData(sourceTable.TableName, holder.DBName, columns);
			}
		}

		private void ReplaceTableMySql(string sourceTable, string destinationTable)
		{
			if (string.IsNullOrEmpty(sourceTable))
			{
				throw new ArgumentNullException(nameof(sourceTable));
			}
			if (string.IsNullOrEmpty(destinationTable))
			{
				throw new ArgumentNullException(nameof(destinationTable));
			}

			// A unique name, so the three-way rename cannot clash with an existing table.
			string tempTable = string.Format("DL_{0}", Guid.NewGuid());
			// Swaps the two tables in one RENAME statement: destination to temp, source to
			// destination, temp to source. For example, with S and D, the new data ends up as D
			// and the old D rows end up as S.
			var renameString = string.Format(
				"RENAME TABLE `{0}` TO `{1}`, `{2}` TO `{3}`, `{4}` TO `{5}`;",
				QuoteMySqlName(destinationTable), tempTable,
				QuoteMySqlName(sourceTable), QuoteMySqlName(destinationTable),
				tempTable, QuoteMySqlName(sourceTable));

			var renameQuery = new SqlDirectQuery(renameString, DataConnectionInformation);
			// After the swap the source name holds the old destination data, so dropping it
			// discards that data.
			var dropTable = new SqlDropTable(sourceTable);

			ExecuteInTransaction((connectionInfo, transaction) =>
			{
				SqlQueryExecutor.ExecuteNonQuery(connectionInfo, renameQuery, transaction);
				SqlQueryExecutor.ExecuteNonQuery(connectionInfo, dropTable, transaction);
			});
		}

		/// <summary>
		/// Doubles each backtick so the name stays inside its backtick-quoted identifier.
		/// </summary>
		private static string QuoteMySqlName(string name)
		{
			return name.Replace("`", "``");
		}

		/// <summary>
		/// Drops the destination and renames the source into its place, both inside one
		/// transaction.
		/// </summary>
		private void ReplaceTable(string sourceTable, string destinationTable)
		{
			if (string.IsNullOrEmpty(sourceTable))
			{
				throw new ArgumentNullException(nameof(sourceTable));
			}
			if (string.IsNullOrEmpty(destinationTable))
			{
				throw new ArgumentNullException(nameof(destinationTable));
			}

			SqlDropTable dropTable = new SqlDropTable(destinationTable);
			SqlRenameTable renameTable = new SqlRenameTable(sourceTable, destinationTable);

			ExecuteInTransaction((connectionInfo, transaction) =>
			{
				SqlQueryExecutor.ExecuteNonQuery(connectionInfo, dropTable, transaction);
				SqlQueryExecutor.ExecuteNonQuery(connectionInfo, renameTable, transaction);
			});
		}

		/// <summary>
		/// Empties the destination and refills it from the source inside one transaction while the
		/// destination's indexes are switched off.
		/// </summary>
		private void ReplaceData(string sourceTable, string destinationTable, string[] columns)
		{
			if (string.IsNullOrEmpty(sourceTable))
			{
				throw new ArgumentNullException(nameof(sourceTable));
			}
			if (string.IsNullOrEmpty(destinationTable))
			{
				throw new ArgumentNullException(nameof(destinationTable));
			}
			if (columns is null)
			{
				throw new ArgumentNullException(nameof(columns));
			}

			SqlSelect select = new SqlSelect(sourceTable, columns);
			SqlInsert insert = new SqlInsert(destinationTable, select, columns);
			SqlTruncateTable truncate = new SqlTruncateTable(destinationTable);

			try
			{
				SwitchExistIndexesByTableNames(new[] { destinationTable }, false, false);

				ExecuteInTransaction((connectionInfo, transaction) =>
				{
					SqlQueryExecutor.ExecuteNonQuery(connectionInfo, truncate, transaction);
					SqlQueryExecutor.ExecuteNonQuery(connectionInfo, insert, transaction);
				});
			}
			finally
			{
				// Runs even when the copy fails, so the indexes are always switched back on and
				// rebuilt.
				SwitchExistIndexesByTableNames(new[] { destinationTable }, true, true);
			}
		}

		/// <summary>
		/// Runs the delegate inside one transaction on the shared connection or a temporary one.
		/// The transaction commits only after the delegate returns; if the delegate throws, it is
		/// disposed uncommitted and the temporary connection is still closed.
		/// </summary>
		private void ExecuteInTransaction(Action<ConnectionInformation, IDbTransaction> execute)
		{
			if (execute is null)
			{
				throw new ArgumentNullException(nameof(execute));
			}

			lock (GetDataConnection() ?? new object())
			{
				bool connectionCreated = false;
				ConnectionInformation connectionInfo = DataConnectionInformation;
				IDbConnection connection = GetDataConnection();
				try
				{
					if (connection is null)
					{
						connection = ConnectionManager.GetDBConnection(connectionInfo);
						ConnectionManager.OpenConnection(connection, connectionInfo);
						connectionCreated = true;
					}

					using (IDbTransaction transaction = connection.BeginTransaction())
					{
						execute(connectionInfo, transaction);
						transaction.Commit();
					}
				}
				finally
				{
					if (connectionCreated)
					{
						connection.Close();
					}
				}
			}
		}

		/// <summary>
		/// Compares the number of indexes the table has in the cached index list with the number
		/// its definition produces. For example, 3 existing against 2 defined gives true, and any
		/// difference in count counts as custom.
		/// </summary>
		public bool HasCustomIndexes(IDimensionItemsHolder holder)
		{
			if (holder is null)
			{
				throw new ArgumentNullException(nameof(holder));
			}

			var tableIndexes = AllIndexNames.GetIndexesForTable(holder.DBName);
			var indexItems = TableUpdaterUtil.GetIndexItems(holder, Storage, DataConnectionInformation);
			return tableIndexes.Count != indexItems.Count;
		}
		#endregion
	}
}
