/*
 * Expression that supplies the next auto-increment value for a table inside generated SQL. Only
 * Oracle gets text: the sequence named SEQ_ plus the table name, followed by .nextval. Every other
 * database gets an empty string.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public sealed class AutoIncrementValue : ISQLExpression
    {
        private SQLTable _table;

        public AutoIncrementValue(SQLTable table)
        {
            _table = table;
        }

        #region ISQLQuery Members

        public string GetSQL(QueryEnvironment environment)
        {
            // For a table named Orders this returns "SEQ_Orders".nextval. The sequence name is
            // double-quoted, so Oracle keeps its case.
            if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
            {
                return string.Format("\"SEQ_{0}\".nextval", _table.Name);
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads always return an empty string and writes are discarded, so no alias prefix is ever
        /// applied.
        /// </summary>
        public string AliasNamePrefix
        {
            get { return ""; }
            set { }
        }

        #endregion

        #region ISQLOperand Members

        public List<SQLParameter> GetParameters()
        {
            return new List<SQLParameter>();
        }

        #endregion

        #region ISqlLayerVisitable Members

        [DebuggerNonUserCode]
        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null) throw new System.ArgumentNullException("visitor");
            visitor.VisitAutoIncrementValueValue(this);
        }

        [DebuggerNonUserCode]
        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null) throw new System.ArgumentNullException("visitor");
            return visitor.VisitAutoIncrementValueValue(this, context);
        }

        #endregion
    }
}
