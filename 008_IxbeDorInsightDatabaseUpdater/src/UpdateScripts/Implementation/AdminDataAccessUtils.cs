/*
 * Copies the id, category and name of admin documents of one category into a table in every
 * project database, and reads such a table back. WriteDocumentsIdNames queries TBLDOCUMENT on the
 * admin connection and lists project connections from PROJECTDBCONNECTIONS with decrypted
 * connection strings. It then creates and fills the table in each project under its own retried
 * transaction. ReadDocumentsIdNames runs against one such database, maps names to GUIDs, and drops
 * the table after reading it.
 */
namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Implementation
{
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DBCore.SqlLayer;
    using IxbeDor.Insight.DataBaseManager;
    using System;
    using System.Collections.Generic;
    using System.Data;

    internal static class AdminDataAccessUtils
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(AdminDataAccessUtils));

        public static void WriteDocumentsIdNames(ConnectionInformation adminConnectionInfo, IDbTransaction adminTransaction, string tableName, string documentCategory)
        {
            // The table and insert definitions are built once and reused unchanged for every
            // project database.
            var createTable = new SqlCreateTable(tableName, true);
            createTable.AddColumn("Id", DbType.String);
            createTable.AddColumn("Category", DbType.String);
            createTable.AddColumn("Name", DbType.String);
            var fastInsert = new SqlFastInsert(createTable.Table);
            fastInsert.AddColumns(createTable.Columns);

            var select = new SqlSelect("TBLDOCUMENT", new string[] { "DOCUMENTID", "DOCUMENTCATEGORY", "DOCUMENTNAME" });
            select.Where = new SqlMathExpression(
                new SqlColumn(select.From, "DOCUMENTCATEGORY", DbType.Object),
                SqlOperator.Equal,
                new SqlConstant(documentCategory)
                );

            using (var rdr = SqlQueryExecutor.ExecuteReader(adminConnectionInfo, select))
            {
                while (rdr.Read())
                {
                    // The id goes through ToString, so a non-string id column still lands as text
                    // in the string Id column.
                    fastInsert.Rows.Add(new object[] { rdr.GetValue(0).ToString(), rdr.GetString(1), rdr.GetString(2) });
                }
            }

            var projectsConnections = GetProjectConnections(adminConnectionInfo, adminTransaction);
            // Each project is handled separately. A failure to connect, create or insert is logged
            // with the project id and the loop moves on, so some projects may get the table while
            // others do not.
            foreach (var connPair in projectsConnections)
            {
                var metaConnectionInfo = connPair.Value;
                try
                {
                    using (var connection = ConnectionManager.GetDBConnection(metaConnectionInfo))
                    {
                        SqlQueryExecutor.Retry(
                            metaConnectionInfo,
                            (transaction) =>
                            {
                                SqlQueryExecutor.ExecuteNonQuery(metaConnectionInfo, createTable, transaction);
                                SqlQueryExecutor.ExecuteNonQuery(metaConnectionInfo, fastInsert, transaction);
                                transaction.Commit();
                            },
                            connection
                            );
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(string.Format("Can't write admin documents info for '{0}' project", connPair.Key), ex);
                }
            }
        }

        public static Dictionary<string, Guid> ReadDocumentsIdNames(ConnectionInformation metaConnectionInfo, IDbTransaction metaTransaction, string tableName, string documentCategory)
        {
            Dictionary<string, Guid> idNames = new Dictionary<string, Guid>();
            var select = new SqlSelect(tableName, new string[] { "Id", "Name" });
            select.Where = new SqlMathExpression(
                new SqlColumn(select.From, "Category", DbType.Object),
                SqlOperator.Equal,
                new SqlConstant(documentCategory)
                );
            try
            {
                // A missing table yields an empty dictionary without touching the database
                // further.
                if (ConnectionManager.IsTableExist(metaConnectionInfo, select.From.Name))
                {
                    using (var rdr = SqlQueryExecutor.ExecuteReader(metaConnectionInfo, select))
                    {
                        while (rdr.Read())
                        {
                            Guid id;
                            // Rows whose Id is not a GUID or whose Name is empty are skipped. For
                            // duplicate names the first row read wins, so (g1, A) followed by (g2,
                            // A) gives A mapped to g1.
                            if (Guid.TryParse(rdr.GetString(0), out id) && !string.IsNullOrEmpty(rdr.GetString(1)))
                            {
                                var name = rdr.GetString(1);
                                if (!idNames.ContainsKey(name))
                                    idNames.Add(name, id);
                            }
                        }
                    }
                    // The table is dropped only after the reader is disposed and all rows are
                    // collected.
                    SqlQueryExecutor.ExecuteNonQuery(metaConnectionInfo, new SqlDropTable(select.From));
                    return idNames;
                }
            }
            catch (IxbeDorDBException)
            {
            }

            // A IxbeDorDBException thrown by the check, the read or the drop is swallowed, and
            // whatever was collected so far is returned.
            return idNames;
        }

        /// <summary>
        /// Returns a map from project id to connection information, with one entry for each
        /// readable row of PROJECTDBCONNECTIONS.
        /// </summary>
        private static Dictionary<Guid, ConnectionInformation> GetProjectConnections(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            Dictionary<Guid, ConnectionInformation> retval = new Dictionary<Guid, ConnectionInformation>();
            var consoS = new SqlSelect("PROJECTDBCONNECTIONS", "PROJECTID", "CONNECTIONSTRING", "DBTYPE", "DBPROVIDER");
            // The reader advances a column cursor on each GetNextColumnValue, so these reads must
            // follow the select order: connection string, database type, provider.
            Func<ReaderWrapper, ConnectionInformation> read = rdr =>
                {
                    string connumStr = null;
                    rdr.GetNextColumnValue(ref connumStr);
                    string dbType = null;
                    rdr.GetNextColumnValue(ref dbType);
                    string dbProvider = null;
                    rdr.GetNextColumnValue(ref dbProvider);
                    // The stored connection string is decrypted before the connection information
                    // is built.
                    return new ConnectionInformation(dbType, dbProvider, CryptoManager.Decrypt(connumStr));
                };

            using (ReaderWrapper rdr = SqlQueryExecutor.ExecuteReader(aConnectionInformation, consoS))
            {
                // ReadAndResetColumnIndex moves to the next row and returns the cursor to the
                // first column, PROJECTID.
                while (rdr.ReadAndResetColumnIndex())
                {
                    // An exception while reading or decrypting a row drops only that row, and the
                    // remaining rows are still read.
                    try
                    {
                        var projectID = Guid.Empty;
                        rdr.GetNextColumnValue(ref projectID);
                        var connInfo = read(rdr);
                        // Rows with an empty project id are skipped, and a repeated project id
                        // keeps the last row read.
                        if (projectID != Guid.Empty && connInfo != null)
                        {
                            retval[projectID] = connInfo;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return retval;
        }
    }
}
