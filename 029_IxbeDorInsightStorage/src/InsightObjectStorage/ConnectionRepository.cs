/*
 * Persists Connection documents in the PROJECTDBCONNECTIONS table, writing one row per contained
 * database connection. Each row repeats the document's id, project id, name and
 * multiple-connection flag. Connection strings are encrypted with CryptoManager before storage and
 * decrypted when read. ReadAll orders rows by document id and folds consecutive rows with the same
 * id back into one Connection with several containers. An update deletes every row of the document
 * and reinserts it, and opens and commits its own transaction when the caller supplies none.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseManager;
using log4net;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    internal class ConnectionRepository : BaseInsightObjectRepository<Connection>
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ConnectionRepository));
        /// <summary>
        /// This column order must match the values added in InsertInternal, the reads in ReadAll
        /// and CreateConnectionInformation, and the Fields enum.
        /// </summary>
        private readonly static string[] PROJECT_DB_CONNECTIONS_TABLE_COLUMNS = { "DOCUMENTID", "PROJECTID", "NAME", "CONNECTIONID", "CONNECTIONSTRING", "DBTYPE", "DBPROVIDER", "ISMULTIPLE" };

        private const string PROJECT_DB_CONNECTIONS_TABLE = "PROJECTDBCONNECTIONS";
        private const string PROJECT_ID_COLUMN = "PROJECTID";
        private const string NAME_COLUMN = "NAME";
        private const string CONNECTION_STRING_COLUMN = "CONNECTIONSTRING";
        private const string DB_TYPE_COLUMN = "DBTYPE";
        private const string DB_PROVIDER_COLUMN = "DBPROVIDER";
        private const string IS_MULTIPLE_COLUMN = "ISMULTIPLE";

        #region BaseInsightObjectRepository implementation

        public override List<Connection> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            // The query itself has no project filter; only connections whose ProjectId is
            // Guid.Empty are kept in memory, which leaves out those tied to a project.
            return ReadAll(connectionInfo, null, transaction).Where(c => c.ProjectId == Guid.Empty).ToList();
        }

        public override void Insert(ConnectionInformation connectionInfo, Connection user, IDbTransaction transaction)
        {
            InsertInternal(connectionInfo, user, transaction);
        }

        internal static void InsertInternal(ConnectionInformation connectionInfo, Connection connection, IDbTransaction transaction)
        {
            // Writes one row per container; a Connection whose Connections list is empty writes no
            // row, so ReadAll won't return it.
            foreach (var connectionContainer in connection.Connections)
            {
                var query = new DBCore.SQLLayer.Insert(PROJECT_DB_CONNECTIONS_TABLE, PROJECT_DB_CONNECTIONS_TABLE_COLUMNS);
                query.Values.Add(new SQLConstant(connection.Id));
                query.Values.Add(new SQLConstant(connection.ProjectId));
                query.Values.Add(new SQLConstant(connection.Name));
                query.Values.Add(new SQLConstant(connectionContainer.Id));
                // Only the connection string is encrypted; the type and provider names are stored
                // as plain text.
                query.Values.Add(new SQLConstant(CryptoManager.Crypt(connectionContainer.Connection.ConnectionString)));
                query.Values.Add(new SQLConstant(connectionContainer.Connection.DatabaseTypeName));
                query.Values.Add(new SQLConstant(connectionContainer.Connection.ProviderName));
                query.Values.Add(new SQLConstant(connection.IsMultipleConnection));
                SQLQueryExecutor.ExecuteNonQuery(connectionInfo, query, transaction);
            }
        }

        public override void Update(ConnectionInformation connectionInfo, Connection document, User user, Func<InsightObject> getOldDocument, IDbTransaction transaction)
        {
            UpdateInternal(connectionInfo, document, transaction);
        }

        internal static void UpdateInternal(ConnectionInformation connectionInfo, Connection document, IDbTransaction transaction)
        {
            var hasOwnTransaction = false;
            IDbConnection ownConnection = null;
            // Without a caller transaction, the delete and the reinsert run in one local
            // transaction on a new connection, so a failure can't leave the document's rows
            // deleted but not rewritten.
            if (transaction == null)
            {
                var connection = ConnectionManager.GetDBConnection(connectionInfo);
                ownConnection = connection;

                ConnectionManager.OpenConnection(connection, connectionInfo);
                transaction = connection.BeginTransaction();
                hasOwnTransaction = true;
            }
            try
            {
                // The delete must come first because it removes every row with this document id;
                // run after the insert, it would also remove the new rows.
                DeleteInternal(connectionInfo, document.Id, transaction);
                InsertInternal(connectionInfo, document, transaction);

                if (hasOwnTransaction)
                {
                    transaction.Commit();
                }
            }
            catch (Exception)
            {
                if (hasOwnTransaction)
                {
                    transaction.Rollback();
                }
                // With a caller transaction, rollback is left to the caller; the exception is
                // rethrown in either case.
                throw;
            }
            finally
            {
                if (hasOwnTransaction)
                {
                    // These are disposed only when created here; a caller's transaction and
                    // connection stay open.
                    transaction.Dispose();
                    ownConnection.Dispose();
                }
            }
        }

        public override void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
        {
            DeleteInternal(connectionInfo, id, transaction);
        }

        private static void DeleteInternal(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
        {
            var query = new Delete(PROJECT_DB_CONNECTIONS_TABLE);
            query.Where = new SQLMathExpression(new SQLColumn(query.From, PROJECT_DB_CONNECTIONS_TABLE_COLUMNS[(int)Fields.DOCUMENTID]), SQLOperator.Equal, new SQLConstant(id));
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, query, transaction);
        }
        #endregion

        internal static List<Connection> ReadAll(ConnectionInformation connectionInfo, Guid? projectId, IDbTransaction transaction)
        {
            var query = new DBCore.SQLLayer.Select(PROJECT_DB_CONNECTIONS_TABLE, PROJECT_DB_CONNECTIONS_TABLE_COLUMNS);
            // A null projectId reads every row of the table; a value restricts the query to that
            // project.
            if (projectId != null)
            {
                query.Where = new SQLMathExpression(new SQLColumn(query.From, PROJECT_ID_COLUMN), SQLOperator.Equal, new SQLConstant(projectId.Value));
            }
            // Ordering by document id puts all rows of one document next to each other, and the
            // grouping below depends on that.
            query.AddOrderByColumn(PROJECT_DB_CONNECTIONS_TABLE_COLUMNS[(int)Fields.DOCUMENTID]);
            var result = new List<Connection>();
            using (var reader = SQLQueryExecutor.ExecuteReader(connectionInfo, query, transaction))
            {
                var previousId = Guid.Empty;
                Connection connection = null;
                while (reader.ReadAndResetColumnIndex())
                {
                    try
                    {
                        var id = Guid.Empty;
                        reader.GetNextColumnValue<Guid>(ref id);
                        // A new Connection starts whenever the id changes; the null check also
                        // starts one for the first row when its id equals the initial Guid.Empty.
                        // For example, rows (A,c1), (A,c2), (B,c3) give A with two containers and
                        // B with one.
                        if (id != previousId || connection == null)
                        {
                            connection = new Connection();
                            connection.Id = id;
                            result.Add(connection);
                            previousId = id;
                        }
                        
                        var pId = Guid.Empty;
                        reader.GetNextColumnValue<Guid>(ref pId);
                        // Document-level fields are repeated on each row and overwritten row by
                        // row, so the last row of a document sets them.
                        connection.ProjectId = pId;

                        string name = null;
                        reader.GetNextColumnValue<String>(ref name);
                        connection.Name = name;

                        var connectionContainer = CreateConnectionInformation(reader);
                        connection.Connections.Add(connectionContainer);

                        var isMultiple = false;
                        reader.GetNextColumnValue(ref isMultiple);
                        connection.IsMultipleConnection = isMultiple;
                    }
                    catch (Exception ex)
                    {
                        // A failing row is logged and skipped. If it fails after its Connection
                        // was added, that document stays in the result without this row's
                        // container.
                        _logger.WarnFormat("Couldn't read connection. Reason: {0}", ex);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Expects the reader positioned at the CONNECTIONID column; it reads four columns, leaving
        /// the reader at ISMULTIPLE for the caller.
        /// </summary>
        public static ConnectionContainerWithId CreateConnectionInformation(ReaderWrapper rdr)
        {
            var id = Guid.Empty;
            rdr.GetNextColumnValue<Guid>(ref id);

            string connectionString = null;
            rdr.GetNextColumnValue<string>(ref connectionString);
            string dbType = null;
            rdr.GetNextColumnValue<string>(ref dbType);
            string providerName = null;
            rdr.GetNextColumnValue<string>(ref providerName);
            // Decrypts the value that CryptoManager.Crypt wrote in InsertInternal.
            return new ConnectionContainerWithId(id, new ConnectionInformation(dbType, providerName, CryptoManager.Decrypt(connectionString)));
        }

        public static void DeleteByProjectId(ConnectionInformation connectionInfo, Guid projectId, IDbTransaction transaction)
        {
            // LoadAll keeps exactly the rows whose ProjectId is Guid.Empty, so rejecting that
            // value keeps this method from deleting them.
            if (projectId == Guid.Empty)
            {
                throw new ArgumentException("projectId");
            }
            var query = new Delete(PROJECT_DB_CONNECTIONS_TABLE);
            query.Where = new SQLMathExpression(new SQLColumn(query.From, PROJECT_ID_COLUMN), SQLOperator.Equal, new SQLConstant(projectId));
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, query, transaction);
        }

        /// <summary>
        /// Indices into PROJECT_DB_CONNECTIONS_TABLE_COLUMNS; each must equal its column's position
        /// in that array.
        /// </summary>
        private enum Fields
        {
            DOCUMENTID = 0,
            PROJECTID = 1,
            NAME = 2,
            CONNECTIONID = 3,
            CONNECTIONSTRING = 4,
            DBTYPE = 5,
            DBPROVIDER = 6,
            ISMULTIPLE = 7,
        }
    }
}
