/*
 * Produces a rename-index statement by delegating the text to DBManager with the connection info
 * from the environment. GetSQL checks the table and records the query type first. The query never
 * carries parameters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Represents query for changing name of index for a table; IDBQuery, ISQLExpression.
    /// </summary>
    public sealed class RenameIndex : SQLBaseQuery, ISQLQuery
    {
        #region fields
        /// <summary>
        /// Public fields, editable until GetSQL is called.
        /// </summary>
        public SQLTable Table;
        public string OldIndexName;
        public string NewIndexName;
        #endregion

        #region ISQLCodeContainer
        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");
            visitor.VisitRenameIndexValue(this);
        }

        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");
            return visitor.VisitRenameIndexValue(this, context);
        }
        #endregion

        #region constructors
        public RenameIndex(string table, string oldIndexName, string newIndexName)
        {
            Table = GetTable(table);
            OldIndexName = oldIndexName;
            NewIndexName = newIndexName;
        }
        #endregion


        #region ISQLQuery Members
        public string GetSQL(QueryEnvironment environment)
        {
            Verify();
            environment.QueryType = EQueryType.Rename;
          // The new index name is converted with ConvertTableName, while the old name is passed
          // raw; the table is rendered through its own GetSQL.
          return DBManager.GetRenameIndexQuery(OldIndexName, DBManager.ConvertTableName(environment.ConnectionInfo, NewIndexName), Table.GetSQL(environment), environment.ConnectionInfo);
        }
        public List<SQLParameter> GetParameters()
        {
            return new List<SQLParameter>();
        }
        #endregion

        #region checks
        /// <summary>
        /// Guards against Table being set to null through its public field.
        /// </summary>
        void Verify()
        {
            if (Table == null)
                throw new InvalidQueryException("Table is not specified in SQL query (RENAME Index)");
        }
        #endregion
    }
}
