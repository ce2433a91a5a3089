/*
 * Base for query objects. It registers the tables a query uses by name and renders the query's SQL
 * through ISQLQuery for a given connection. ToString renders the same SQL for a connection
 * description built from empty strings.
 */
using System.Collections.Generic;
using System.Diagnostics;
using IxbeDor.Insight.DataBaseManager.SQLLayer.QueryElements;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Stuff;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.SQLLayer.Query
{
    public class SQLBaseQuery
    {
        #region Private Fields

        /// <summary>
        /// A list rather than a dictionary: a name may be registered more than once, and lookups
        /// return the first match.
        /// </summary>
        private readonly List<KeyValuePair<string, SQLTable>> _tables = new List<KeyValuePair<string, SQLTable>>();

        #endregion

        #region Implementation of ISQLQuery

        /// <summary>
        /// The cast requires the runtime object to implement ISQLQuery; otherwise it throws
        /// InvalidCastException.
        /// </summary>
        public string GetSQL(ConnectionInformation connectionInfo)
        {
            return ((ISQLQuery) this).GetSQL(new QueryEnvironment(connectionInfo, false));
        }

        /// <summary>
        /// Returns the first table registered under exactly this name, compared case-sensitively,
        /// or registers a new one. A null name gives a fresh, unregistered table on every call.
        /// </summary>
        public SQLTable GetTable(string tableName)
        {
            if (tableName == null) return new SQLTable(null, null);

            foreach (KeyValuePair<string, SQLTable> keyValuePair in _tables)
            {
                if (keyValuePair.Key == tableName)
                    return keyValuePair.Value;
            }
            return GetNewTable(tableName);
        }

        /// <summary>
        /// Always registers a new table, even when the name is already used; GetTable keeps
        /// returning the earlier one.
        /// </summary>
        public SQLTable GetNewTable(string tableName, string databaseName = null)
        {
            SQLTable table = new SQLTable(tableName, databaseName);
            
            _tables.Add(new KeyValuePair<string, SQLTable>(tableName, table));
            
            return table;
        }

        #endregion

        #region Implementation of ISQLCodeContainer

        public virtual string AliasNamePrefix
        {
            get { return GetType().Name; }
        }

        private string DebugQueryText
        {
            [DebuggerStepThrough]
            get
            {
                return ToString();
            }
        }

        public override string ToString()
        {
            // The SQL is rendered against a ConnectionInformation built from three empty strings.
            ConnectionInformation connectionInfo = new ConnectionInformation(string.Empty, string.Empty, string.Empty);
            return GetSQL(connectionInfo);
        }

        #endregion
    }
}
