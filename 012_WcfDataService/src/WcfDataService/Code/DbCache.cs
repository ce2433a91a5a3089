/*
 * Stores objects of type T as UTF-8 XML in one database table keyed by Guid, with a timestamp
 * column used for expiry. Each public operation first builds its SQL query objects, then runs them
 * through DoOperation, which takes one lock, opens a new connection and commits a transaction
 * inside SqlQueryExecutor.Retry. A successful TryGetValue or GetValue refreshes the row's
 * timestamp. Add and Update call TryCollect, which deletes rows older than Timeout once more than
 * a tenth of Timeout has passed since the last collection. The table is created on construction if
 * it is missing, and checked again on the first collection.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataBaseManager;

namespace WcfDataService.Code
{
  public class DbCache<T> : ICache<T> where T : class
  {
    #region Fields

    /// <summary>
    /// Serialises every database round trip of this instance, covering connection open, retry and
    /// commit in DoOperation.
    /// </summary>
    private readonly object _lock = new object();
    private ConnectionInformation _connectionInformation;
    /// <summary>
    /// Set by the first Collect so that the table check repeats only once after construction.
    /// </summary>
    private bool isCheckDbStructure;

    private readonly XmlSerializer _serializer;
    private const string TableName = "OBJECTSCACHE";
    private const string IdColumnName = "Id";
    private const string DataColumnName = "Data";
    /// <summary>
    /// Holds the time of the last insert, update or successful read; collection compares it with
    /// Timeout.
    /// </summary>
    private const string CreationTimeColumnName = "CreationDTime";
    #endregion

    #region Properties

    /// <summary>
    /// Maximum age of a row since it was last written or read; a tenth of it is also the collection
    /// interval.
    /// </summary>
    public TimeSpan Timeout { get; private set; }

    #endregion

    #region Methods

    /// <summary>
    /// MinValue makes the first Add or Update always run a collection.
    /// </summary>
    private DateTime _lastCollect = DateTime.MinValue;

    public DbCache(ConnectionInformation connectionInformation, TimeSpan timeout)
    {
      _connectionInformation = connectionInformation;

      Timeout = timeout;
      // Built once and used for both serialising and deserialising.
      _serializer = new XmlSerializer(typeof(T));

      CheckDbStructure();
    }

    private static SqlMathExpression GetWhereById(SqlTable table, Guid id)
    {
      return new SqlMathExpression(new ISqlOperand[]
        {
          new SqlColumn(table, IdColumnName, DbType.Object, true),
          SqlOperator.Equal,
          new SqlParam(id),
        });
    }

    private static ISqlQuery GetDeleteSql(Guid id)
    {
      var delete = new SqlDelete(TableName);
      delete.Where = GetWhereById(delete.From, id);
      return delete;
    }

    /// <summary>
    /// ToArray copies the whole buffer whatever the stream position, so the caller need not rewind.
    /// </summary>
    private static ISqlQuery GetInsertSql(Guid id, MemoryStream stream)
    {
      return new SqlInsert(TableName, new[]
      {
        IdColumnName,
        DataColumnName,
        CreationTimeColumnName,
      })
      {
        Values =
        {
          new SqlParam(DbType.Guid, id),
          new SqlParam(DbType.Binary, stream.ToArray()),
          new SqlParam(DbType.DateTime, DateTime.Now),
        },
      };
    }

    /// <summary>
    /// Rewrites the data and resets the timestamp; when no row has the id, nothing changes and no
    /// row is inserted.
    /// </summary>
    private static ISqlQuery GetUpdateSql(Guid id, MemoryStream stream)
    {
      var update = new SqlUpdate(TableName);
      update.Where = GetWhereById(update.Table, id);
      update.AddColumn(DataColumnName, new SqlParam(DbType.Binary, stream.ToArray()));
      update.AddColumn(CreationTimeColumnName, DbType.DateTime, DateTime.Now);
      return update;
    }

    private static ISqlQuery GetSelectSql(Guid id)
    {
      var select = new SqlSelect(TableName);
      select.AddColumn(DataColumnName);
      select.TopRecordsCount = 1;
      select.Where = GetWhereById(select.From, id);
      return select;
    }

    /// <summary>
    /// The cutoff is fixed when the query is built: with Timeout of 10 minutes at 12:00, rows
    /// stamped before 11:50 are deleted.
    /// </summary>
    private ISqlQuery GetCollectSql()
    {
      var delete = new SqlDelete(TableName)
      {
        Where = new SqlMathExpression(new ISqlOperand[]
      {
        new SqlColumn(new SqlDelete(TableName).From, CreationTimeColumnName, DbType.Object, true),
        SqlOperator.Less,
        new SqlParam(DbType.DateTime, DateTime.Now - Timeout ),
      })
      };
      return delete;
    }

    private static ISqlQuery GetUpdateCreationTimeSql(Guid id)
    {
      var update = new SqlUpdate(TableName);
      update.AddColumn(CreationTimeColumnName,DbType.DateTime, DateTime.Now);
      update.Where = GetWhereById(update.Table, id);
      return update;
    }

    private void CheckDbStructure()
    {
      var create = new SqlCreateTable(TableName, false);
      create.AddColumn(IdColumnName,DbType.Guid, false);
      create.AddColumn(DataColumnName, DbType.Binary);
      create.AddColumn(CreationTimeColumnName, DbType.DateTime);

      // The existence check and the create run in the same transaction.
      this.DoOperation((ci, c, t) =>
      {
        if (!ConnectionManager.IsTableExist(ci, TableName, c, t))
          SqlQueryExecutor.ExecuteNonQuery(ci, create, t);
      });
    }

    private IDbConnection CreateConnection()
    {
      var conn = ConnectionManager.GetDBConnection(_connectionInformation);
      ConnectionManager.OpenConnection(conn, _connectionInformation);
      return conn;
    }

    /// <summary>
    /// The callback gets the connection information, the open connection and the transaction; the
    /// commit happens only if the callback returns without throwing.
    /// </summary>
    private void DoOperation(Action<ConnectionInformation, IDbConnection, IDbTransaction> dbOperation)
    {
      lock (this._lock)
      using (var connection = CreateConnection())
      {
        SqlQueryExecutor.Retry(_connectionInformation, transaction =>
        {

          dbOperation(this._connectionInformation, connection, transaction);
          transaction.Commit();
        }, connection);
      }
    }
    
    public void Add(Guid id, T value)
    {
      if (value == null)
        throw new ArgumentNullException("value");

      this.TryCollect();
      var stream = new MemoryStream();
      // Disposing the writer flushes the XML into the stream before GetInsertSql reads it.
      using (var xmlWriter = new XmlTextWriter(stream, Encoding.UTF8))
      {
        this._serializer.Serialize(xmlWriter, value);
      }


      var insert = GetInsertSql(id, stream);
      var delete = GetDeleteSql(id);
      // Running the delete and then the insert in one transaction makes Add replace any existing
      // row with the same id.
      DoOperation((ci, c, t) =>
      {
        SqlQueryExecutor.ExecuteNonQuery(ci, delete, t);
        SqlQueryExecutor.ExecuteNonQuery(ci, insert, t);
      });

    }

    public T GetValue(Guid id)
    {
      T value;
      if (!this.TryGetValue(id, out value))
        throw new InvalidOperationException(string.Format("Object '{0}' not found", id));
      return value;
    }

    public bool TryGetValue(Guid id, out T value)
    {
      var select = GetSelectSql(id);
      var updateCreationTime = GetUpdateCreationTimeSql(id);
      byte[] data = null;
      this.DoOperation((ci, c, t) =>
      {
        data = ReadData(select, id, ci, t);
        if (data != null)
          SqlQueryExecutor.ExecuteNonQuery(ci, updateCreationTime, t);
      });

      value = data == null ? default(T) : Deserialize(data);
      // The result depends on the deserialised value, not only on whether a row was found.
      return value != null;
    }

    private static byte[] ReadData(ISqlQuery select, Guid id, ConnectionInformation ci, IDbTransaction t)
    {
      byte[] data = null;
      using (var reader = SqlQueryExecutor.ExecuteReader(ci, select, t))
        if (reader.Read())
        {
          // Only the first column of the first row is read; the query asks for Data alone.
          data = (byte[]) reader.GetValue(0);
        }

      return data;
    }

    /// <summary>
    /// Returns default(T) when the row is absent instead of throwing; the row is deleted in the
    /// same transaction that reads it.
    /// </summary>
    public T Extract(Guid id)
    {
      var delete = GetDeleteSql(id);
      var select = GetSelectSql(id);
      byte[] data = null;
      this.DoOperation((ci, c, t) =>
      {
        data = ReadData(select, id, ci, t);
        if (data != null)
          SqlQueryExecutor.ExecuteNonQuery(ci, delete, t);
      });
      return data == null ? default(T) : this.Deserialize(data);
    }

    private T Deserialize(byte[] data)
    {
      // Decoded as UTF-8 to match the writer used by Add and Update.
      return (T)this._serializer.Deserialize(new StreamReader(new MemoryStream(data), Encoding.UTF8));
    }

    public bool TryExtract(Guid id, out T value)
    {
      var delete = GetDeleteSql(id);
      var select = GetSelectSql(id);

      byte[] data = null;
      this.DoOperation((ci, c, t) =>
      {
        data = ReadData(select, id, ci, t);
        if (data != null)
          SqlQueryExecutor.ExecuteNonQuery(ci,  delete, t);
      });
      value = data == null ? default(T) : Deserialize(data);
      // Unlike TryGetValue, the result reports whether a row was found.
      return data != null;
    }

    public void Update(Guid id, T value)
    {
      if (value == null)
        throw new ArgumentNullException("value");
      
      this.TryCollect();
      var stream = new MemoryStream();
      using (var xmlWriter = new XmlTextWriter(stream, Encoding.UTF8))
      {
        this._serializer.Serialize(xmlWriter, value);
      }


      var update = GetUpdateSql(id, stream);
      this.DoOperation((ci, c, t) => 
        SqlQueryExecutor.ExecuteNonQuery(ci,  update, t));
     }

    public void Remove(Guid id)
    {
      var delete = GetDeleteSql(id);
      DoOperation((ci, c, t) => 
        SqlQueryExecutor.ExecuteNonQuery(ci,  delete, t));
    }

    private void Collect()
    {
      // The first collection checks the table again and creates it if it is missing.
      if (!isCheckDbStructure)
      {
        isCheckDbStructure = true;
        CheckDbStructure();
      }

      var delete = GetCollectSql();
      DoOperation((ci, c, t) =>
        SqlQueryExecutor.ExecuteNonQuery(ci, delete, t));
    }

    private void TryCollect()
    {
      // With a Timeout of 1 hour, collection runs at most once every 6 minutes through this check;
      // a zero Timeout makes every call collect.
      if (this._lastCollect.AddTicks(this.Timeout.Ticks / 10) < DateTime.Now)
      {
        this._lastCollect = DateTime.Now;
        this.Collect();
      }
    }
    #endregion
  }
}
