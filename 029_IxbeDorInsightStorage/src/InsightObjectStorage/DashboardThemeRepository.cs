/*
 * Stores each DashboardTheme as one serialized blob in the DASHBOARDTHEMES table, next to its ID.
 * Insert and Update first turn the theme into bytes with GetDashboardThemeData, then write them as
 * a binary parameter; Update and Delete find the row by ID. LoadAll goes through ReadAll, where
 * Create rebuilds each theme by deserializing the DATA bytes, and rows that fail are logged and
 * skipped. The order of DASHBOARD_THEMES_TABLE_COLUMNS drives the insert values, the positional
 * reads and the WHERE indexes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DatabaseManager;
using log4net;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    internal class DashboardThemeRepository : BaseInsightObjectRepository<DashboardTheme>
    {
        #region Overrides of BaseInsightObjectRepository<DashboardTheme>

        public override List<DashboardTheme> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            return ReadAll(connectionInfo, transaction);
        }

        public override void Insert(ConnectionInformation connectionInfo, DashboardTheme user, IDbTransaction transaction)
        {
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo,
                GetInsert(user, GetDashboardThemeData(user)),
                transaction);
        }

        public override void Update(ConnectionInformation connectionInfo, DashboardTheme document, User user, Func<InsightObject> getOldDocument, IDbTransaction transaction)
        {
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo,
                GetUpdate(document, GetDashboardThemeData(document)),
                transaction);
        }

        public override void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
        {
            DeleteFromDb(connectionInfo, id, transaction);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns object because the result is either the byte array or DBNull.Value. An empty
        /// serialization is stored as NULL instead of a zero-length blob; for example, a 0-byte
        /// result becomes DBNull.Value, while a 120-byte result is stored as is.
        /// </summary>
        private static object GetDashboardThemeData(DashboardTheme theme)
        {
            var byteData = TypeConversion.Serialize(theme, true);
            if (byteData.Length > 0)
            {
                return byteData;
            }
            return DBNull.Value;
        }

        private static List<DashboardTheme> ReadAll(ConnectionInformation connection, IDbTransaction transaction)
        {
            // Selecting with the column array gives the order ID, DATA, which Create reads by
            // position.
            var readAllCommand = new Select(DASHBOARD_THEMES_TABLE, DASHBOARD_THEMES_TABLE_COLUMNS);

            var result = new List<DashboardTheme>();
            using (var reader = SQLQueryExecutor.ExecuteReader(connection, readAllCommand, transaction))
            {
                while (reader.ReadAndResetColumnIndex())
                {
                    // A row that cannot be read or deserialized is logged as a warning and left
                    // out, so the returned list can have fewer themes than the table has rows.
                    try
                    {
                        var dataDefFolder = Create(reader);
                        result.Add(dataDefFolder);
                    }
                    catch (Exception e)
                    {
                        _logger.WarnFormat("Couldn't read dashboard theme. Reason: {0}", e);
                    }
                }
            }

            return result;
        }

        private static Update GetUpdate(DashboardTheme theme, object data)
        {
            var updateCommand = new Update(DASHBOARD_THEMES_TABLE);

            // Only DATA (index 1) is rewritten with the freshly serialized theme; ID (index 0)
            // stays as it is and picks the row to change.
            updateCommand.AddColumn(DASHBOARD_THEMES_TABLE_COLUMNS[1], new SQLParameter(DbType.Binary, data));

            updateCommand.Where = new SQLMathExpression(
                new SQLColumn(updateCommand.Table, DASHBOARD_THEMES_TABLE_COLUMNS[0]),
                SQLOperator.Equal, new SQLConstant(theme.Id)
                );
            return updateCommand;
        }

        private static Insert GetInsert(DashboardTheme theme, object data)
        {
            // The values follow the column order: the theme's Id for ID, then the serialized data
            // as a binary parameter for DATA.
            var insertCommand = new Insert(DASHBOARD_THEMES_TABLE, DASHBOARD_THEMES_TABLE_COLUMNS)
                {
                    Values =
                        {
                            new SQLConstant(theme.Id),
                            new SQLParameter(DbType.Binary, data)
                        }
                };

            return insertCommand;
        }

        private static void DeleteFromDb(ConnectionInformation connection, Guid id, IDbTransaction transaction)
        {
            // Matches on the first column, ID, so only rows with the given id are removed.
            var deleteCommand = new Delete(DASHBOARD_THEMES_TABLE);
            deleteCommand.Where = new SQLMathExpression(
                new SQLColumn(deleteCommand.From, DASHBOARD_THEMES_TABLE_COLUMNS[0]),
                SQLOperator.Equal, new SQLConstant(id)
                );

            SQLQueryExecutor.ExecuteNonQuery(connection, deleteCommand, transaction);
        }

        /// <summary>
        /// Columns are read in order, ID then DATA; the returned theme is built from the DATA bytes
        /// alone.
        /// </summary>
        private static DashboardTheme Create(ReaderWrapper rdr)
        {
            var id = Guid.Empty;
            rdr.GetNextColumnValue(ref id);

            var byteData = new byte[0];
            rdr.GetNextColumnValue(ref byteData);

            // If deserialization throws, the exception reaches the per-row catch in ReadAll and
            // the row is skipped.
            return TypeConversion.Deserialize<DashboardTheme>(byteData);
        }

        #endregion

        #region Private Fields

        private const string DASHBOARD_THEMES_TABLE = "DASHBOARDTHEMES";

        private static readonly ILog _logger = LogManager.GetLogger(typeof(DashboardThemeRepository));

        /// <summary>
        /// Index 0 must stay the key column and index 1 the data column, as GetUpdate,
        /// DeleteFromDb, GetInsert and Create all use these positions.
        /// </summary>
        private static readonly string[] DASHBOARD_THEMES_TABLE_COLUMNS =
        {
            "ID",
            "DATA"
        };
        #endregion
    }
}
