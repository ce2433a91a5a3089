/*
 * Carries one connection description and one open transaction so that every reader and command
 * issued through it runs inside that transaction. Both are fixed at construction and cannot be
 * replaced afterwards.
 */
using System;
using System.Data;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataDefs.Interfaces;

namespace IxbeDor.Insight.Storage.DataAccess
{
    public class CommandContext
    {
        [System.Diagnostics.DebuggerStepThrough]
        public CommandContext(ConnectionInformation connectionInformation, IDbTransaction transaction)
        {
            if (connectionInformation == null)
                throw new ArgumentNullException("connectionInformation");

            if (transaction == null)
                throw new ArgumentNullException("transaction");

            Transaction = transaction;
            ConnectionInformation = connectionInformation;
        }

        public IDbTransaction Transaction
        {
            get;
            private set;
        }

        public ConnectionInformation ConnectionInformation
        {
            get;
            private set;
        }

        public IDataReader ExecuteReader(ISQLQuery query)
        {
            // The reader is opened on the transaction's own connection, so it runs within the same
            // transaction as the commands sent through this context.
            return SQLQueryExecutor.ExecuteReader(ConnectionInformation, query, Transaction.Connection, Transaction);
        }

        public int ExecuteNonQuery(ISQLQuery query)
        {
            return SQLQueryExecutor.ExecuteNonQuery(ConnectionInformation, query, Transaction);
        }        
    }
}
