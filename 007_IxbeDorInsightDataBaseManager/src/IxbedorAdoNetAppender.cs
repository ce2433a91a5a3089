/*
 * Adapts log4net's ADO.NET appender to write into a "Log" table whose schema and insert statement
 * are built with the DBCore SQL layer. SetConnection makes sure the table and its TenantId column
 * exist, builds the insert, and then sets the connection, connection string and command text.
 * Parameters registered through AddParameter record their position, and that position ties each
 * one both to a placeholder in the insert and to a command parameter. AddParameter calls must come
 * before SetConnection, because SetConnection names only the parameters already added.
 * ActivateOptions does nothing until SetConnection has run.
 */
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using log4net.Appender;
using log4net.Core;
using System.Data;

namespace IxbeDor.Insight.DataBaseManager
{
    /// <summary>
    /// Override of log4net AdoNetAppender for proper initialization
    /// </summary>
    public class IxbedorAdoNetAppender : AdoNetAppender
    {
        /// <summary>
        /// Stays false until SetConnection has configured the appender, and blocks ActivateOptions
        /// until then.
        /// </summary>
        private bool init;

        /// <summary>
        /// Initialize SqlInsert query for problem logging to database, open Sql connection
        /// </summary>
        /// <param name="settings">ConnectionInformation object, used for connection</param>
        public void SetConnection(ConnectionInformation settings, string applicationName)
        {
            var connection = ConnectionManager.GetDBConnection(settings);

            //Create log-table if it does not exist
            if (!ConnectionManager.IsTableExist(settings, "Log"))
            {
                // A new table gets an auto-increment Int64 Id plus seven columns, in the order the
                // insert below uses.
                SqlCreateTable createTable = new SqlCreateTable("Log",
                    false);
                createTable.Columns.Add(new SqlAutoIncrementColumn(createTable.GetTable("Log"),
                    "Id", DbType.Int64, true));
                createTable.AddColumn("Application", DbType.String);
                createTable.AddColumn("TenantId", DbType.String);
                createTable.AddColumn("Date", DbType.DateTime);
                createTable.AddColumn("Thread", DbType.String);
                createTable.AddColumn("MessageLevel", DbType.String);
                createTable.AddColumn("Logger", DbType.String);
                createTable.AddColumn("Message", DbType.String);
                SqlQueryExecutor.ExecuteNonQuery(settings, createTable, null, null, null);
            }
            else if (!ConnectionManager.ColumnExists(settings, "Log", "TenantId", null))
            {
                // An existing table without TenantId gets that column added, because the insert
                // always names it.
                SqlAlterTable alterTable = new SqlAlterTable("Log",
                    SqlColumnOperation.Add);
                alterTable.AddColumn("TenantId", DbType.String);
                SqlQueryExecutor.ExecuteNonQuery(settings, alterTable, null, null, null);
            }

            //Set sql chema and values
            SqlInsert insert = new SqlInsert("Log",
                                             "Application",
                                             "TenantId",
                                             "Date",
                                             "Thread",
                                             "MessageLevel",
                                             "Logger",
                                             "Message");

            // Id goes at index 0 so that columns and values line up: value 0 is the
            // auto-increment, 1 the constant application name, and 2 to 7 the parameters for
            // TenantId, Date, Thread, MessageLevel, Logger and Message.
            insert.Columns.Insert(0, new SqlAutoIncrementColumn(insert.Table,
                                                        "Id",
                                                        DbType.Int64,
                                                        true));

            insert.Values.Add(new SqlAutoIncrementValue(insert.Table));
            insert.Values.Add(new SqlConstant(DbType.String, applicationName));
            insert.Values.Add(new SqlParam(DbType.String));
            insert.Values.Add(new SqlParam(DbType.DateTime));
            insert.Values.Add(new SqlParam(DbType.String));
            insert.Values.Add(new SqlParam(DbType.String));
            insert.Values.Add(new SqlParam(DbType.String));
            insert.Values.Add(new SqlParam(DbType.String));

            Connection = connection;
            ConnectionType = connection.GetType().ToString();
            ConnectionString = settings.ConnectionString;

            SqlQueryEnvironment env = new SqlQueryEnvironment(settings, false);

            // The i-th registered parameter takes the placeholder SQL of Values[i + 2], skipping
            // Id and Application. For example, parameter 0 maps to TenantId and parameter 5 to
            // Message, so the eight values allow at most six parameters.
            for (int i = 0; i < m_parameters.Count; i++)
                ((AdoNetAppenderParameter)m_parameters[i]).ParameterName = insert.Values[i + 2].GetSql(env);
            CommandText = insert.GetSql(new SqlQueryEnvironment(settings, false));

            // The flag is set first because the override below forwards to the base only when it
            // is true.
            init = true;
            ActivateOptions();
        }
        /// <summary>
        /// Parameter with count for array parameters initialization
        /// </summary>
        public class IxbedorAdoNetAppenderParameter : AdoNetAppenderParameter
        {
            int count;

            public int Count
            {
                get
                {
                    return count;
                }
                set
                {
                    count = value;
                }
            }

            public override void FormatValue(IDbCommand command, LoggingEvent loggingEvent)
            {
                // Looks up the command parameter by its position, which AddParameter assigned, and
                // not by its name.
                IDbDataParameter dbParameter = (IDbDataParameter)command.Parameters[count];
                object value = Layout.Format(loggingEvent);
                // A null layout result is stored as DBNull so the column receives a database NULL.
                if (value == null)
                {
                    value = System.DBNull.Value;
                }
                dbParameter.Value = value;
            }
        }
        /// <summary>
        /// Add parameter to array
        /// </summary>
        /// <param name="parameter">Parameter that should be inserted</param>
        public void AddParameter(IxbedorAdoNetAppenderParameter parameter)
        {
            // The count is read before the add, so parameters get 0, 1, 2 and so on, matching
            // their index in m_parameters.
            parameter.Count = m_parameters.Count;
            m_parameters.Add(parameter);
        }

        public override void ActivateOptions()
        {
            // Calls made before SetConnection, for example during configuration, are ignored.
            if (init)
            {
                base.ActivateOptions();
            }
        }
    }
}
