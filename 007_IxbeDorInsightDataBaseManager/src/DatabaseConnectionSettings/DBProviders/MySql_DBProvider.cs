/*
 * Supplies MySQL connections through Connector/NET along with the MySQL-specific parts of the
 * provider contract. These are a connection string built from Host, Database, User and password, a
 * derived string that swaps only the database, and a numeric column type map. Deadlock and
 * transient-error checks search the exception chain for the server's error number.
 * GetDatabaseConnectionString and CreateConnectionString return the same result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using IxbeDor.Insight.DBCore;
using MySql.Data.MySqlClient;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    /// <summary>
    /// MySQL through Connector/NET (MySql.Data), registered under the short name "cn".
    /// </summary>
    public class MySql_DBProvider : DBProvider
    {
        /// <summary>
        /// Public so other code can compare a provider name against it; the settings classes match
        /// it through ShortName, ignoring case.
        /// </summary>
        public const string ProviderName = "cn";

        /// <summary>
        /// Server error numbers: deadlock found, lock wait timeout exceeded.
        /// </summary>
        private const int DeadlockErrorNumber = 1213;
        private const int LockWaitTimeoutErrorNumber = 1205;

        public override string ShortName
        {
            get { return ProviderName; }
        }

        public override string VisualRepresentation
        {
            get { return "Connector/Net"; }
        }

        public override string ConnectionStringTemplate
        {
            get { return "Server=;Database=;Uid=;Pwd=;"; }
        }

        public override IDbConnection GetConnection(ConnectionInformation info)
        {
            var connection = new MySqlConnection();
            InitConnection(connection, info);
            return connection;
        }

        /// <summary>
        /// Connection string builder that knows the Connector/NET keys.
        /// </summary>
        public static DbConnectionStringBuilder CreateStringBuilder(string connectionString)
        {
            // The string is parsed when the builder is made, so malformed input fails at this
            // call.
            return new MySqlConnectionStringBuilder(connectionString);
        }

        /// <summary>
        /// Type index to column type; unlisted indexes give "varchar".
        /// </summary>
        public override string GetColumnTypeName(int typeIndex)
        {
            // Indexes 0, 16 and 19, negatives and anything above 21 fall to the default; for
            // example, 16 gives varchar while 10 gives int.
            switch (typeIndex)
            {
                case 1:
                    return "bigint";
                case 2:
                    return "binary";
                case 3:
                    return "bit";
                case 4:
                    return "char";
                case 5:
                    return "datetime";
                case 6:
                    return "decimal";
                case 7:
                    return "numeric";
                case 8:
                    return "float";
                case 9:
                    return "image";
                case 10:
                    return "int";
                case 11:
                    return "nchar";
                case 12:
                    return "ntext";
                case 13:
                    return "nvarchar";
                case 14:
                    return "real";
                case 15:
                    return "uniqueidentifier";
                case 17:
                    return "smallint";
                case 18:
                    return "text";
                case 20:
                    return "tinyint";
                case 21:
                    return "VarBinary";
                default:
                    return "varchar";
            }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // The placeholders are {0} host, {1} database, {2} user and {3} password, and the
            // password slot comes from GetPasswordString, which is given hidePassword. For
            // example, Host srv, Database shop and User app give
            // "Server=srv;Database=shop;Uid=app;Pwd=…;".
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            return "Server={0};Database={1};Uid={2};Pwd={3};";
        }

        /// <summary>
        /// The same server and account with another database; an empty name keeps the string.
        /// </summary>
        public override string CreateConnectionString(ConnectionInformation information, string newDbName)
        {
            // An empty name gives the server's connection without a database (ConnectionManager.GetMasterConnectionString).
            var builder = new MySqlConnectionStringBuilder(information.ConnectionString) { Database = newDbName ?? string.Empty };
            // The result is the builder's rendering of the parsed string, not the input text with
            // one value replaced.
            return builder.ConnectionString;
        }

        public override string GetDatabaseConnectionString(ConnectionInformation information, string dbName)
        {
            // This is the same as CreateConnectionString, so an empty dbName likewise yields a
            // string with no database.
            return CreateConnectionString(information, dbName);
        }

        public override bool IsDeadlockException(Exception exception, ConnectionInformation connectionInformation)
        {
            // A deadlock anywhere in the InnerException chain counts, so wrapped exceptions are
            // still recognized.
            var mySqlException = FindMySqlException(exception);
            return mySqlException != null && mySqlException.Number == DeadlockErrorNumber;
        }

        public override bool IsTransient(Exception ex)
        {
            var mySqlException = FindMySqlException(ex);
            // Only a lock wait timeout counts as transient; a deadlock returns false here and is
            // reported by IsDeadlockException instead.
            return mySqlException != null && mySqlException.Number == LockWaitTimeoutErrorNumber;
        }

        private static MySqlException FindMySqlException(Exception exception)
        {
            // Walks from the outer exception inward and returns the first MySqlException found, so
            // any MySqlException nested inside it is not examined; a null input returns null.
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is MySqlException mySqlException)
                {
                    return mySqlException;
                }
            }
            return null;
        }
    }
}
