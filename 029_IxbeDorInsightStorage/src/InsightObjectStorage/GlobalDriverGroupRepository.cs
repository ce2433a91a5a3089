/*
 * Maps global driver groups to rows of the DRIVERGROUPS table, building each statement with the
 * SQL layer's Select, Insert, Update and Delete builders and running it through SQLQueryExecutor
 * in the transaction the caller passes. The column array is the shared contract: LoadAll reads
 * values in its order, Insert supplies values in its order, and Update and Delete address its
 * entries by index, with index 0 as the id key. Reordering that array changes all four methods at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using log4net;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    /// <summary>
    /// Stores global driver groups in DRIVERGROUPS: id, name and whether the group is local.
    /// </summary>
    internal class GlobalDriverGroupRepository : BaseInsightObjectRepository<GlobalDriverGroup>
    {
        // ReSharper disable once StaticFieldInGenericType
        private static readonly ILog _logger = LogManager.GetLogger(typeof(GlobalDriverGroupRepository));
        private const string DRIVER_GROUPS_DB_TABLE = "DRIVERGROUPS";

        /// <summary>
        /// Order matters: ID, NAME, ISLOCAL is the order in which LoadAll reads values and Insert
        /// adds them, and Update and Delete pick entries by position (0 id, 1 name, 2 local flag).
        /// </summary>
        private static readonly string[] DRIVER_GROUPS_DB_TABLE_COLUMNS = { "ID", "NAME", "ISLOCAL" };

        public override List<GlobalDriverGroup> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            var groups = new List<GlobalDriverGroup>();
            var query = new Select(DRIVER_GROUPS_DB_TABLE, DRIVER_GROUPS_DB_TABLE_COLUMNS);
            using (var reader = SQLQueryExecutor.ExecuteReader(connectionInfo, query, transaction))
            {
                // Each row's reads start again from the first selected column, so the three
                // GetNextColumnValue calls below line up with ID, NAME and ISLOCAL in that order.
                while (reader.ReadAndResetColumnIndex())
                {
                    // A row that cannot be read is logged and skipped.
                    try
                    {
                        Guid id = Guid.Empty;
                        // Each GetNextColumnValue call moves one column on, so these three reads
                        // must stay in the order of the column array.
                        reader.GetNextColumnValue(ref id);
                        string name = null;
                        reader.GetNextColumnValue(ref name);
                        bool isLocal = false;
                        reader.GetNextColumnValue(ref isLocal);
                        groups.Add(new GlobalDriverGroup { Id = id, Name = name, IsLocal = isLocal });
                    }
                    catch (Exception ex)
                    {
                        // The bad row is dropped and reading goes on, so the returned list can
                        // hold fewer groups than the table has rows.
                        _logger.WarnFormat("Couldn't read driver group. Reason: {0}", ex);
                    }
                }
            }
            return groups;
        }

        public override void Insert(ConnectionInformation connectionInfo, GlobalDriverGroup document, IDbTransaction transaction)
        {
            var insert = new Insert(DRIVER_GROUPS_DB_TABLE, DRIVER_GROUPS_DB_TABLE_COLUMNS);
            insert.Values.Add(new SQLConstant(document.Id));
            // The values must be added in the column array's order; the name goes in as a typed
            // string parameter, while the id and flag go in as constants.
            insert.Values.Add(new SQLParameter(DbType.String, document.Name));
            insert.Values.Add(new SQLConstant(document.IsLocal));
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, insert, transaction);
        }

        public override void Update(ConnectionInformation connectionInfo, GlobalDriverGroup document, User user, Func<InsightObject> getOldDocument, IDbTransaction transaction)
        {
            var update = new Update(DRIVER_GROUPS_DB_TABLE);
            // Only NAME and ISLOCAL are set; the id is the row key and never changes on update.
            update.AddColumn(DRIVER_GROUPS_DB_TABLE_COLUMNS[1], new SQLParameter(DbType.String, document.Name));
            update.AddColumn(DRIVER_GROUPS_DB_TABLE_COLUMNS[2], new SQLConstant(document.IsLocal));
            // The row is matched on ID alone; if no row has that id, nothing changes and no error
            // is raised, because the affected-row count is not checked.
            update.Where = new SQLMathExpression(new SQLColumn(update.Table, DRIVER_GROUPS_DB_TABLE_COLUMNS[0]), SQLOperator.Equal, new SQLConstant(document.Id));
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, update, transaction);
        }

        public override void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
        {
            var delete = new Delete(DRIVER_GROUPS_DB_TABLE);
            // Matches on ID alone; deleting an id that is not stored affects no rows and raises no
            // error.
            delete.Where = new SQLMathExpression(new SQLColumn(delete.From, DRIVER_GROUPS_DB_TABLE_COLUMNS[0]), SQLOperator.Equal, new SQLConstant(id));
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, delete, transaction);
        }
    }
}
