/*
 * Inserts rows into Oracle and reads Oracle numbers through ODP.NET, reaching it only by
 * reflection over the assembly behind the factory registered as Oracle.DataAccess.Client. The
 * Factory getter loads that factory once and fills shared static caches: the OracleDbType values
 * by name, the parameter constructor, and the methods for array binding and OracleDecimal access.
 * ExecuteNonQuery builds one parameterised INSERT and sends rows in column-major blocks of at most
 * BatchSize using array binding. Auto-increment, geometry and binary columns get special handling.
 * The static helpers read those caches, so Factory must be read before they are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Text;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.Controls;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.WrappersForOracle;
using log4net;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    public class ODP_DBProvider : OracleDBProvider
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ODP_DBProvider));
        /// <summary>
        /// _factory is volatile and is written last in the Factory getter. A thread that sees it
        /// non-null therefore also sees the caches that were filled before it.
        /// </summary>
        static volatile DbProviderFactory _factory;
        /// <summary>
        /// OracleDbType enum values keyed by their names, such as Blob or NVarchar2. It stays null
        /// until Factory has run.
        /// </summary>
        static Dictionary<string, object> _oracleODPdotNETTypes;

        /// <summary>
        /// The OracleException type and its public Number property, looked up once for
        /// IsDeadlockException. Either may be null if the assembly lacks them.
        /// </summary>
        static Type _exceptionType;
        static PropertyInfo _exceptionNumberProperty;
        /// <summary>
        /// Largest number of rows bound in one execution. For example, 45000 rows go out as blocks
        /// of 20000, 20000 and 5000.
        /// </summary>
        private const int BatchSize = 20000;

        #region Properties
        private static DbProviderFactory Factory
        {
            get
            {
                // Double-checked lazy load. The unlocked null test skips the lock once loading is
                // done, and the second test under factoryLock stops two threads from both building
                // the caches.
                if (_factory == null)
                {
                    lock(factoryLock)
                    {
                        if (_factory == null)
                        {
                            DbProviderFactory factory;
                            try
                            {
                                factory = DbProviderFactories.GetFactory("Oracle.DataAccess.Client");
                            }
                            catch (Exception e)
                            {
                                throw new ApplicationException("Can't load ODP.NET Provider", e);
                            }

                            var asm = factory.GetType().Assembly;
                            var oracleDbTypeType = asm.GetType("Oracle.DataAccess.Client.OracleDbType");
                            var oleDataReaderType = asm.GetType("Oracle.DataAccess.Client.OracleDataReader");
                            var oleParameterType = asm.GetType("Oracle.DataAccess.Client.OracleParameter");
                            var oracleDecimalType = asm.GetType("Oracle.DataAccess.Types.OracleDecimal");
                            _exceptionType = asm.GetType("Oracle.DataAccess.Types.OracleException");
                            _exceptionNumberProperty = _exceptionType?.GetProperty("Number", BindingFlags.Instance | BindingFlags.Public);

                            _setOracleCommandArrayBindCount = 
                                asm.GetType("Oracle.DataAccess.Client.OracleCommand").GetProperty("ArrayBindCount").GetSetMethod();
                            _getOracleDecimal = oleDataReaderType.GetMethod("GetOracleDecimal");
                            _getDecimalValue = oracleDecimalType.GetProperty("Value").GetGetMethod();
                            _setDecimalPrecision = oracleDecimalType.GetMethod("SetPrecision");

                            _oracleDbParameterConstructor = oleParameterType.GetConstructor(new[] {
                                typeof(string), oracleDbTypeType, typeof(object), typeof(ParameterDirection)
                            });
                            _getIsNull = oracleDecimalType.GetProperty("IsNull").GetGetMethod();

                            _oracleODPdotNETTypes = new Dictionary<string, object>();
                            // Each enum value is stored under its ToString name. This lets
                            // ConvertToOracleDbType and ExecuteNonQuery pick Oracle types by name
                            // without a compile-time reference to ODP.NET.
                            foreach (var t in Enum.GetValues(oracleDbTypeType))
                            {
                                var key = t.ToString();
                                _oracleODPdotNETTypes.Add(key, t);
                            }

                            // Assigned only after every cache above is set, so no reader that sees
                            // a non-null factory finds the caches half filled.
                            _factory = factory;
                        }
                    }
                }

                return _factory; 
            }
        }

        public override string ShortName
        {
            get
            {
                return ProviderName;
            }
        }

        public override string VisualRepresentation
        {
            get
            {
                return "ODP.NET Provider";
            }
        }

        public override string ConnectionStringTemplate
        {
            get
            {
                return @"User Id=;Password=; Data Source=;";
            }
        }

        /// <summary>
        /// Uses the ODP.NET factory, so the first connection also triggers the reflection load that
        /// the static helpers depend on.
        /// </summary>
        protected override IDbConnection GetOracleConnection(ConnectionInformation info)
        {
            var connection = Factory.CreateConnection();
            InitConnection(connection, info);
            return connection;
        }

        public override string GetColumnTypeName(int typeIndex)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads column i as an OracleDecimal through reflection, and a database NULL becomes
        /// DBNull.Value. Otherwise the static SetPrecision cuts the value to 28 digits so it fits a
        /// .NET decimal, and then its Value is read.
        /// </summary>
        public override object GetNumberValue(IDataReader reader, int i)
        {
            var dec = _getOracleDecimal.Invoke(reader, new object[] { i });

            if ((bool)_getIsNull.Invoke(dec, null))
            {
                return DBNull.Value;
            }
            dec = _setDecimalPrecision.Invoke(null, new[] { dec, 28 });
            return _getDecimalValue.Invoke(dec, null);
        }

        /// <summary>
        /// Builds the INSERT INTO table(columns) VALUES (...) text once, then runs it once per
        /// block of rows. The column list is printed before the loop below removes auto-increment
        /// columns, so it still names them, and their VALUES entry is an expression rather than a
        /// parameter.
        /// </summary>
        protected override void ExecuteNonQuery(ConnectionInformation connectionInfo, SqlFastInsert query,
                                        IDbConnection connection, IDbTransaction transaction)
        {
            string paramName = "p";
            StringBuilder queryString = new StringBuilder();
            var environment = new SqlQueryEnvironment(connectionInfo);
            queryString.AppendFormat("INSERT INTO {0}(", query.Table.GetSql(environment));
            SqlHelper.PrintList(queryString, query.Columns, environment, ", ", ") ");
            queryString.Append("VALUES (");

            // Appends a comma after slot i unless i is the last remaining column. It reads
            // Columns.Count at call time, so it stays correct after columns are removed.
            Func<int, StringBuilder> AppendArraysDelimiter = i =>
            {
                if (i != query.Columns.Count - 1)
                {
                    queryString.Append(", ");
                }
                return queryString;
            };
            // Reading Factory here also ensures the type caches used by AddParameter below are
            // loaded.
            var command = Factory.CreateCommand();
            var geometryColumnsIndexes = new HashSet<int>();

            var queryEnvironment = new SqlQueryEnvironment(connectionInfo);
            for (int i = 0; i < query.Columns.Count; i++)
            {
                // Removing the column shifts later columns down, so i is decremented to revisit
                // the same index. Parameter names, geometry indexes and row blocks then all refer
                // to the shortened list. Example: with columns Id (auto-increment) and Name, Id is
                // removed and i becomes -1. A comma follows because Count-1 is now 0, and Name is
                // then bound as :p0.
                if (query.Columns[i] is SqlAutoIncrementColumn)
                {
                    query.RemoveColumnAt(i--);
                    queryString.Append(new SqlAutoIncrementValue(query.Table).GetSql(environment));
                    AppendArraysDelimiter(i);
                }
                else if (StringComparer.InvariantCultureIgnoreCase.Equals(query.Columns[i].UdtType, "geometry"))
                {
                    // A geometry column gets two parameters: p{i}D as a null flag and p{i} as
                    // text. They are combined in a case expression that gives NULL when the flag
                    // is null and otherwise passes the text to Geometry_FromText. The flag
                    // parameter is added first.
                    var isNullParameter = new SqlParam(paramName + i + "D", DBNull.Value);
                    var parameter = new SqlParam(paramName + i, DBNull.Value);
                    var asCaseExpression = new SqlCase(new SqlFunction("Geometry_FromText", parameter), new[] {
                        new KeyValuePair<ISqlExpression, ISqlExpression>(
                            new SqlMathExpression(isNullParameter, SqlOperator.IsNull),
                            SqlConstant.Null
                        )
                    });
                    queryString.Append(asCaseExpression.GetSql(queryEnvironment));
                    AppendArraysDelimiter(i);
                    AddParameter(isNullParameter.Name, DBNull.Value, _oracleODPdotNETTypes["NVarchar2"], command);
                    AddParameter(parameter.Name, DBNull.Value, _oracleODPdotNETTypes["Clob"], command);
                    geometryColumnsIndexes.Add(i);
                }
                else
                {
                    queryString.AppendFormat(":" + paramName + i);
                    AppendArraysDelimiter(i);

                    if (query.Columns[i].Type != DbType.Binary)
                    {
                        AddParameter(paramName + i, null, query.Columns[i].Type, command);
                    }
                    else
                    {
                        // A binary column becomes Blob if any row holds more than 2000 bytes for
                        // it, and Raw otherwise. One type covers the whole insert for that column.
                        object type;
                        if (IsDataLagerThan2000(query, i))
                        {
                            type = _oracleODPdotNETTypes["Blob"];
                        }
                        else
                        {
                            type = _oracleODPdotNETTypes["Raw"];
                        }
                        AddParameter(paramName + i, null, type, command);
                    }
                }
            }
            queryString.Append(")");

            command.CommandTimeout = connectionInfo.QueryTimeout;
            // A wrapped connection is unwrapped so the ODP.NET command gets the underlying
            // DbConnection.
            var connetion = connection as WrappedOracleDBConnection;
            command.Connection = connetion != null ? (DbConnection)connetion.Connection : (DbConnection)connection;
            command.CommandText = queryString.ToString();

            var logMessage = string.Format("saving of {0} rows. Table '{1}'", query.RowsCount, query.Table.Name);
            _logger.Debug("Starting " + logMessage);
            // currentRow advances by the size of each block. With no rows the loop body never runs
            // and nothing is executed.
            for (int currentRow = 0; currentRow < query.Rows.Count;)
            {
                int rows;
                var rowsBlock = GetNextRowsBlock(query, currentRow, out rows);
                currentRow += rows;
                // ArrayBindCount is set to this block's row count, so every parameter array has
                // that many entries.
                _setOracleCommandArrayBindCount.Invoke(command, new object[] {rows});
                // delta walks command.Parameters in the order they were added: two slots for a
                // geometry column (flag, then text) and one for any other column. Meanwhile i
                // walks the columns of the block.
                int delta = 0;
                for (int i = 0; i < rowsBlock.Count; i++)
                {
                    if (geometryColumnsIndexes.Contains(i))
                    {
                        object[] isNullArray;
                        var geometryArray = GetGeometryString(rowsBlock[i], out isNullArray);
                        command.Parameters[delta++].Value = isNullArray;
                        command.Parameters[delta++].Value = geometryArray;
                    }
                    else
                    {
                        command.Parameters[delta++].Value = rowsBlock[i];
                    }
                }

                command.ExecuteNonQuery();
            }
            _logger.Debug("Completed " + logMessage);
        }

        /// <summary>
        /// Splits one geometry column of a block into text values and flags. A present value
        /// becomes its ToString text with flag "1". A null or DBNull value gives DBNull for both,
        /// so the case expression produces NULL.
        /// </summary>
        private static object[] GetGeometryString(object[] values, out object[] isNullValue)
        {
            var geometryArray = new object[values.Length];
            isNullValue = new object[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] != null && values[i] != DBNull.Value)
                {
                    geometryArray[i] = values[i].ToString();
                    isNullValue[i] = "1";
                }
                else
                {
                    geometryArray[i] = DBNull.Value;
                    isNullValue[i] = DBNull.Value;
                }
            }

            return geometryArray;
        }

        private bool IsDataLagerThan2000(SqlFastInsert query, int aColumnIndex)
        {
            // Scans every row for this column. Values that are not byte arrays are skipped, and
            // the first array longer than 2000 bytes returns true.
            for (int j = 0; j < query.Rows.Count; j++)
            {
                var val = query.Rows[j][aColumnIndex] as byte[];
                if (val != null && val.Length > 2000)
                {
                    return true; ;
                }
            }

            return false;
        }

        private static void AddParameter(string name, object value, object type, IDbCommand command)
        {
            // Builds an OracleParameter through the cached constructor with direction Input. type
            // must be a boxed OracleDbType value taken from the cache.
            var param = _oracleDbParameterConstructor.Invoke(new[] {name, type, value, ParameterDirection.Input});
            command.Parameters.Add(param);
        }

        public static void AddParameter(string name, object value, DbType type, IDbCommand command)
        {
            // Converts the DbType first, so this overload needs Factory to have been loaded.
            var odpType = ConvertToOracleDbType(type);
            AddParameter(name, value, odpType, command);
        }

        /// <summary>
        /// Cuts the rows from currentRow into a column-major block: one array per column, each with
        /// min(remaining rows, BatchSize) entries. With 25000 rows and currentRow 20000, rowsCount
        /// is 5000. A row shorter than the column count leaves null in its missing slots.
        /// </summary>
        private static List<object[]> GetNextRowsBlock(SqlFastInsert query, int currentRow, out int rowsCount)
        {
            var result = new List<object[]>();
            rowsCount = query.Rows.Count - currentRow > BatchSize ? BatchSize : query.Rows.Count - currentRow;
            for (int i = 0; i < query.Columns.Count; i++)
            {
                var columnValues = new object[rowsCount];
                for (int r = 0; r < rowsCount; r++)
                {
                    var row = query.Rows[r + currentRow];
                    if (i < row.Length)
                    {
                        columnValues[r] = row[i];
                    }
                }
                result.Add(columnValues);
            }

            return result;
        }

        public override bool IsDBException(Exception exception)
        {
            return exception is DbException;
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            // The host field is relabelled TNS Name and the database field is hidden, because the
            // built string has only a Data Source.
            var editor = new BaseConnectionControl();
            editor.SetHostLabel("TNS Name");
            editor.SetDatabaseNameVisible(false);
            return editor;
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            arguments.Add(GetParameter(parameters, "Host"));
            return @"User Id={0};Password={1}; Data Source={2};";
        }

        /// <summary>
        /// Maps a DbType to a boxed OracleDbType found by name. Signed and unsigned integers share
        /// a type, Boolean goes to Int32, and Date and DateTime both go to Date. Any DbType not
        /// listed, such as Guid, falls back to Varchar2.
        /// </summary>
        public static object ConvertToOracleDbType(DbType type)
        {
            switch (type)
            {
                case DbType.Binary:
                    return _oracleODPdotNETTypes["Blob"];
                case DbType.SByte:
                case DbType.Byte:
                    return _oracleODPdotNETTypes["Byte"];
                case DbType.Date:
                    return _oracleODPdotNETTypes["Date"];
                case DbType.DateTime:
                    return _oracleODPdotNETTypes["Date"];
                case DbType.Decimal:
                case DbType.Currency:
                    return _oracleODPdotNETTypes["Decimal"];
                case DbType.Double:
                case DbType.VarNumeric:
                    return _oracleODPdotNETTypes["Double"];
                case DbType.Int16:
                case DbType.UInt16:
                    return _oracleODPdotNETTypes["Int16"];
                case DbType.Int32:
                case DbType.UInt32:
                case DbType.Boolean:
                    return _oracleODPdotNETTypes["Int32"];
                case DbType.Int64:
                case DbType.UInt64:
                    return _oracleODPdotNETTypes["Int64"];
                case DbType.Single:
                    return _oracleODPdotNETTypes["Single"];
                case DbType.AnsiString:
                case DbType.AnsiStringFixedLength:
                    return _oracleODPdotNETTypes["Varchar2"];
                case DbType.String:
                    return _oracleODPdotNETTypes["NVarchar2"];
                case DbType.Time:
                    return _oracleODPdotNETTypes["TimeStamp"];
                case DbType.StringFixedLength:
                    return _oracleODPdotNETTypes["Char"];
                default:
                    return _oracleODPdotNETTypes["Varchar2"];
            }
        }

        /// <summary>
        /// Returns true only for an exception of the reflected OracleException type whose Number is
        /// the int 60 or 4020. Any other type, including a wrapper around one, gives false. A null
        /// exception throws ArgumentNullException.
        /// </summary>
        public override bool IsDeadlockException(Exception exception, ConnectionInformation connectionInformation)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }
            // Read only to force the reflection load, so that _exceptionType and
            // _exceptionNumberProperty are set.
            var factory = Factory;
            if (_exceptionType == null || _exceptionNumberProperty == null || 
                !_exceptionNumberProperty.CanRead || !_exceptionType.IsAssignableFrom(exception.GetType()))
            {
                return false;
            }

            var exceptionNumberValue = _exceptionNumberProperty.GetValue(exception);
            var isInt = exceptionNumberValue is int;
            var eValue = exceptionNumberValue as int? ?? 0;
            return isInt && (eValue == 60 || eValue == 4020);
        }

        #endregion

        #region Constructors
        #endregion

        #region Methods

        #endregion

        public const string ProviderName = "odp";

        private static object factoryLock = new object();

        /// <summary>
        /// Reflected ODP.NET members, all set in the Factory getter before _factory is assigned.
        /// </summary>
        private static MethodInfo _getOracleDecimal;
        private static MethodInfo _getDecimalValue;
        private static MethodInfo _setDecimalPrecision;
        private static MethodInfo _getIsNull;
        private static MethodInfo _setOracleCommandArrayBindCount;

        private static ConstructorInfo _oracleDbParameterConstructor;
    }
}
