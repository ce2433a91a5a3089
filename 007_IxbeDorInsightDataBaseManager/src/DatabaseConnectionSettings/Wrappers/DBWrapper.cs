/*
 * Runs database calls on real ADO.NET objects on the side that owns them, for a caller that refers
 * to those objects only by ID. CreateConnection sends the provider's type name and connection
 * information through SendCommand. The receiving DBWrapper's OnCommand builds the connection with
 * the named provider and registers it with New, so the caller gets back a proxy keyed by the new
 * ID. Later Method commands carry the resolved target in args[0] and a method enum value in
 * args[1], and OnCommand picks the InvokeMethod overload from the target's interface. Any ADO.NET
 * object a call produces goes back through New or Find so it also travels as an ID, while plain
 * values travel as serialized data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers
{
    /// <summary>
    /// Both ends use this class. Constructed with isServerPart false, it sends commands through the
    /// bridge service. Constructed with true, it only answers the commands that the base
    /// OnCommand(byte[]) decodes and passes to the override here.
    /// </summary>
    public class DBWrapper : RemoteObjectsWrapper
    {
        public DBWrapper(bool isServerPart)
            : base(isServerPart)
        {
        }

        /// <summary>
        /// Only the provider's runtime type name crosses, so the other side must resolve the same
        /// name with DBProvider.GetProviderByTypeName. ConnectionInfo is cast back to
        /// ConnectionInformation there, and that type is one the receiving binder admits.
        /// </summary>
        public IDbConnection CreateConnection(DBProvider provider, IConnectionProvider connectionString)
        {
            // The reply is a wrapped-object record of type Connection, which DeserializeObject
            // turns into a WrapperDbConnection proxy; that is why it can be cast to IDbConnection
            // here.
            return
                (IDbConnection)
                SendCommand(EWrapperCommand.CreateConnection,
                            new object[] { provider.GetType().Name, connectionString.ConnectionInfo });
        }

        /// <summary>
        /// By the time this runs, every argument that arrived as a wrapped-object ID has already
        /// been replaced by the object registered under that ID. Each case returns either a plain
        /// value, null, or a ServerSideWrappedObject that is encoded as an ID.
        /// </summary>
        protected override object OnCommand(EWrapperCommand command, params object[] args)
        {
            switch (command)
            {
                case EWrapperCommand.CreateConnection:
                    // The provider is looked up by the type name sent in args[0] and builds the
                    // connection from args[1].
                    var cn =
                        DBProvider.GetProviderByTypeName((string)args[0]).GetConnection((ConnectionInformation)args[1]);
                    // New always issues a fresh ID, so two CreateConnection calls with the same
                    // settings register two separate connections.
                    return New(cn);
                case EWrapperCommand.SetProperty:
                    object instance = args[0];
                    if (instance != null)
                    {
                        // Reflection finds a public instance property by its exact name. A null
                        // instance or an unknown name is silently ignored, and the command returns
                        // null either way.
                        PropertyInfo pi = instance.GetType().GetProperty((string)args[1]);
                        if (pi != null)
                        {
                            // args[2] must already be of the property's type, or SetValue throws;
                            // no conversion is done.
                            pi.SetValue(instance, args[2], null);
                        }
                    }
                    return null;
                case EWrapperCommand.Dispose:
                    // The ID is dropped from the registry first. args[1] was resolved while the ID
                    // was still registered, so it is the real object, and it is disposed only if
                    // it implements IDisposable.
                    Dispose((int)args[0]);
                    var disposable = args[1] as IDisposable;
                    if (disposable != null) disposable.Dispose();
                    return null;
                case EWrapperCommand.Method:
                    {
                        // Tests run in this order and the first matching interface wins. A target
                        // that matches none, including null, makes the command return null.
                        var target = args[0];
                        if (target is IDbConnection)
                            return InvokeMethod((IDbConnection)target, args);
                        if (target is IDbCommand)
                            return InvokeMethod((IDbCommand)target, args);
                        if (target is IDbDataParameter)
                            return InvokeMethod((IDbDataParameter)target, args);
                        if (target is IDataParameterCollection)
                            return InvokeMethod((IDataParameterCollection)target, args);
                        if (target is IDataReader)
                            return InvokeMethod((IDataReader)target, args);
                        if (target is IDbTransaction)
                            return InvokeMethod((IDbTransaction)target, args);
                        // Enumerators are reached only through
                        // IDataParameterCollection.GetEnumerator, which registers them with an
                        // explicit CollectionEnumerator type because GetTypeOfDBObject has no case
                        // for them.
                        if (target is System.Collections.IEnumerator)
                            return InvokeMethod((System.Collections.IEnumerator)target, args);
                        return null;
                    }
                default:
                    throw new ApplicationException("Unknown command");
            }
        }

        /// <summary>
        /// args[1] holds the enumerator method. CurrentGet passes the current item through Find, so
        /// a parameter already registered keeps its ID, and an item of an unrecognised type comes
        /// back as null.
        /// </summary>
        private object InvokeMethod(System.Collections.IEnumerator enumerator, object[] args)
        {
            var wrapperParametersCollectionEnumeratorMethod = (EWrapperParametersCollectionEnumerator_Method)args[1];
            switch (wrapperParametersCollectionEnumeratorMethod)
            {
                case EWrapperParametersCollectionEnumerator_Method.MoveNext:
                    return enumerator.MoveNext();

                case EWrapperParametersCollectionEnumerator_Method.Reset:
                    enumerator.Reset();
                    return null;
                case EWrapperParametersCollectionEnumerator_Method.CurrentGet:
                    return Find(enumerator.Current);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Connection uses Find, so a connection that is already registered returns under the same
        /// ID it already has instead of a new one.
        /// </summary>
        private object InvokeMethod(IDbTransaction tran, object[] args)
        {
            var method = (EWrapperDbTransaction_Method)args[1];
            switch (method)
            {
                case EWrapperDbTransaction_Method.Commit:
                    tran.Commit();
                    return null;
                case EWrapperDbTransaction_Method.Rollback:
                    tran.Rollback();
                    return null;
                case EWrapperDbTransaction_Method.Connection:
                    return Find(tran.Connection);
                case EWrapperDbTransaction_Method.IsolationLevel:
                    return tran.IsolationLevel;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// For most cases, args[2] is the column ordinal, or the column name for GetOrdinal and
        /// ThisByName. Column values are returned as plain serialized data.
        /// </summary>
        private object InvokeMethod(IDataReader r, object[] args)
        {
            var method = (EWrapperDataReader_Method)args[1];
            switch (method)
            {
                case EWrapperDataReader_Method.GetName:
                    return r.GetName((int)args[2]);
                case EWrapperDataReader_Method.GetDataTypeName:
                    return r.GetDataTypeName((int)args[2]);
                case EWrapperDataReader_Method.GetFieldType:
                    return r.GetFieldType((int)args[2]);
                case EWrapperDataReader_Method.GetValue:
                    return r.GetValue((int)args[2]);
                case EWrapperDataReader_Method.GetValues:
                    // The array filled here is the one deserialized from the message, not the
                    // caller's own array, so it is sent back with the count as [count, array]. For
                    // example, a 5-slot array on a 3-column row returns [3, array] with the first
                    // 3 slots filled.
                    int rn = r.GetValues((object[])args[2]);
                    return new object[] { rn, args[2] };
                case EWrapperDataReader_Method.GetOrdinal:
                    return r.GetOrdinal((string)args[2]);
                case EWrapperDataReader_Method.GetBoolean:
                    return r.GetBoolean((int)args[2]);
                case EWrapperDataReader_Method.GetByte:
                    return r.GetByte((int)args[2]);
                case EWrapperDataReader_Method.GetBytes:
                    // Arguments are ordinal, field offset, buffer, buffer offset and length. The
                    // filled buffer returns with the byte count; for example, length 8 with 5
                    // bytes left in the field gives [5L, buffer].
                    long rb = r.GetBytes((int)args[2], (long)args[3], (byte[])args[4], (int)args[5], (int)args[6]);
                    return new object[] { rb, args[4] };
                case EWrapperDataReader_Method.GetChar:
                    return r.GetChar((int)args[2]);
                case EWrapperDataReader_Method.GetChars:
                    // This has the same layout and reply shape as GetBytes, with a char buffer
                    // instead of a byte buffer.
                    long rc = r.GetChars((int)args[2], (long)args[3], (char[])args[4], (int)args[5], (int)args[6]);
                    return new object[] { rc, args[4] };
                case EWrapperDataReader_Method.GetGuid:
                    return r.GetGuid((int)args[2]);
                case EWrapperDataReader_Method.GetInt16:
                    return r.GetInt16((int)args[2]);
                case EWrapperDataReader_Method.GetInt32:
                    return r.GetInt32((int)args[2]);
                case EWrapperDataReader_Method.GetInt64:
                    return r.GetInt64((int)args[2]);
                case EWrapperDataReader_Method.GetFloat:
                    return r.GetFloat((int)args[2]);
                case EWrapperDataReader_Method.GetDouble:
                    return r.GetDouble((int)args[2]);
                case EWrapperDataReader_Method.GetString:
                    return r.GetString((int)args[2]);
                case EWrapperDataReader_Method.GetDecimal:
                    return r.GetDecimal((int)args[2]);
                case EWrapperDataReader_Method.GetDateTime:
                    return r.GetDateTime((int)args[2]);
                case EWrapperDataReader_Method.GetData:
                    // A nested reader is returned by ID through Find, not as data.
                    return Find(r.GetData((int)args[2]));
                case EWrapperDataReader_Method.IsDBNull:
                    return r.IsDBNull((int)args[2]);
                case EWrapperDataReader_Method.FieldCount:
                    return r.FieldCount;
                case EWrapperDataReader_Method.ThisByIndex:
                    // Indexer results are sent as plain values, so every value a column yields
                    // must be serializable by BinaryFormatter.
                    return r[(int)args[2]];
                case EWrapperDataReader_Method.ThisByName:
                    return r[(string)args[2]];
                case EWrapperDataReader_Method.Close:
                    r.Close();
                    return null;
                case EWrapperDataReader_Method.NextResult:
                    return r.NextResult();
                case EWrapperDataReader_Method.Read:
                    return r.Read();
                case EWrapperDataReader_Method.Depth:
                    return r.Depth;
                case EWrapperDataReader_Method.IsClosed:
                    return r.IsClosed;
                case EWrapperDataReader_Method.RecordsAffected:
                    return r.RecordsAffected;
                case EWrapperDataReader_Method.GetSchemaTable:
                    // The schema DataTable is serialized whole and sent as data, not registered as
                    // an object.
                    return r.GetSchemaTable();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private object InvokeMethod(IDataParameterCollection pc, object[] args)
        {
            var method = (EWrapperDataParameterCollection_Method)args[1];
            switch (method)
            {
                case EWrapperDataParameterCollection_Method.GetEnumerator:
                    // An enumerator is registered with New each time, so every GetEnumerator call
                    // gets a new ID; Find is not used to reuse an old one.
                    return New(pc.GetEnumerator(), EWrappedObjectType.CollectionEnumerator);
                case EWrapperDataParameterCollection_Method.Count:
                    return pc.Count;
                case EWrapperDataParameterCollection_Method.Add:
                    // A parameter proxy passed by the caller arrives here as the real parameter
                    // registered under its ID, so the real object is what gets added.
                    return pc.Add(args[2]);
                case EWrapperDataParameterCollection_Method.ContainsValue:
                    return pc.Contains(args[2]);
                case EWrapperDataParameterCollection_Method.ContainsParameterName:
                    return pc.Contains((string)args[2]);
                case EWrapperDataParameterCollection_Method.Clear:
                    pc.Clear();
                    return null;
                case EWrapperDataParameterCollection_Method.IndexOfValue:
                    return pc.IndexOf(args[2]);
                case EWrapperDataParameterCollection_Method.IndexOfParameterName:
                    return pc.IndexOf((string)args[2]);
                case EWrapperDataParameterCollection_Method.Insert:
                    pc.Insert((int)args[2], args[3]);
                    return null;
                case EWrapperDataParameterCollection_Method.Remove:
                    pc.Remove(args[2]);
                    return null;
                case EWrapperDataParameterCollection_Method.RemoveAtIndex:
                    pc.RemoveAt((int)args[2]);
                    return null;
                case EWrapperDataParameterCollection_Method.RemoveAtParameterName:
                    pc.RemoveAt((string)args[2]);
                    return null;
                case EWrapperDataParameterCollection_Method.IListIndexGet:
                    // Find reuses a registered parameter's ID or registers the parameter on first
                    // access.
                    return Find(pc[(int)args[2]]);
                case EWrapperDataParameterCollection_Method.IListIndexSet:
                    pc[(int)args[2]] = args[3];
                    return null;
                case EWrapperDataParameterCollection_Method.IListParameterNameGet:
                    return Find(pc[(string)args[2]]);
                case EWrapperDataParameterCollection_Method.IListParameterNameSet:
                    pc[(string)args[2]] = args[3];
                    return null;
                case EWrapperDataParameterCollection_Method.IsReadOnly:
                    return pc.IsReadOnly;
                case EWrapperDataParameterCollection_Method.IsFixedSize:
                    return pc.IsFixedSize;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// args[2] carries the new value for every setter case.
        /// </summary>
        private object InvokeMethod(IDbDataParameter pc, object[] args)
        {
            var method = (EWrapperDbDataParameter_Method)args[1];

            switch (method)
            {
                case EWrapperDbDataParameter_Method.DbTypeGet:
                    return pc.DbType;
                case EWrapperDbDataParameter_Method.DbTypeSet:
                    pc.DbType = (DbType)args[2];
                    return null;
                case EWrapperDbDataParameter_Method.DirectionGet:
                    return pc.Direction;
                case EWrapperDbDataParameter_Method.DirectionSet:
                    pc.Direction = (ParameterDirection)args[2];
                    return null;
                case EWrapperDbDataParameter_Method.IsNullable:
                    return pc.IsNullable;
                case EWrapperDbDataParameter_Method.ParameterNameGet:
                    return pc.ParameterName;
                case EWrapperDbDataParameter_Method.ParameterNameSet:
                    pc.ParameterName = (string)args[2];
                    return null;
                case EWrapperDbDataParameter_Method.SourceColumnGet:
                    return pc.SourceColumn;
                case EWrapperDbDataParameter_Method.SourceColumnSet:
                    pc.SourceColumn = (string)args[2];
                    return null;
                case EWrapperDbDataParameter_Method.SourceVersionGet:
                    return pc.SourceVersion;
                case EWrapperDbDataParameter_Method.SourceVersionSet:
                    pc.SourceVersion = (DataRowVersion)args[2];
                    return null;
                case EWrapperDbDataParameter_Method.ValueGet:
                    return pc.Value;
                case EWrapperDbDataParameter_Method.ValueSet:
                    pc.Value = args[2];
                    return null;
                case EWrapperDbDataParameter_Method.PrecisionGet:
                    return pc.Precision;
                case EWrapperDbDataParameter_Method.PrecisionSet:
                    // args[2] must arrive as a boxed byte; unboxing a boxed int to byte throws
                    // InvalidCastException. The same applies to Scale.
                    pc.Precision = (byte)args[2];
                    return null;
                case EWrapperDbDataParameter_Method.ScaleGet:
                    return pc.Scale;
                case EWrapperDbDataParameter_Method.ScaleSet:
                    pc.Scale = (byte)args[2];
                    return null;
                case EWrapperDbDataParameter_Method.SizeGet:
                    return pc.Size;
                case EWrapperDbDataParameter_Method.SizeSet:
                    pc.Size = (int)args[2];
                    return null;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Objects the command creates, such as parameters and readers, are registered with New, so
        /// each call gets a fresh ID. Objects it only points to, such as the connection,
        /// transaction and parameter collection, use Find so an existing ID is reused.
        /// </summary>
        private object InvokeMethod(IDbCommand command, object[] args)
        {
            var method = (EWrapperDbCommand_Method)args[1];
            switch (method)
            {
                case EWrapperDbCommand_Method.Prepare:
                    command.Prepare();
                    return null;
                case EWrapperDbCommand_Method.Cancel:
                    command.Cancel();
                    return null;
                case EWrapperDbCommand_Method.CreateParameter:
                    return New(command.CreateParameter());
                case EWrapperDbCommand_Method.ExecuteNonQuery:
                    return command.ExecuteNonQuery();
                case EWrapperDbCommand_Method.ExecuteReader:
                    return New(command.ExecuteReader());
                case EWrapperDbCommand_Method.ExecuteReader_CommandBehavior:
                    return New(command.ExecuteReader((CommandBehavior)args[2]));
                case EWrapperDbCommand_Method.ExecuteScalar:
                    return command.ExecuteScalar();
                case EWrapperDbCommand_Method.ConnectionGet:
                    return Find(command.Connection);
                case EWrapperDbCommand_Method.ConnectionSet:
                    // args[2] is the real connection resolved from the ID the caller sent; the
                    // cast throws if anything else arrived.
                    command.Connection = (IDbConnection)args[2];
                    return null;
                case EWrapperDbCommand_Method.TransactionGet:
                    return Find(command.Transaction);
                case EWrapperDbCommand_Method.TransactionSet:
                    // As with ConnectionSet, the transaction arrives as the real object resolved
                    // from its ID.
                    command.Transaction = (IDbTransaction)args[2];
                    return null;
                case EWrapperDbCommand_Method.CommandTextGet:
                    return command.CommandText;
                case EWrapperDbCommand_Method.CommandTextSet:
                    command.CommandText = (string)args[2];
                    return null;
                case EWrapperDbCommand_Method.CommandTimeoutGet:
                    return command.CommandTimeout;
                case EWrapperDbCommand_Method.CommandTimeoutSet:
                    command.CommandTimeout = (int)args[2];
                    return null;
                case EWrapperDbCommand_Method.CommandTypeGet:
                    return command.CommandType;
                case EWrapperDbCommand_Method.CommandTypeSet:
                    command.CommandType = (CommandType)args[2];
                    return null;
                case EWrapperDbCommand_Method.Parameters:
                    // The parameter collection is the same object on every call, so Find returns
                    // the same ID each time after the first.
                    return Find(command.Parameters);
                case EWrapperDbCommand_Method.UpdatedRowSourceGet:
                    return command.UpdatedRowSource;
                case EWrapperDbCommand_Method.UpdatedRowSourceSet:
                    command.UpdatedRowSource = (UpdateRowSource)args[2];
                    return null;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private object InvokeMethod(IDbConnection connection, object[] args)
        {
            // Cases that match return from inside the switch. An unlisted value falls out of the
            // switch and reaches the throw after it.
            var method = (EWrapperDbConnection_Method)args[1];
            switch (method)
            {
                case EWrapperDbConnection_Method.BeginTransaction:
                    // Each new transaction gets its own ID, and that ID is what later Method calls
                    // target.
                    return New(connection.BeginTransaction());
                case EWrapperDbConnection_Method.BeginTransaction_IsolationLevel:
                    return New(connection.BeginTransaction((IsolationLevel)args[2]));
                case EWrapperDbConnection_Method.Close:
                    connection.Close();
                    return null;
                case EWrapperDbConnection_Method.ChangeDatabase:
                    connection.ChangeDatabase((string)args[2]);
                    return null;
                case EWrapperDbConnection_Method.CreateCommand:
                    return New(connection.CreateCommand());
                case EWrapperDbConnection_Method.Open:
                    connection.Open();
                    return null;
                case EWrapperDbConnection_Method.ConnectionStringGet:
                    return connection.ConnectionString;
                case EWrapperDbConnection_Method.ConnectionStringSet:
                    connection.ConnectionString = (string)args[2];
                    return null;
                case EWrapperDbConnection_Method.ConnectionTimeoutGet:
                    return connection.ConnectionTimeout;
                case EWrapperDbConnection_Method.ConnectionTimeoutSet:
                    // IDbConnection.ConnectionTimeout has no setter, so only an OdbcConnection
                    // takes the value. The case returns the assigned value for ODBC and null for
                    // every other connection type.
                    var oc = connection as System.Data.Odbc.OdbcConnection;
                    if (oc != null)
                        return oc.ConnectionTimeout = (int)args[2];
                    return null;
                case EWrapperDbConnection_Method.Database:
                    return connection.Database;
                case EWrapperDbConnection_Method.State:
                    return connection.State;
                case EWrapperDbConnection_Method.GetSchema:
                    // GetSchema exists only on DbConnection. args[2] is the collection name, and
                    // any other connection type returns null.
                    var dbc = connection as System.Data.Common.DbConnection;
                    if (dbc != null)
                    {
                        return dbc.GetSchema((string)args[2]);
                    }
                    return null;
            }
            throw new ArgumentOutOfRangeException();
        }
    }
}
