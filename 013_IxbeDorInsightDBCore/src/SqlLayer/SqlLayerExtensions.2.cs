/*
 * StringBuilder extensions that append fixed tokens or the SQL of a code container or query, plus
 * alias lookup, copy helpers for columns and tables, and a GetSQL shortcut. Null builders,
 * environments, connections and sources throw ArgumentNullException, while a null code item or
 * query is skipped and the builder comes back unchanged. GetAlias prefers a table's explicit alias
 * and otherwise asks the environment's alias manager and query template.
 */
namespace IxbeDor.Insight.DBCore.SQLLayer
{
	using System;
    using System.Text;

    public static class SqlLayerExtensions
    {
        #region Constants

        public const string Space = " ";
        /// <summary>
        /// Two spaces, independent of the tab used by QueryEnvironment for its indent levels.
        /// </summary>
        public const string Indent = "  ";
        public const string EndStatement = ";";

        #endregion Constants

        #region Public Members

        public static StringBuilder AppendSpace(this StringBuilder builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            return builder.Append(SqlLayerExtensions.Space);
        }

        public static StringBuilder AppendIndent(this StringBuilder builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            return builder.Append(SqlLayerExtensions.Indent);
        }

        public static StringBuilder AppendEndStatement(this StringBuilder builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            return builder.Append(SqlLayerExtensions.EndStatement);
        }

        public static StringBuilder AppendCode(this StringBuilder builder, ISQLCodeContainer code, QueryEnvironment environment)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }
            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            // A null container appends nothing, so optional clauses can be passed straight
            // through.
            if (code != null)
            {
                var sql = code.GetSQL(environment);

                builder.Append(sql);
            }

            return builder;
        }

        public static StringBuilder AppendQuery(this StringBuilder builder, ISQLQuery query, ConnectionInformation connection)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (query != null)
            {
                var sql = query.GetSQL(connection);

                builder.Append(sql);
            }

            return builder;
        }

        /// <summary>
        /// Gets the alias.
        /// </summary>
        /// <remarks>Make's all changes to template, if table is not null, use it for find alias</remarks>
        /// <param name="item">The code container.</param>
        /// <param name="environment">The environment.</param>
        /// <returns></returns>
        public static string GetAlias(this ISQLCodeContainer item, QueryEnvironment environment)
        {
            if (item == null) throw new ArgumentNullException("item");
            if (environment == null) throw new ArgumentNullException("environment");
 
            //if alias is filled with name, just return it
            var table = FindTable(item);
            // An explicit alias is returned as written, without going through the query template's
            // formatting.
            if (table != null && string.IsNullOrEmpty(table.Alias) == false)
            {
                return table.Alias;
            }

            // Reached for tables with an empty alias and for anything that is neither a table nor
            // a column with a table.
            var rawAlias = environment.AliasManager.GetAlias(item);
            // When a table is found its rendered name goes to the template together with the
            // manager's alias; otherwise both values are the manager's alias.
            var name = table != null ? table.GetTableName(environment) : rawAlias;

            var templateValue = new ExternalQueryTemplateValue(string.Empty, name, rawAlias, environment.ConnectionInfo,
                false);

            return environment.SQLQueryTemplate.GetFormattedAliasName(templateValue);
        }

        /// <summary>
        /// Returns the item itself if it is a table, the owning table if it is a column, and null
        /// for a column without a table or any other item.
        /// </summary>
        private static SQLTable FindTable(ISQLCodeContainer item)
        {
            if (item is SQLTable)
            {
                return (SQLTable)item;
            }

            if (item is SQLColumn)
            {
                var column = (SQLColumn)item;
                if (column.Table != null)
                {
                    return column.Table;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies the table, or the given replacement table, along with name, type, nullability,
        /// default value and length; the result is always a plain SQLColumn whatever the source's
        /// runtime type.
        /// </summary>
        public static SQLColumn CreateCopy(this SQLColumn source, SQLTable table = null)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            return new SQLColumn(table ?? source.Table, source.Name, source.Type, source.CanBeNull, source.DefaultValue)
            {
                Length = source.Length,
            };
        }

        /// <summary>
        /// With keepAlias false the copy's alias is empty, which GetAlias treats as unset, so it
        /// falls back to the alias manager.
        /// </summary>
        public static SQLTable CreateCopy(this SQLTable source, bool keepAlias = true)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            return new SQLTable(source.Name, source.DatabaseName)
            {
                Alias = keepAlias ? source.Alias : string.Empty,
                Directly = source.Directly,
                IsLocalTemporaryTable = source.IsLocalTemporaryTable,
                IsGlobalTemporaryTable = source.IsGlobalTemporaryTable,
            };
        }

        /// <summary>
        /// A null or empty alias here also leaves GetAlias to fall back to the alias manager.
        /// </summary>
        public static SQLTable CreateCopy(this SQLTable source, string alias)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            return new SQLTable(source.Name, source.DatabaseName)
            {
                Alias = alias,
                Directly = source.Directly,
                IsLocalTemporaryTable = source.IsLocalTemporaryTable,
                IsGlobalTemporaryTable = source.IsGlobalTemporaryTable,
            };
        }

        public static string GetSQL(this ISQLCodeContainer code, ConnectionInformation connectionInfo)
        {
            if (code == null) throw new ArgumentNullException("code");

            // Each call builds a fresh environment with depth 0, no schema use and a new alias
            // manager, so aliases are not shared with any other rendering; a null connection
            // throws in the environment constructor.
            var environment = new QueryEnvironment(connectionInfo, false);
            var sql = code.GetSQL(environment);

            return sql;
        }
        #endregion Public Members
    }
}
