using System.Collections.Generic;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Stuff;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.SQLLayer.QueryElements
{    
    /// <summary>
    /// Database AutoIncrement field representation.
    /// Supported only for Oracle.
    /// </summary>
    public class AutoIncrementValue : ISQLExpression
    {
        private SQLTable _table;

        /// <summary>
        /// Create instance of AutoIncrement value
        /// </summary>
        /// <param name="table">SQLTable to define autoincrement field for.</param>
        public AutoIncrementValue(SQLTable table)
        {
            _table = table;
        }

        /// <summary>
        /// Get sql for the current qb.
        /// </summary>
        public string GetSQL(QueryEnvironment environment)
        {
            switch (environment.ConnectionInfo.DatabaseType)
            {
                case EDatabaseType.Oracle:
                    {
                        // The sequence name is built as SEQ_ plus the table name inside double
                        // quotes, so Oracle matches it case-sensitively; for table ORDERS this
                        // yields "SEQ_ORDERS".nextval.
                        return string.Format("\"SEQ_{0}\".nextval", _table.Name);
                    }

                // Every other database type gets an empty string, so callers receive no SQL text
                // for the value rather than an exception.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// used in SQLMetadata  - prefix for column name
        /// </summary>
        public string AliasNamePrefix
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// get parameters associated with this expression.
        /// </summary>
        public List<SQLParameter> GetParameters()
        {
            // A new empty list is returned on each call; the sequence call takes no bound
            // parameters.
            return new List<SQLParameter>();
        }
    }
}
