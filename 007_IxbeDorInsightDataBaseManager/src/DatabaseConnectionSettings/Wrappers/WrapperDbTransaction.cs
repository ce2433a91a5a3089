/*
 * Implements IDbTransaction by forwarding Commit, Rollback and the two read-only properties to the
 * inherited RemoteInvoke, each with an EWrapperDbTransaction_Method selector and no further
 * arguments.
 */
using System.Data;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers
{
    internal class WrapperDbTransaction : WrappedObject, System.Data.IDbTransaction
    {
        public WrapperDbTransaction(int id, RemoteObjectsWrapper objectWrapper) : base(id, objectWrapper)
        {
        }
        public void Commit()
        {
            RemoteInvoke(new object[] { EWrapperDbTransaction_Method.Commit });
        }
        public void Rollback()
        {
            RemoteInvoke(new object[] { EWrapperDbTransaction_Method.Rollback });
        }
        /// <summary>
        /// Connection and IsolationLevel are fetched anew on every access; nothing is kept from an
        /// earlier read.
        /// </summary>
        public IDbConnection Connection
        {
            get
            {
                return (IDbConnection)RemoteInvoke(new object[] { EWrapperDbTransaction_Method.Connection });
            }
        }
        public IsolationLevel IsolationLevel
        {
            get
            {
                return (IsolationLevel)RemoteInvoke(new object[] { EWrapperDbTransaction_Method.IsolationLevel });
            }
        }
    }
}
