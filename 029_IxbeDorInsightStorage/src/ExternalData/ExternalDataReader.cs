/*
 * Presents rows joined across several table groups as one IDataReader. The constructor obtains one
 * connection per table group and reserves an empty reader slot for it. Init has DataReadersManager
 * open the base data, then fills the inner slots. Read advances the readers like an odometer: the
 * innermost reader moves first, and when it runs out it is dropped, the next outer one advances,
 * and InitReaders recreates the inner readers for the new outer row. Column access maps a flat
 * position to the owning reader through the mapper's GetGroupIndex. State must be assigned before
 * Read or GetValues, since both add timings to it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using log4net;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.ExternalTestExecution;
namespace IxbeDor.Insight.Storage.ExternalData
{
	public class ExternalDataReader : IDataReader, IDisposable, IDataRecord
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(ExternalDataReader));
		private readonly DataReadersManager _readersManager;
		private readonly QueryDescription _queryDescription;
		private readonly ExecutionContainer _container;
		/// <summary>
		/// Parallel to _connections by table group index. A null slot means the group is not yet
		/// opened or is exhausted.
		/// </summary>
		private readonly List<IRowReader> _readers = new List<IRowReader>();
		private readonly List<ConnectionContainer> _connections = new List<ConnectionContainer>();
		private readonly bool _testingEnabled;
		private readonly Action<EventExecutionArgs> _testEventCreated;
		private readonly DataRowMapper _mapper;
		private readonly List<ParameterContainer> _externalParameters;
		/// <summary>
		/// True until the first Read; it decides whether a left-join empty reader and its outer
		/// reader may advance.
		/// </summary>
		private bool _init = true;
		private bool _noDataEvailable;
		private ExternalQueryDefinition _queryDefinition;
		private ExecuteState _state;
		public event TestExecutionDelegate ExecuteQuery;
		public QueryDescription QueryDescription
		{
			get
			{
				return this._queryDescription;
			}
		}
		public DataRowMapper Mapper
		{
			get
			{
				return this._mapper;
			}
		}
		public ExternalQueryDefinition QueryDefinition
		{
			get
			{
				return this._queryDefinition;
			}
		}
		public IList<ParameterContainer> ExternalParameters
		{
			get
			{
				return this._externalParameters;
			}
		}
		/// <summary>
		/// Opens or reuses one connection per table group and reports each attempt through
		/// ExecuteQuery with the ticks it took.
		/// </summary>
		public ExternalDataReader(DataReadersManager readersManager, ExternalQueryDefinition queryDefinition, QueryDescription description, TestExecutionDelegate executionDelegate, ExecutionContainer container, bool testingEnabled, Action<EventExecutionArgs> testEventCreated, bool createNewConnection)
		{
			this._queryDefinition = queryDefinition;
			this.ExecuteQuery += executionDelegate;
			this._readersManager = readersManager;
			this._queryDescription = description;
			this._container = container;
			this._testingEnabled = testingEnabled;
			this._testEventCreated = testEventCreated;
			this._mapper = this._queryDefinition.RowMapper;
			this._externalParameters = queryDefinition.Parameters;
			// Direct inserts and union records use only the first table group; the rest are
			// removed from the shared mapper.
			if (queryDefinition.DirectInsert || this._mapper.Mapping.IsUnionRecord())
			{
				if (this._mapper.TableGroups.Count > 1)
				{
					this._mapper.TableGroups.RemoveRange(1, this._mapper.TableGroups.Count - 1);
				}
			}
			foreach (TableGroup tableGroup in this._mapper.TableGroups)
			{
				long ticks = DateTime.Now.Ticks;
				DataSource namedConnectionInfo = tableGroup.NamedConnectionInfo;
				ConnectionInformation connection = tableGroup.Connection;
				IDbConnection dbConnection;
				bool created;
				try
				{
					Guid id = ((DocumentBase)namedConnectionInfo).Id;
					// Together with the rules below, this requests a new connection unless the
					// query is a direct insert and createNewConnection is false.
					bool createNew = !queryDefinition.DirectInsert && !id.Equals(container.DataDBId);
					// A direct-query document always reads from the container's data database.
					if (this._mapper.Document.IsDirectQuery)
					{
						connection = container.DataDBInfo.Connection;
						namedConnectionInfo = container.DataDBInfo;
						id = container.DataDBId;
						createNew = false;
					}
					if (id.Equals(container.DataDBId) && !queryDefinition.DirectInsert)
					{
						createNew = true;
					}
					if (createNewConnection)
					{
						createNew = true;
					}
					// created reports whether the container opened this connection; Dispose closes
					// only those.
					dbConnection = container.GetConnection(id, connection, out created, createNew);
					if (this.ExecuteQuery != null)
					{
						this.ExecuteQuery(new ConnectTodatabaseExecutionArgs(connection, "ConnectToDatabase", null, DateTime.Now.Ticks - ticks, true));
					}
				}
				catch (Exception ex)
				{
					// The failure is logged and reported with the manager's Debug flag, then
					// rethrown, so construction fails.
					ExternalDataReader._logger.Debug(namedConnectionInfo.ToString());
					ExternalDataReader._logger.Error("", ex);
					if (this.ExecuteQuery != null)
					{
						this.ExecuteQuery(new ConnectTodatabaseExecutionArgs(connection, "ConnectToDatabase", ex, DateTime.Now.Ticks - ticks, readersManager.Debug));
					}
					throw;
				}
				// One connection entry and one empty reader slot per group keep both lists
				// index-aligned.
				this._connections.Add(new ConnectionContainer(dbConnection, namedConnectionInfo, created));
				this._readers.Add(null);
			}
		}
		public void Init()
		{
			DataSource baseConnection = this._mapper.Mapping.GetBaseConnection();
			// A false result marks the reader as empty, so Read returns false at once.
			this._noDataEvailable = !this._readersManager.GetBaseTableData(baseConnection, this._mapper, this._queryDefinition, this._queryDescription, this._connections, this._readers, this._externalParameters, this._container.BatchId, this._testingEnabled, this._testEventCreated);
			if (this._noDataEvailable)
			{
				return;
			}
			// Until every inner group yields a row, the flagged readers advance from innermost
			// outwards; when slot 0 runs out, InitReaders flags no data and the loop ends.
			while (!this.InitReaders())
			{
				for (int i = this._readers.Count - 1; i >= 0; i--)
				{
					IRowReader rowReader = this._readers[i];
					if (rowReader != null && rowReader.CanReadNext)
					{
						if (!rowReader.Read())
						{
							if (this._readers[i] != null)
							{
								this._readers[i].Close();
							}
							this._readers[i] = null;
							if (i <= 0)
							{
								break;
							}
							this._readers[i - 1].CanReadNext = true;
						}
						rowReader.CanReadNext = false;
					}
				}
			}
		}
		/// <summary>
		/// Returns null when the position belongs to no group; relativePosition is the column index
		/// inside that group's reader.
		/// </summary>
		public IRowReader GetDataReaderByFieldPosition(int position, out int relativePosition)
		{
			int groupIndex = this.Mapper.GetGroupIndex(position, out relativePosition);
			if (groupIndex < 0)
			{
				return null;
			}
			return this._readers[groupIndex];
		}
		public void Close()
		{
			foreach (IRowReader reader in this._readers)
			{
				if (reader != null)
				{
					reader.Close();
				}
			}
			this._readers.Clear();
		}
		public DataTable GetSchemaTable()
		{
			throw new NotImplementedException();
		}
		public bool NextResult()
		{
			throw new NotImplementedException();
		}
		/// <summary>
		/// Returns false when no data was found or the outermost reader is exhausted. Otherwise it
		/// returns true with every slot positioned on a row.
		/// </summary>
		public bool Read()
		{
			if (this._noDataEvailable)
			{
				return false;
			}
			Stopwatch stopwatch = Stopwatch.StartNew();
			try
			{
				// After this, left-join empty readers are created ready to advance.
				this._init = false;
				this.InitReaders();
				do
				{
					// Walks from innermost to outermost; an exhausted reader is closed and its
					// slot cleared, and its outer neighbour is flagged to advance.
					for (int i = this._readers.Count - 1; i >= 0; i--)
					{
						IRowReader rowReader = this._readers[i];
						if (rowReader != null && rowReader.CanReadNext)
						{
							if (!rowReader.Read())
							{
								if (this._readers[i] != null)
								{
									this._readers[i].Close();
								}
								this._readers[i] = null;
								if (i <= 0)
								{
									return false;
								}
								this._readers[i - 1].CanReadNext = true;
							}
							rowReader.CanReadNext = false;
						}
					}
				}
				while (!this.InitReaders());
				// Flags the innermost reader so the next Read moves to its next row.
				IRowReader lastReader = this._readers[this._readers.Count - 1];
				if (lastReader != null)
				{
					lastReader.CanReadNext = true;
				}
				return true;
			}
			finally
			{
				stopwatch.Stop();
				this._state.ReadTick += stopwatch.ElapsedTicks;
				this._state.ReadCount++;
			}
		}
		/// <summary>
		/// Fills empty inner slots by creating readers and reading their first row. Returns false
		/// when an inner join has no rows, after flagging the nearest outer reader to advance.
		/// </summary>
		private bool InitReaders()
		{
			bool result = true;
			// With no outermost reader there is nothing to read; returning true ends the callers'
			// retry loops.
			if (this._readers[0] == null)
			{
				this._noDataEvailable = true;
				return true;
			}
			for (int i = 1; i < this._readers.Count; i++)
			{
				IRowReader rowReader = this._readers[i];
				if (rowReader == null)
				{
					rowReader = this._readersManager.CreateReader(this, i, this._connections[i]._connection, this._connections[i]._source);
					bool hasRow = rowReader.Read();
					// A left join with no matching rows is replaced by an EmptyRowReader of the
					// group's width, so the outer row is still returned.
					if (this._mapper.RealEventBuilderIndex[i].TableJoiningType == EJoinType.Left && !hasRow)
					{
						rowReader.Close();
						this._readers[i - 1].CanReadNext = !this._init;
						int fieldCount = this._mapper.TableGroups[i].SelectListFields.Count;
						this._readers[i] = new EmptyRowReader(fieldCount);
						this._readers[i].CanReadNext = !this._init;
					}
					else
					{
						if (!hasRow)
						{
							result = false;
							rowReader.Close();
							if (this._readers[i] != null)
							{
								this._readers[i].Close();
							}
							this._readers[i] = null;
							for (int j = i - 1; j >= 0; j--)
							{
								if (this._readers[j] != null)
								{
									this._readers[j].CanReadNext = true;
									break;
								}
							}
							break;
						}
						this._readers[i] = rowReader;
						// Freezes every outer reader, so only the new inner reader advances next.
						for (int j = i - 1; j >= 0; j--)
						{
							if (this._readers[j] != null)
							{
								this._readers[j].CanReadNext = false;
							}
						}
					}
				}
			}
			return result;
		}
		public int Depth
		{
			get
			{
				throw new NotImplementedException();
			}
		}
		/// <summary>
		/// True when every open reader is closed, and also when no reader is left.
		/// </summary>
		public bool IsClosed
		{
			get
			{
				bool result = true;
				foreach (IRowReader reader in this._readers)
				{
					if (reader != null)
					{
						result = (result && reader.IsClosed);
					}
				}
				return result;
			}
		}
		public int RecordsAffected
		{
			get
			{
				return this._readersManager.RecordAffected;
			}
		}
		/// <summary>
		/// Disposes the readers, then closes only the connections this reader opened, leaving
		/// shared ones open.
		/// </summary>
		public void Dispose()
		{
			foreach (IRowReader reader in this._readers)
			{
				if (reader != null)
				{
					((IDisposable)reader).Dispose();
				}
			}
			foreach (ConnectionContainer connectionContainer in this._connections)
			{
				if (connectionContainer._created)
				{
					connectionContainer._connection.Close();
				}
			}
		}
		public string GetName(int i)
		{
			throw new NotImplementedException();
		}
		public string GetDataTypeName(int i)
		{
			throw new NotImplementedException();
		}
		public Type GetFieldType(int i)
		{
			throw new NotImplementedException();
		}
		public object GetValue(int i)
		{
			return this[i];
		}
		/// <summary>
		/// Concatenates the current values of all non-null readers in group order and copies as
		/// many as the caller's array holds. A failing copy is only logged; the return is the sum
		/// of the readers' counts.
		/// </summary>
		public int GetValues(object[] values)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			List<object> allValues = new List<object>();
			int count = 0;
			foreach (IRowReader reader in this._readers)
			{
				if (reader != null)
				{
					object[] readerValues = new object[reader.FieldsCount];
					count += reader.GetValues(readerValues);
					allValues.AddRange(readerValues);
				}
			}
			try
			{
				Array.Copy(allValues.ToArray(), values, values.Length);
			}
			catch (Exception ex)
			{
				ExternalDataReader._logger.Error("", ex);
			}
			stopwatch.Stop();
			this._state.GetValuesTick += stopwatch.ElapsedTicks;
			this._state.GetValuesCount++;
			return count;
		}
		public int GetOrdinal(string name)
		{
			throw new NotImplementedException();
		}
		public bool GetBoolean(int i)
		{
			return (bool)this[i];
		}
		public byte GetByte(int i)
		{
			return (byte)this[i];
		}
		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			return (long)this[i];
		}
		public char GetChar(int i)
		{
			return (char)this[i];
		}
		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
		{
			return (long)this[i];
		}
		public Guid GetGuid(int i)
		{
			return (Guid)this[i];
		}
		public short GetInt16(int i)
		{
			return (short)this[i];
		}
		public int GetInt32(int i)
		{
			return (int)this[i];
		}
		public long GetInt64(int i)
		{
			return (long)this[i];
		}
		public float GetFloat(int i)
		{
			return (float)this[i];
		}
		public double GetDouble(int i)
		{
			return (double)this[i];
		}
		public string GetString(int i)
		{
			return this[i].ToString();
		}
		public decimal GetDecimal(int i)
		{
			return (decimal)this[i];
		}
		public DateTime GetDateTime(int i)
		{
			return (DateTime)this[i];
		}
		public IDataReader GetData(int i)
		{
			throw new NotImplementedException();
		}
		/// <summary>
		/// True only when the owning reader returns null.
		/// </summary>
		public bool IsDBNull(int i)
		{
			return this[i] == null;
		}
		/// <summary>
		/// Sums the field counts of the non-null readers, so the total shrinks as exhausted slots
		/// are cleared.
		/// </summary>
		public int FieldCount
		{
			get
			{
				int count = 0;
				foreach (IRowReader reader in this._readers)
				{
					if (reader != null)
					{
						count += reader.FieldsCount;
					}
				}
				return count;
			}
		}
		public ExecuteState State
		{
			get
			{
				return this._state;
			}
			set
			{
				this._state = value;
			}
		}
		/// <summary>
		/// Resolves the flat column position to its group's reader and reads the relative column.
		/// </summary>
		public object this[int i]
		{
			get
			{
				int position;
				return this.GetDataReaderByFieldPosition(i, out position).GetValue(position);
			}
		}
		public object this[string name]
		{
			get
			{
				throw new NotImplementedException();
			}
		}
	}
}
