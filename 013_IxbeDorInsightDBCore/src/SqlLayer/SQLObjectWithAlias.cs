/*
 * Wraps an SQL object so that SQL can refer to it by its alias, optionally qualified by the alias
 * of an owning table or query. The constructor fixes the referenced object and an optional parent.
 * GetSQL asks the environment's AliasManager for both aliases and passes them to the query
 * template for formatting. Unwrap follows chains of such wrappers back to the underlying object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public sealed class SQLObjectWithAlias : ISQLExpression
    {
        #region Private fields

        private readonly ISQLCodeContainer _parent;
        private readonly ISQLCodeContainer _referencedObject;

        #endregion

        #region Internal Operations

        [DebuggerNonUserCode]
        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }
            visitor.VisitAliasValue(this);
        }

        [DebuggerNonUserCode]
        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException("visitor");
            }
            return visitor.VisitAliasValue(this, context);
        }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// The parent may be null, in which case GetSQL returns the bare alias. Only the referenced
        /// object is required.
        /// </summary>
        public SQLObjectWithAlias(ISQLCodeContainer parentTableOrQuery, ISQLCodeContainer referencedObjectWithAlias)
        {
            if (referencedObjectWithAlias == null)
            {
                throw new ArgumentNullException("referencedObjectWithAlias");
            }

            _parent = parentTableOrQuery;
            _referencedObject = referencedObjectWithAlias;
        }

        #endregion

        #region Public Members

        public ISQLCodeContainer Parent
        {
            [DebuggerStepThrough]
            get
            {
                return _parent;
            }
        }

        public ISQLCodeContainer ReferencedObject
        {
            [DebuggerStepThrough]
            get 
            {
                return _referencedObject;
            }
        }

        public static ISQLCodeContainer Unwrap(ISQLCodeContainer item)
        {
            ISQLCodeContainer source = item;
            SQLObjectWithAlias sourceAlias;
            // Loops because the referenced object may itself be a wrapper. A null item or a
            // non-wrapper is returned as given.
            while ((sourceAlias = source as SQLObjectWithAlias) != null)
            {
                source = sourceAlias.ReferencedObject;
            }
            return source;
        }

        public List<SQLParameter> GetParameters()
        {
            // aliases don't have any parameters
            return new List<SQLParameter>();
        }

        public string AliasNamePrefix
        {
            [DebuggerStepThrough]
            get
            {
                // The prefix is the first character of the parent's prefix, for example "Expr"
                // gives "E". Without a parent, or with a null or empty parent prefix, it falls
                // back to "a".
                if (Parent != null)
                {
                    string parentPrefix = Parent.AliasNamePrefix;
                    if (!string.IsNullOrEmpty(parentPrefix))
                    {
                        return parentPrefix.Substring(0, 1);
                    }
                }

                // by default
                return "a";
            }

            // Assignments are ignored because the getter always derives the prefix from the
            // parent.
            set
            {
                //do nothing
            }
        }

        public string GetSQL(QueryEnvironment environment)
        {
            // A star constant is written with its own SQL rather than being looked up as an alias.
            string sql = (!SQLConstant.IsStar(ReferencedObject)) ?
                environment.AliasManager.GetAlias(ReferencedObject)
                : ReferencedObject.GetSQL(environment);


            if (Parent == null)
            {
                return sql;
            }

            string parentAlias = environment.AliasManager.GetAlias(Parent);

            // The parent alias fills both alias arguments of the template value, and the template
            // decides how the qualified field name is written.
            var templateValue = new ExternalQueryTemplateValue(sql, parentAlias, parentAlias, environment.ConnectionInfo, false);
            return environment.SQLQueryTemplate.GetFormattedFieldName(templateValue);

        }

        #endregion
    }
}
