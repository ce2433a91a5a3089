/*
 * Represents a named SQL variable as an expression, rendered as "@" followed by the name. It
 * carries no parameters and reports the fixed alias prefix "v", ignoring assignments to it.
 * Visitors are dispatched to VisitVariableValue.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public sealed class SqlVariable : ISQLExpression
    {
        private string Name { get; set; }

        public SqlVariable(string name) {
            // Empty as well as null names throw ArgumentNullException.
            if ( string.IsNullOrEmpty(name) )
                throw new ArgumentNullException(nameof(name));
            Name = name;
        }

        public List<SQLParameter> GetParameters() {
            return new List<SQLParameter>();
        }

        public string GetSQL(QueryEnvironment environment) {
            // The environment is not used. For example, the name "total" renders as "@total".
            return "@" + Name;
        }

        public string AliasNamePrefix {
            get {return "v";}
            // ReSharper disable once ValueParameterNotUsed
            set { }
        }

        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor) {
            if ( visitor == null )
                throw new ArgumentNullException(nameof(visitor));
            visitor.VisitVariableValue(this);
        }

        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context) {
            if ( visitor == null )
                throw new ArgumentNullException(nameof(visitor));
            return visitor.VisitVariableValue(this, context);
        }
    }
}
