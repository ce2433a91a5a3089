/*
 * Implements IDbConnection by turning each member into a RemoteInvoke call. The call's first
 * element is an EWrapperDbConnection_Method selector, followed by the member's argument when it
 * has one. Objects returned by CreateCommand or BeginTransaction are cast from whatever
 * RemoteInvoke returns. ConnectionString, Database and State are fetched by a call on each read
 * rather than held here.
 */
using System.Data;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers
{
    internal class WrapperDbConnection : WrappedObject, System.Data.IDbConnection
    {
        public WrapperDbConnection(int id, RemoteObjectsWrapper objectWrapper) : base(id, objectWrapper)
        {
        }
        /// <summary>
        /// Declared virtual, so a derived class can replace the schema lookup; no other member here
        /// can be overridden.
        /// </summary>
        public virtual DataTable GetSchema(string collectionName)
        {
            return (DataTable)RemoteInvoke(new object[] { EWrapperDbConnection_Method.GetSchema, collectionName });
        }
        public IDbTransaction BeginTransaction()
        {
            return (IDbTransaction)RemoteInvoke(new object[] { EWrapperDbConnection_Method.BeginTransaction });
        }
        /// <summary>
        /// The isolation level has its own selector and travels as the second element, which is how
        /// this overload is told apart from the parameterless one.
        /// </summary>
        public IDbTransaction BeginTransaction(IsolationLevel il)
        {
            return (IDbTransaction)RemoteInvoke(new object[] { EWrapperDbConnection_Method.BeginTransaction_IsolationLevel, il });
        }
        public void Close()
        {
            RemoteInvoke(new object[] { EWrapperDbConnection_Method.Close });
        }
        public void ChangeDatabase(string databaseName)
        {
            RemoteInvoke(new object[] { EWrapperDbConnection_Method.ChangeDatabase, databaseName });
        }
        public IDbCommand CreateCommand()
        {
            return (IDbCommand)RemoteInvoke(new object[] { EWrapperDbConnection_Method.CreateCommand });
        }

        public void Open()
        {
            RemoteInvoke(new object[] { EWrapperDbConnection_Method.Open });
        }
        public string ConnectionString
        {
            get
            {
                return (string)RemoteInvoke(new object[] { EWrapperDbConnection_Method.ConnectionStringGet });
            }
            set
            {
                RemoteInvoke(new object[] { EWrapperDbConnection_Method.ConnectionStringSet, value });
            }
        }
        public int ConnectionTimeout
        {
            get
            {
                return (int)RemoteInvoke(new object[] { EWrapperDbConnection_Method.ConnectionTimeoutGet });
            }
            set
            {
                RemoteInvoke(new object[] { EWrapperDbConnection_Method.ConnectionTimeoutSet, value });
            }
        }
        /// <summary>
        /// Database and State have only getters, matching IDbConnection; switching database goes
        /// through ChangeDatabase instead.
        /// </summary>
        public string Database
        {
            get
            {
                return (string)RemoteInvoke(new object[] { EWrapperDbConnection_Method.Database });
            }
        }
        public System.Data.ConnectionState State
        {
            get 
            { 
                return (ConnectionState)RemoteInvoke(new object[] { EWrapperDbConnection_Method.State }); 
            }
        }
    }
}
