/*
 * Serves as the base for query objects. It keeps a per-query list of tables keyed by name and
 * renders its text through ToString with empty connection information. The explicit
 * ISqlLayerVisitable members are routed to abstract overloads that each subclass implements.
 * AliasNamePrefix starts as the concrete type's name, for example "Update".
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public abstract class SQLBaseQuery : ISqlLayerVisitable
    {
        private readonly List<KeyValuePair<string, SQLTable>> _tables = new List<KeyValuePair<string, SQLTable>>();

        protected SQLBaseQuery() {
            AliasNamePrefix = GetType().Name;
        }


        /// <summary>
        /// Returns the first table registered under exactly this name (ordinal string equality), or
        /// else creates and registers a new one. A null name yields a table that is not registered.
        /// </summary>
        public SQLTable GetTable(string tableName) {
            if ( tableName == null )
                return new SQLTable(null, null);
            foreach ( var table in _tables )
                if ( table.Key == tableName )
                    return table.Value;
            return GetNewTable(tableName, null);
        }

        /// <summary>
        /// Always registers a new entry, even if the name is already present. GetTable then keeps
        /// returning the earliest entry.
        /// </summary>
        public SQLTable GetNewTable(string tableName, string databaseName = null) {
            var newTable = new SQLTable(tableName, databaseName);
            _tables.Add(new KeyValuePair<string, SQLTable>(tableName, newTable));
            return newTable;
        }

        public virtual string AliasNamePrefix { get; set; }
        // ReSharper disable once UnusedMember.Local
        private string DebugQueryText => ToString();

        public override string ToString() {
            var info = new ConnectionInformation(string.Empty, string.Empty, string.Empty);
            // The cast requires the subclass to also implement ISQLQuery; otherwise it throws
            // InvalidCastException.
            return SqlLayerExtensions.GetSQL((ISQLQuery) this, info);
        }

        protected abstract void AcceptVisitor(SqlLayerVisitor visitor);

        protected abstract TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context);

        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor) {
            AcceptVisitor(visitor);
        }

        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context) {
            return AcceptVisitor(visitor, context);
        }
    }
}
