/*
 * Implements the SQL Server provider on System.Data.SqlClient. Its insert replaces the base
 * per-row command with SqlBulkCopy: it unwraps the connection and copies the rows into a DataTable
 * typed from the column metadata, parsing geometry text into SqlGeometry. On a truncation error it
 * reads the table schema to name the column at fault. It also builds and parses connection strings
 * with Windows authentication, swaps the catalog when creating connection strings, drops
 * parameters with repeated names, and sorts SqlException error numbers into deadlock or transient.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.Controls;
using IxbeDor.Insight.DBCore.SqlLayer;
using log4net;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    public class MSSql_DBProvider : DBProvider
    {
        public const string ProviderName = "sql";

        #region Properties
        public override string ShortName
        {
            get { return ProviderName; }
        }

        public override string VisualRepresentation
        {
            get { return "Sql server Provider"; }
        }

        public override string ConnectionStringTemplate
        {
            get { return "Data Source=;Initial Catalog=; User Id=;Password=;"; }
        }
        #endregion
        #region Public members

        public override IDbConnection GetConnection(ConnectionInformation info)
        {
            var connection = new SqlConnection();
            InitConnection(connection, info);

            return connection;
        }

        public override string GetColumnTypeName(int typeIndex)
        {
            // Column type names are not provided here; every call throws.
            throw new NotSupportedException();
        }

        #endregion

        #region Protected members

        /// <summary>
        /// Strips ConnectionWrapper layers recursively until it reaches a SqlConnection, which
        /// SqlBulkCopy requires. Any other type throws ArgumentException naming that type.
        /// </summary>
        private SqlConnection GetConnection(IDbConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (connection is SqlConnection)
            {
                return (SqlConnection)connection;
            }

            if (connection is ConnectionWrapper)
            {
                return GetConnection(((ConnectionWrapper)connection).Connection);
            }

            throw new ArgumentException("Argument is of wrong type. Type is " + connection.GetType().Name);
        }

        /// <summary>
        /// Executes non query using specified connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="transaction">The transaction.</param>
        protected override void ExecuteNonQuery(ConnectionInformation connectionInfo,
                                                SqlFastInsert query,
                                                IDbConnection connection,
                                                IDbTransaction transaction)
        {
            // With a transaction, its connection is used instead of the connection argument, and
            // the bulk copy joins that transaction through the cast to SqlTransaction.
            var sqlConnection = GetConnection(transaction == null ? connection : transaction.Connection);
            // Records whether the connection started open. If the bulk copy leaves it closed, the
            // finally block reopens it so the caller's open connection stays usable.
            var reopen = sqlConnection.State == ConnectionState.Open;
            SqlBulkCopy bulk;
            if (transaction != null)
            {
                bulk = new SqlBulkCopy(sqlConnection, SqlBulkCopyOptions.Default, (SqlTransaction)transaction);
            }
            else
            {
                bulk = new SqlBulkCopy(sqlConnection);
            }

            bulk.BulkCopyTimeout = connectionInfo.QueryTimeout;

            using (bulk)
            {
                // The destination name is rendered through the SQL generator. The truncation
                // schema lookup below uses the plain table name instead.
                bulk.DestinationTableName = query.Table.GetSql(new SqlQueryEnvironment(connectionInfo, false));
                var rowsTable = new DataTable();
                for (var i = 0; i < query.Columns.Count; i++)
                {
                    var column = query.Columns[i];
                    var name = column.GetName(connectionInfo);

                    // Mappings use the source ordinal, so DataTable column i always feeds the
                    // destination column named name.
                    bulk.ColumnMappings.Add(i, name);

                    Type type;
                    // For DbType.Object columns with a UdtType, only geometry is supported. Any
                    // other UDT throws InvalidOperationException before anything is written.
                    if (column.Type == DbType.Object && !string.IsNullOrEmpty(column.UdtType))
                    {
                        if (StringComparer.InvariantCultureIgnoreCase
                            .Equals(column.UdtType, "geometry"))
                        {
                            type = ParseGeometries(query, i);
                        }
                        else
                        {
                            throw new InvalidOperationException("UDT type '" + column.UdtType +
                                                                "' is not recognized");
                        }
                    }
                    else
                    {
                        type = SqlHelper.ConvertToType(column.Type);
                    }

                    rowsTable.Columns.Add(name, type);
                }

                for (var i = 0; i < query.Rows.Count; i++)
                {
                    // Each source row becomes one DataTable row, with values matched to columns by
                    // position. Geometry cells already hold SqlGeometry objects by this point.
                    rowsTable.Rows.Add(query.Rows[i]);
                }

                try
                {
                    var startMessage = string.Format("saving of {0} rows. Table '{1}'",
                        query.RowsCount, query.Table.Name);
                    _logger.Debug("Starting " + startMessage);
                    bulk.WriteToServer(rowsTable);
                    _logger.Debug("Completed " + startMessage);
                }
                catch (InvalidOperationException exception)
                {
                    if (exception.InnerException != null)
                    {
                        // Compares against the exact English text of the inner message; any other
                        // wording skips the column diagnosis.
                        if (exception.InnerException.Message ==
                            "String or binary data would be truncated.")
                        {
                            // The Columns schema restrictions are catalog, owner, table and
                            // column, so this fetches every column of tables with this name.
                            string columnName = CheckCharColumns(
                                sqlConnection.GetSchema("Columns",
                                new[] { null, null, query.Table.Name, null }), rowsTable);
                            if (columnName != null)
                            {
                                throw new InvalidOperationException(
                                    exception.InnerException.Message + " Column Name: " + columnName,
                                    exception.InnerException);
                            }
                            throw;
                        }

                        // Rethrows the inner exception itself, so the thrown exception is the
                        // SqlException that IsDeadlockException and IsTransient inspect directly.
                        if (IsDeadlockException(exception.InnerException, connectionInfo) || IsTransient(exception.InnerException))
                        {
                            throw exception.InnerException;
                        }
                    }
                    // Any other InvalidOperationException propagates unchanged. Other exception
                    // types are not caught here, but the finally block still runs.
                    throw;
                }
                finally
                {
                    if (reopen && sqlConnection.State != ConnectionState.Open)
                    {
                        sqlConnection.Open();
                    }
                }
            }
        }

        private static string CheckCharColumns(DataTable columnsTable, DataTable dataTable)
        {
            // Only varchar and nvarchar columns are checked. A null limit becomes 0 and is skipped
            // below, as are columns absent from the data and null cells.
            var charColumns =
                columnsTable.Rows.Cast<DataRow>()
                    .Where(dataRow => ((string)dataRow["DATA_TYPE"] == "varchar" || (string)dataRow["DATA_TYPE"] == "nvarchar"))
                    .Select(dataRow => new ColumnInfo
                                 {
                                     ColumnName = (string)dataRow["COLUMN_NAME"],
                                     CharMaxLength = dataRow.IsNull("CHARACTER_MAXIMUM_LENGTH")
                                     ? 0
                                     : (int)dataRow["CHARACTER_MAXIMUM_LENGTH"],
                                     MaxLen = 0
                                 })
                    .ToList();

            if (charColumns.Any())
            {
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    foreach (ColumnInfo charColumn in charColumns)
                    {
                        if (charColumn.CharMaxLength <= 0)
                        {
                            //MAX VALUE column
                            continue;
                        }

                        if (!dataTable.Columns.Contains(charColumn.ColumnName) || dataRow.IsNull(charColumn.ColumnName))
                        {
                            continue;
                        }

                        // Assumes those cells hold strings. MaxLen keeps the longest length seen
                        // so far across rows, and the first column whose longest value passes its
                        // limit is returned at once. For example, for an nvarchar(5) column the
                        // value "abcdef" of length 6 returns that column.
                        var s = (string)dataRow[charColumn.ColumnName];
                        if (!string.IsNullOrEmpty(s) && s.Length > charColumn.MaxLen)
                        {
                            charColumn.MaxLen = s.Length;
                        }
                        if (charColumn.MaxLen > charColumn.CharMaxLength)
                        {
                            return charColumn.ColumnName;
                        }
                    }
                }
            }

            // Null means no value exceeded its limit, and the caller then rethrows the original
            // exception.
            return null;
        }

        /// <summary>
        /// NoInlining keeps the references to Microsoft.SqlServer.Types inside this method instead
        /// of its caller, so the JIT needs that assembly only when this method is compiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Type ParseGeometries(SqlFastInsert query, int i)
        {
            var type = typeof(Microsoft.SqlServer.Types.SqlGeometry);
            foreach (var row in query.Rows)
            {
                // Only string cells are parsed, and they are replaced in place in query.Rows, so
                // the conversion stays in the query. Other values, including nulls and existing
                // SqlGeometry objects, pass through unchanged.
                var s = row[i] as string;
                if (s != null)
                {
                    row[i] = Microsoft.SqlServer.Types.SqlGeometry.Parse(s);
                }
            }
            return type;
        }

        #endregion Protected members and properties

        #region Public members

        /// <summary>
        ///     Class containing column information.
        /// </summary>
        private class ColumnInfo
        {
            #region Public members

            /// <summary>
            /// CharMaxLength holds the declared limit from the schema; MaxLen holds the longest
            /// value length found so far.
            /// </summary>
            public string ColumnName;
            public int CharMaxLength;
            public int MaxLen;
            #endregion
        }

        public string GetMasterConnectionString(ConnectionInformation information)
        {
            // Unless a subclass overrides GetDatabaseConnectionString, this returns the stored
            // connection string unchanged, because the base version ignores the name.
            return GetDatabaseConnectionString(information, string.Empty);
        }

        public override string CreateConnectionString(ConnectionInformation information, string newDbName)
        {
            // Keeps every other setting and changes only Initial Catalog. An empty newDbName
            // selects "master", and "tmp" on a string with Initial Catalog=app gives the same
            // string with catalog tmp.
            var builder = new SqlConnectionStringBuilder(information.ConnectionString)
            {
                InitialCatalog = string.IsNullOrEmpty(newDbName) ? "master" : newDbName
            };
            return builder.ToString();
        }


        #endregion Public members

        #region Private fields

        private static readonly ILog _logger = LogManager.GetLogger(typeof(MSSql_DBProvider));

        #endregion Private fields

        /// <summary>
        /// Filter parameters for duplicates.
        /// </summary>
        /// <param name="list">Input list of DB parameter.</param>
        /// <returns>Filterer list</returns>
        public override List<DBCore.SQLLayer.SQLParameter> FilterParameters(List<DBCore.SQLLayer.SQLParameter> list)
        {
            // The first occurrence of each Name wins and the order is kept. Names compare
            // case-sensitively, so "@a", "@b", "@a" becomes "@a", "@b", while "@A" would be kept
            // beside "@a".
            var viewed = new Dictionary<string, object>();
            var result = new List<DBCore.SQLLayer.SQLParameter>();
            foreach (var param in list)
            {
                if (!viewed.ContainsKey(param.Name))
                {
                    result.Add(param);
                    viewed.Add(param.Name, null);
                }
            }
            return result;
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new SQLConnectionControl();
        }

        public override Dictionary<string, string> ParseConnectionstring(Dictionary<string, string> parameters)
        {
            // Starts from the base key mapping and adds exactly one UseWindowsAuthentification
            // entry. trusted_connection is checked before integrated security, so it decides when
            // both are present.
            var result = base.ParseConnectionstring(parameters);

            // Values such as "yes" or "sspi" are normalised to "True" or "False", because
            // ConstructConnectionString later calls bool.Parse on the stored value, which accepts only
            // "true" or "false".
            if (parameters.ContainsKey("trusted_connection"))
            {
                result.Add("UseWindowsAuthentification", IsTrueValue(parameters["trusted_connection"]).ToString());
            }
            else if (parameters.ContainsKey("integrated security"))
            {
                result.Add("UseWindowsAuthentification", IsTrueValue(parameters["integrated security"]).ToString());
            }
            else
            {
                result.Add("UseWindowsAuthentification", false.ToString());
            }

            return result;
        }

        private static bool IsTrueValue(string value)
        {
            // Trims and ignores case, so " Yes " counts as true, while "1" and null count as
            // false.
            var v = (value ?? string.Empty).Trim();
            return v.Equals("true", StringComparison.OrdinalIgnoreCase) ||
                   v.Equals("yes", StringComparison.OrdinalIgnoreCase) ||
                   v.Equals("sspi", StringComparison.OrdinalIgnoreCase);
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments,
                                                         bool hidePassword)
        {
            // Host and Database always fill {0} and {1}. With Windows authentication no user or
            // password is added, and the two-placeholder template is returned.
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));

            // A missing UseWindowsAuthentification entry means SQL authentication with user and
            // password.
            if (parameters.ContainsKey("UseWindowsAuthentification") &&
                bool.Parse(GetParameter(parameters, "UseWindowsAuthentification")))
            {
                return "Data Source={0};Initial Catalog={1}; Integrated Security=SSPI";
            }

            // For example, Host "srv", Database "app", User "sa" and Password "pw" with
            // hidePassword give arguments "srv", "app", "sa", "**".
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));

            return "Data Source={0};Initial Catalog={1}; User Id={2};Password={3};";
        }


        public override bool IsDeadlockException(Exception exception, ConnectionInformation connectionInformation)
        {
            var sqlException = exception as SqlException;
            var ex = sqlException;
            // Only a direct SqlException is examined, with no unwrapping, and the numbers 1204,
            // 1205 and 1222 count as deadlock. Otherwise a TestDeadLockException counts only when
            // its IsTransient flag is false, the opposite of the case IsTransient accepts.
            if (ex == null || ex.Number != 1204 && ex.Number != 1205 && ex.Number != 1222)
            {
                var testDeadLockException = exception as TestDeadLockException;
                return testDeadLockException != null && !testDeadLockException.IsTransient;
            }
            return true;
        }
        public override bool IsTransient(Exception ex)
        {
            if (ex != null)
            {
                var testDeadLockException = ex as TestDeadLockException;
                // A test exception flagged as transient is reported here, and IsDeadlockException
                // does not report it as a deadlock.
                if (testDeadLockException != null && testDeadLockException.IsTransient)
                {
                    return true;
                }

                // Unwraps one RepositoryIOException and then one IxbeDorDBException layer, in that
                // order, before inspecting for SqlException.
                var repositoryIOException = ex as RepositoryIOException;
                if (repositoryIOException != null)
                {
                    ex = repositoryIOException.InnerException;
                }

                var ixbeDorDbException = ex as IxbeDorDBException;
                if (ixbeDorDbException != null)
                {
                    ex = ixbeDorDbException.InnerException;
                }

                SqlException sqlException;
                if ((sqlException = ex as SqlException) != null)
                {
                    // One error in the collection with a listed number makes the whole exception
                    // transient. Unlisted numbers are logged at debug level and the scan
                    // continues.
                    foreach (SqlError error in sqlException.Errors)
                    {
                        switch (error.Number)
                        {
                            //0 – Can occur when a connection is closed.
                            case 0:
                            //6 – Can occur in generating SQLDataReader functions. This is transient if it occurs within an SQLConnection function.
                            case 6:
                            //64 -A connection was successfully established with the server, but then an error occurred during the login process.
                            case 64:
                            //233 – The client was unable to establish a connection because of an error during connection initialization process before login. Possible causes include the following: the client tried to connect to an unsupported version of SQL Server; the server was too busy to accept new connections; or there was a resource limitation (insufficient memory or maximum allowed connections) on the server.
                            case 233:
                            //10053 – A transport-level error has occurred when receiving results from the server.
                            case 10053:
                            //10054 –A transport-level error has occurred when sending the request to the server.
                            case 10054:
                            //10060 – A network-related or instance-specific error occurred while establishing a connection to SQL Server.
                            case 10060:
                            //10928 – Resource ID : %d. 
                            case 10928:
                            //10929 – Resource ID : %d. 
                            case 10929:
                            //40143 – The service has encountered an error processing your request. Please try again.
                            case 40143:
                            //40197 – The service has encountered an error processing your request. Please try again.
                            case 40197:
                            //40540,40613 – The service has encountered an error processing your request. Please try again.
                            case 40540:
                            case 40613:
                                return true;
                            default:
                                _logger.Debug("Error code=" + error.Number);
                                break;
                        }
                    }
                }
                else if (ex is InvalidOperationException && ex.InnerException is SqlException)
                {
                    // A SqlException wrapped in InvalidOperationException counts only for error
                    // number 6.
                    foreach (SqlError error in ((SqlException)ex.InnerException).Errors)
                    {
                        var code = error.Number;
                        if (code == 6)
                        {
                            return true;
                        }
                    }
                }
                else if (ex is TimeoutException)
                {
                    return true;
                }
            }
            // A null input, or anything not matched above, is reported as not transient.
            return false;
        }
    }
}
