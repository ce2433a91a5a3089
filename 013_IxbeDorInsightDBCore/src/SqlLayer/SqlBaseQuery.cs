/*
 * Base class for the query objects in this layer. The explicit ISqlLayerVisitable methods forward
 * to protected abstract AcceptVisitor overloads, so each subclass handles its own visitor
 * dispatch. The class keeps a per-query registry of SqlTable objects keyed by name, so repeated
 * lookups of one name share a single instance. AliasPrefix falls back to a prefix that subclasses
 * can override. ToString renders SQL through the ISqlQuery interface, which each subclass shown
 * here implements, using a ConnectionInformation built from empty strings.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    public abstract class SqlBaseQuery : ISqlLayerVisitable
    {
        private string _aliasPrefix;

        [DebuggerNonUserCode]
        protected abstract void AcceptVisitor(SqlLayerVisitor visitor);

        [DebuggerNonUserCode]
        protected abstract TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context);

        [DebuggerNonUserCode]
        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
        {
            AcceptVisitor(visitor);
        }

        [DebuggerNonUserCode]
        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            return AcceptVisitor(visitor, context);
        }

        /// <summary>
        /// Ordered name/table pairs searched linearly by GetTable; a name is added only after a
        /// failed search, so each non-null name appears at most once.
        /// </summary>
        private IList<KeyValuePair<string, SqlTable>> Tables { get; } = new List<KeyValuePair<string, SqlTable>>();

        protected SqlBaseQuery()
        {
        }

        public string AliasPrefix
        {
            get
            {
                // An empty string counts as unset, so assigning "" restores the default prefix.
                if (string.IsNullOrEmpty(_aliasPrefix))
                {
                    return DefaultAliasPrefix;
                }

                return _aliasPrefix;
            }
            set => _aliasPrefix = value;
        }

        /// <summary>
        /// Subclasses override this, for example SqlUnion returns "Union".
        /// </summary>
        protected virtual string DefaultAliasPrefix => "Query";

        private string DebugQueryText => ToString();

        public SqlTable GetTable(string tableName)
        {
            // A null name yields a new unnamed table that is never registered, so two calls with
            // null return different instances.
            if (tableName == null)
            {
                return new SqlTable(null, null);
            }

            // String == is an ordinal, case-sensitive comparison, so "Orders" and "orders"
            // register as two separate tables.
            foreach (var item in Tables)
            {
                if (item.Key == tableName)
                {
                    return item.Value;
                }
            }

            return GetNewTable(tableName);
        }

        /// <summary>
        /// GetTable never passes a database name, so tables created through it always have a null
        /// database.
        /// </summary>
        private SqlTable GetNewTable(string tableName, string databaseName = null)
        {
            var table = new SqlTable(tableName, databaseName);
            Tables.Add(new KeyValuePair<string, SqlTable>(tableName, table));
            return table;
        }

        public override string ToString()
        {
            // Rendering works without a real connection; all three connection fields are empty
            // strings.
            var info = new ConnectionInformation(string.Empty, string.Empty, string.Empty);
            return ((ISqlQuery)this).GetSql(info);
        }
    }
}
