/*
 * Produces a rename-column statement whose text comes entirely from DBManager, so the dialect is
 * decided by the connection info in the environment. The stored type and length are first turned
 * into a database-specific type string, because the DBManager call requires one. No parameters are
 * ever produced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Представляет SQL-запрос для переименования колоки в таблице БД(RENAME COLUMN), является IDBQuery, ISQLExpression
    /// </summary>
    public sealed class RenameColumn : SQLBaseQuery, ISQLQuery
    {
        #region fields
        /// <summary>
        /// Public mutable fields, so the table and names can be changed after construction and
        /// before GetSQL.
        /// </summary>
        public SQLTable Table;
        public string OldColumnName;
        public string NewColumnName;
        /// <summary>
        /// Used only to build the SQL type string passed to DBManager.
        /// </summary>
        readonly DbType _type;
        readonly int _length;
        #endregion

        #region ISQLCodeContainer
        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");
            visitor.VisitRenameColumnValue(this);
        }

        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");
            return visitor.VisitRenameColumnValue(this, context);
        }
        #endregion

        #region constructors
        public RenameColumn(string table, string oldColumnName, string newColumnName, DbType type, int length)
        {
            Table = GetTable(table);
            OldColumnName = oldColumnName;
            NewColumnName = newColumnName;
            _type = type;
            _length = length;
        }
        #endregion


        #region IDBQuery Members
        public string GetSQL(QueryEnvironment environment)
        {
            Verify();
            environment.QueryType = EQueryType.Rename;
            // The connection's database type name selects the type string; the null arguments are
            // passed through unchanged.
            string sqltype = DBManager.GetCompatibleSQLType(_type, _length, null, environment.ConnectionInfo.DatabaseTypeName, null);
            // Only the new name goes through ConvertColumnName, while the old name is passed
            // exactly as given, and the table is rendered through its own GetSQL.
            return DBManager.RenameFieldQuery(environment.ConnectionInfo, Table.GetSQL(environment), OldColumnName, DBManager.ConvertColumnName(environment.ConnectionInfo, NewColumnName), sqltype);
        }

        public List<SQLParameter> GetParameters()
        {
            return new List<SQLParameter>();
        }
        #endregion

        #region checks
        /// <summary>
        /// Table is a public field and can be set to null after construction; this check catches
        /// that before DBManager is called.
        /// </summary>
        void Verify()
        {
            if (Table == null)
                throw new InvalidQueryException("Table is not specified in SQL query (RENAME COLUMN)");
        }
        #endregion
    }
}
