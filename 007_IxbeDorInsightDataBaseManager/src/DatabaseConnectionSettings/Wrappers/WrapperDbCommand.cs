/*
 * Implements IDbCommand by forwarding each method and property accessor to the inherited
 * RemoteInvoke. The selector, an EWrapperDbCommand_Method value, goes first and any argument
 * follows it. Getters and setters use separate Get and Set selectors, and setters send the
 * assigned value as the second element. Returned connections, transactions, readers and parameters
 * are whatever RemoteInvoke yields, cast to the IDbCommand types. Parameters is the only member
 * that touches local state: each read records the returned collection in _collections.
 */
using System.Collections.Generic;
using System.Data;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers
{
    internal class WrapperDbCommand : WrappedObject, System.Data.IDbCommand
    {
        /// <summary>
        /// Grows by one entry on every read of Parameters and is never cleared in this class, so
        /// reading Parameters three times leaves three entries even if the same collection came
        /// back each time.
        /// </summary>
        private List<IDataParameterCollection> _collections = new List<IDataParameterCollection>();

        /// <summary>
        /// The constructor adds nothing beyond the base; _collections is already initialised by its
        /// field initializer, so it is never null.
        /// </summary>
        public WrapperDbCommand(int id, RemoteObjectsWrapper objectWrapper) : base(id, objectWrapper)
        {
        }
        public void Prepare()
        {
            RemoteInvoke(new object[] { EWrapperDbCommand_Method.Prepare });
        }
        public void Cancel()
        {
            RemoteInvoke(new object[] { EWrapperDbCommand_Method.Cancel });
        }

        public IDbDataParameter CreateParameter()
        {
            return (IDbDataParameter)RemoteInvoke(new object[] { EWrapperDbCommand_Method.CreateParameter });
        }
        public int ExecuteNonQuery()
        {
            return (int)RemoteInvoke(new object[] { EWrapperDbCommand_Method.ExecuteNonQuery });
        }

        public IDataReader ExecuteReader()
        {
            return (IDataReader)RemoteInvoke(new object[] { EWrapperDbCommand_Method.ExecuteReader });
        }
        /// <summary>
        /// This overload has its own selector and sends behavior as the second element, so the two
        /// ExecuteReader forms are told apart by selector rather than by argument count.
        /// </summary>
        public IDataReader ExecuteReader(CommandBehavior behavior)
        {
            return (IDataReader)RemoteInvoke(new object[] { EWrapperDbCommand_Method.ExecuteReader_CommandBehavior ,behavior });
        }
        /// <summary>
        /// ExecuteScalar returns the reply uncast, so null or any boxed value reaches the caller as
        /// is.
        /// </summary>
        public object ExecuteScalar()
        {
            return RemoteInvoke(new object[] { EWrapperDbCommand_Method.ExecuteScalar });
        }
        public IDbConnection Connection
        {
            get
            {
                return (IDbConnection)RemoteInvoke(new object[] { EWrapperDbCommand_Method.ConnectionGet });
            }
            set
            {
                RemoteInvoke(new object[] { EWrapperDbCommand_Method.ConnectionSet, value });
            }
        }

        public IDbTransaction Transaction
        {
            get
            {
                return (IDbTransaction)RemoteInvoke(new object[] { EWrapperDbCommand_Method.TransactionGet });
            }
            set
            {
                RemoteInvoke(new object[] { EWrapperDbCommand_Method.TransactionSet, value });
            }
        }

        public string CommandText
        {
            get
            {
                return (string)RemoteInvoke(new object[] { EWrapperDbCommand_Method.CommandTextGet });
            }
            set
            {
                RemoteInvoke(new object[] { EWrapperDbCommand_Method.CommandTextSet, value });
            }
        }

        /// <summary>
        /// The getter unboxes the reply, so it must be a boxed int or InvalidCastException is
        /// thrown.
        /// </summary>
        public int CommandTimeout
        {
            get
            {
                return (int)RemoteInvoke(new object[] { EWrapperDbCommand_Method.CommandTimeoutGet });
            }
            set
            {
                RemoteInvoke(new object[] { EWrapperDbCommand_Method.CommandTimeoutSet, value });
            }
        }

        public CommandType CommandType
        {
            get
            {
                return (CommandType)RemoteInvoke(new object[] { EWrapperDbCommand_Method.CommandTypeGet });
            }
            set
            {
                RemoteInvoke(new object[] { EWrapperDbCommand_Method.CommandTypeSet, value });
            }
        }

        public IDataParameterCollection Parameters
        {
            get
            {
                // Nothing is cached here: each read makes a new call, and the result is added to
                // _collections before being returned.
                IDataParameterCollection parameters = (System.Data.IDataParameterCollection)RemoteInvoke(new object[] { EWrapperDbCommand_Method.Parameters });
                _collections.Add(parameters);
                return parameters;
            }
        }

        public UpdateRowSource UpdatedRowSource
        {
            get
            {
                return (UpdateRowSource)RemoteInvoke(new object[] { EWrapperDbCommand_Method.UpdatedRowSourceGet });
            }
            set
            {
                RemoteInvoke(new object[] { EWrapperDbCommand_Method.UpdatedRowSourceSet, value });
            }
        }
    }
}
