using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    /// <summary>
    /// Represents expression that generates next ID for specified table.
    /// </summary>
    public sealed class SqlAutoIncrementValue : ISqlExpression
    {
        private string _aliasPrefix;

        ///<inheritdoc cref="ISqlLayerVisitable.AcceptVisitor"/>
        [DebuggerNonUserCode]
        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");

            visitor.VisitAutoIncrementValueValue(this);
        }

        ///<inheritdoc cref="ISqlLayerVisitable.AcceptVisitor{TContext}"/>
        [DebuggerNonUserCode]
        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");

            return visitor.VisitAutoIncrementValueValue(this, context);
        }

        /// <summary>
        /// Creates instance of <see cref="SqlAutoIncrementValue"/> class.
        /// </summary>
        /// <param name="table">Table for which to generate ID.</param>
        public SqlAutoIncrementValue(SqlTable table)
        {
            Table = table;
        }

        /// <summary>
        /// Gets table for which to generate ID.
        /// </summary>
        public SqlTable Table { get; }

        /// <summary>
        /// Converts object to its SQL representation.
        /// </summary>
        public string GetSql(SqlQueryEnvironment environment)
        {
            if (environment == null) throw new ArgumentNullException("environment");

            if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
            {
                // Oracle draws IDs from a sequence named after the table, so this returns that
                // sequence's nextval expression.
                string sequence = DBManager.GetOracleSequenceName(Table.Name);
                return string.Format("\"{0}\".nextval", sequence);
            }

            // For other engines this returns an empty string, so the ID must come from the
            // engine's own identity or auto-increment column.
            return string.Empty;
        }

        /// <summary>
        /// Gets or sets prefix for inner alias.
        /// </summary>
        string ISqlCode.AliasPrefix
        {
            get
            {
                // A null prefix is normalised to an empty string, so readers never see null.
                if (string.IsNullOrEmpty(_aliasPrefix))
                    return string.Empty;
                else
                    return _aliasPrefix;
            }
            set { _aliasPrefix = value; }
        }

        /// <summary>
        /// Gets parameters
        /// </summary>
        public List<SqlParam> GetParameters()
        {
            return new List<SqlParam>();
        }
    }
}
