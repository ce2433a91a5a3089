/*
 * Represents a named SQL variable that renders as "@" followed by its name, for every database. It
 * carries no parameters, and visitors are dispatched to VisitVariableValue. Unlike the query
 * classes, the alias prefix defaults to the variable name instead of a fixed word.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    public sealed class SqlVariable : ISqlExpression, ISqlOperand, ISqlCode, ISqlLayerVisitable
    {
        private string _aliasPrefix;

        [DebuggerNonUserCode]
        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.VisitVariableValue(this);
        }

        [DebuggerNonUserCode]
        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.VisitVariableValue(this, context);
        }

        /// <summary>
        /// An empty name is rejected just like null, and both cases throw ArgumentNullException.
        /// </summary>
        public SqlVariable(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            Name = name;
        }
        
        private string Name { get; }
        
        List<SqlParam> ISqlExpression.GetParameters()
        {
            return new List<SqlParam>();
        }

        public string AliasPrefix
        {
            get
            {
                // When no prefix has been set, or it was set to an empty string, the variable name
                // is used.
                if (string.IsNullOrEmpty(_aliasPrefix))
                {
                    return Name;
                }

                return _aliasPrefix;
            }
            set => _aliasPrefix = value;
        }

        public string GetSql(SqlQueryEnvironment environment)
        {
            return $"@{Name}";
        }
    }
}
