/*
 * Stores one set of per-application authentication types in the AUTHENTICATIONS table, one row for
 * each application key. Loading reads every row into a single AuthenticationObject and wraps it in
 * a one-element list. Each type text is read back with Enum.Parse. Insert and Update both go
 * through the public SaveAuthentication. It clears the whole table and then writes each dictionary
 * entry with an update-or-insert step, all on the caller's transaction. Deleting by id is not
 * supported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DatabaseManager;
using log4net;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    class AuthenticationObjectRepository : BaseInsightObjectRepository<AuthenticationObject>
    {
        #region Constants

        /// <summary>
        /// Receives a warning for each row that ReadAll cannot convert.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AuthenticationObjectRepository));
        private const string AUTHENTICATIONS_DB_TABLE = "AUTHENTICATIONS";
        /// <summary>
        /// ReadAll reads these columns by position, and SaveAuthentication uses index 0 as the key
        /// and index 1 as the type, so the order must stay APPLICATION, AUTHENTICATIONTYPE.
        /// </summary>
        private static readonly string[] AUTHENTICATIONS_DB_TABLE_COLUMNS = { "APPLICATION", "AUTHENTICATIONTYPE" };
        
        #endregion

        public override List<AuthenticationObject> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            // The table holds one logical object, so the list has exactly one element even when
            // the table is empty; in that case it holds only the five Windows defaults.
            return new List<AuthenticationObject>(){ReadAll(connectionInfo, transaction)};
        }

        public override void Insert(ConnectionInformation connectionInfo, AuthenticationObject authentication, IDbTransaction transaction)
        {
            SaveAuthentication(connectionInfo, authentication, transaction);
        }

        public override void Update(ConnectionInformation connectionInfo,AuthenticationObject authentication, User user,Func<InsightObject> getOldDocument, IDbTransaction transaction)
        {
            SaveAuthentication(connectionInfo, authentication, transaction);
        }

        /// <summary>
        /// The table is only replaced as a whole through SaveAuthentication, so removing by id
        /// throws NotSupportedException.
        /// </summary>
        public override void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The Delete has no Where clause, so every row goes first and any application missing from
        /// AuthenticationTypes disappears from the table. Because the delete runs on the caller's
        /// transaction, a rollback after a failed write restores the old rows.
        /// </summary>
        public void SaveAuthentication(ConnectionInformation connectionInfo, AuthenticationObject authentication, IDbTransaction transaction)
        {
            //first delete all previous data for AUTHENTICATIONS_DB_TABLE
            Delete delete = new Delete(AUTHENTICATIONS_DB_TABLE);
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, delete, transaction);

            foreach (KeyValuePair<string, EAuthenticationType> authType in authentication.AuthenticationTypes)
            {
                // This resolves to the private overload that takes a KeyValuePair and writes one
                // entry.
                SaveAuthentication(connectionInfo, authType, transaction);
            }
        }


        /// <summary>
        /// Builds the object from all rows. Bad rows are skipped, and five known keys are filled in
        /// afterwards.
        /// </summary>
        private static AuthenticationObject ReadAll(ConnectionInformation connection, IDbTransaction transaction)
        {
            AuthenticationObject authObj = new AuthenticationObject();
            Select select = new Select(AUTHENTICATIONS_DB_TABLE, AUTHENTICATIONS_DB_TABLE_COLUMNS);

            using (ReaderWrapper rdr = SQLQueryExecutor.ExecuteReader(connection, select, transaction))
            {
                // This moves to the next row and resets the column cursor, so each
                // GetNextColumnValue call starts again from APPLICATION.
                while (rdr.ReadAndResetColumnIndex())
                {
                    try
                    {
                        string application = string.Empty;
                        rdr.GetNextColumnValue(ref application);

                        string authenticationTypeString = null;
                        rdr.GetNextColumnValue(ref authenticationTypeString);
                        // The indexer overwrites, so duplicate application rows keep the last one
                        // read instead of throwing. A null or unknown type text makes Enum.Parse
                        // throw, and the catch below logs the error and moves on to the next row.
                        authObj.AuthenticationTypes[application] = (EAuthenticationType)Enum.Parse(typeof(EAuthenticationType), authenticationTypeString);
                    }
                    catch (Exception ex)
                    {
                        _logger.WarnFormat("Couldn't read mapping rule. Reason: {0}", ex);
                    }
                }
            }

            // Known applications without a stored row default to Windows, so callers always
            // find these five keys.
            if (!authObj.AuthenticationTypes.ContainsKey("Studio"))
                authObj.AuthenticationTypes.Add("Studio", EAuthenticationType.Windows);

            if (!authObj.AuthenticationTypes.ContainsKey("View"))
                authObj.AuthenticationTypes.Add("View", EAuthenticationType.Windows);
            if (!authObj.AuthenticationTypes.ContainsKey("Admin"))
                authObj.AuthenticationTypes.Add("Admin", EAuthenticationType.Windows);
            if (!authObj.AuthenticationTypes.ContainsKey("Themes"))
                authObj.AuthenticationTypes.Add("Themes", EAuthenticationType.Windows);
            if (!authObj.AuthenticationTypes.ContainsKey("DataLoad"))
                authObj.AuthenticationTypes.Add("DataLoad", EAuthenticationType.Windows);


            return authObj;
        }

        /// <summary>
        /// Writes one entry. It updates AUTHENTICATIONTYPE where APPLICATION equals the key, and
        /// ExecuteNonQuery returns the number of affected rows. For ("Studio", Windows) with no
        /// Studio row, the count is 0 and the insert adds the row. After the public overload has
        /// cleared the table, every entry takes the insert path.
        /// </summary>
        private static void SaveAuthentication(ConnectionInformation connection, KeyValuePair<string, EAuthenticationType> authType, IDbTransaction transaction)
        {
            Update update = new Update(AUTHENTICATIONS_DB_TABLE);
            update.AddColumn(AUTHENTICATIONS_DB_TABLE_COLUMNS[1], new SQLConstant(authType.Value.ToString()));
            update.Where = new SQLMathExpression(
                new SQLColumn(update.Table, AUTHENTICATIONS_DB_TABLE_COLUMNS[0]), SQLOperator.Equal,
                new SQLConstant(authType.Key));
            // If no row was updated, insert a new one.
            if (SQLQueryExecutor.ExecuteNonQuery(connection, update, transaction) == 0)
            {
                Insert insert = new Insert(AUTHENTICATIONS_DB_TABLE, AUTHENTICATIONS_DB_TABLE_COLUMNS);
                // Values go in column-array order: the application key first, then the type.
                insert.Values.Add(new SQLConstant(authType.Key));
                insert.Values.Add(new SQLConstant(authType.Value));
                SQLQueryExecutor.ExecuteNonQuery(connection, insert, transaction);
            }
        }
    }
}
