/*
 * Base classes for objects that produce MDX text and plug into the SQL layer as code containers
 * and expressions. Subclasses implement GetMdx, which both the SQL-layer GetSQL and ToString
 * return. ToString calls it with an environment built on empty connection details. Static helpers
 * bracket names and lay out tuples and sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataBaseManager.Exceptions;
using IxbeDor.Insight.DataBaseManager.SQLLayer;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Stuff;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.Olap
{
    public abstract class OlapCode : ISQLCodeContainer
    {
        protected abstract string GetMdx(QueryEnvironment environment);

        protected static string FormatName(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value");
            }

            // Already bracketed names are returned as they are, so 'Sales' becomes '[Sales]' and
            // '[Sales]' stays '[Sales]'.
            if (value.First() == '[' && value.Last() == ']')
            {
                return value;
            }

            return "[" + value + "]";
        }

        protected static string FormatTuple(IEnumerable<string> source, string delimeter = ",")
       {
            return FormatCollection(source, "(", ")", delimeter);
        }

        protected static string FormatSet(IEnumerable<string> source)
        {
            return FormatCollection(source, "{", "}");
        }

        private static string FormatCollection(IEnumerable<string> source, string open, string close, string delimeter = ",")
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            var array = source as string[] ?? source.ToArray();

            // Empty input gives '( )' or '{ }', and a single item is returned bare without
            // brackets. More items go one per line, indented two spaces, so FormatTuple of a and b
            // gives '(', '  a,', '  b', ')' on four lines.
            switch (array.Length)
            {
                case 0:
                    return open + " " + close;

                case 1:
                    return array[0];

                default:
                    return open + Environment.NewLine + "  " + String.Join(delimeter + Environment.NewLine + "  ", source) + Environment.NewLine + close;
            }
        }

        public override string ToString()
        {
            ConnectionInformation cnn = new ConnectionInformation(string.Empty, string.Empty, String.Empty);
            QueryEnvironment environment = new QueryEnvironment(cnn, false);

            return GetMdx(environment);
        }

        #region ISQLCodeContainer Members

        string ISQLCodeContainer.GetSQL(QueryEnvironment environment)
        {
            return GetMdx(environment);
        }

        string ISQLCodeContainer.AliasNamePrefix
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return string.Empty; }
        }

        #endregion
    }

    public abstract class OlapExpression : OlapCode, ISQLExpression
    {
        #region ISQLExpression Members

        /// <summary>
        /// OLAP expressions carry no SQL parameters, so a new empty list is returned on each call.
        /// </summary>
        List<SQLParameter> ISQLExpression.GetParameters()
        {
            return new List<SQLParameter>();
        }
        #endregion
    }
}
