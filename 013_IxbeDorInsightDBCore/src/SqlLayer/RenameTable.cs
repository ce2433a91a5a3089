/*
 * Produces a rename-table statement from a source and a destination table, both resolved once by
 * GetTable in the constructor. The text comes from DBManager and depends on the connection info.
 * GetSQL verifies both tables and records the query type before building the text. No parameters
 * are ever produced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Представляет SQL-запрос для переименования таблицы, запрос ({RENAME}), является IDBQuery, ISQLExpression.
    /// </summary>
    public sealed class RenameTable : SQLBaseQuery, ISQLQuery
    {
        #region fields
        /// <summary>
        /// Readonly, unlike the public fields of the other rename queries, so the tables cannot
        /// change after construction.
        /// </summary>
        readonly SQLTable _sourceTable;
        readonly SQLTable _destinationTable;
        #endregion

        #region ISQLCodeContainer
        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");
            visitor.VisitRenameTableValue(this);
        }

        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");
            return visitor.VisitRenameTableValue(this, context);
        }
        #endregion

        #region constructors
        public RenameTable(string srcTable, string destTable)
        {
            _sourceTable = GetTable(srcTable);
            _destinationTable = GetTable(destTable);
        }
        #endregion


        #region ISQLQuery
        public string GetSQL(QueryEnvironment environment)
        {
            Verify();
            environment.QueryType = EQueryType.Rename;
            // Only the bare table names are passed, not the tables' rendered SQL text as the other
            // rename queries use.
            return DBManager.GetRenameTablequery(_sourceTable.Name, _destinationTable.Name, environment.ConnectionInfo);
        }
        #endregion

        #region destinations
        public SQLTable Source
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _sourceTable; }
        }

        public SQLTable Destination
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _destinationTable; }
        }
        #endregion

        /// <summary>
        /// Shortcuts to the names of Source and Destination; they throw if GetTable returned null.
        /// </summary>
        public string OldName => _sourceTable.Name;
	    public string NewName => _destinationTable.Name;

	    #region IDBQuery Members
        public List<SQLParameter> GetParameters()
        {
            return new List<SQLParameter>();
        }
        #endregion

        #region checks
        void Verify()
        {
            // Both tables must resolve; either being null makes the query invalid.
            if (_sourceTable == null || _destinationTable == null)
                throw new InvalidQueryException("Table is not specified in SQL query (RENAME TABLE)");
        }
        #endregion
    }
}
