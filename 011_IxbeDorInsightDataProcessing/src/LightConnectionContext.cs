/*
 * Wraps an existing database connection together with its connection information and an optional
 * log writer. Both required arguments are checked up front, so Value and DbConnection are never
 * null once the object exists.
 */
using System;
using System.Data;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class LightConnectionContext : IConnectionContext
    {
        public LightConnectionContext(ConnectionInformation value, IDbConnection connection, LogWriter log = null)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            if (connection == null)
                throw new ArgumentNullException("connection");

            Value = value;
            DbConnection = connection;
            Log = log;
        }

        public override string ToString()
        {
            // The text comes from SecureConnectionString on Value, not from DbConnection, so it
            // describes the configured connection rather than the live object.
            return Value.SecureConnectionString();
        }

        public ConnectionInformation Value { get; private set; }

        public IDbConnection DbConnection { get; private set; }

        /// <summary>
        /// Null when no log was given.
        /// </summary>
        public LogWriter Log { get; }
    }
}
