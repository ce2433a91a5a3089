/*
 * Builds SQL text for external data mappings: it fills the FROM, WHERE/HAVING, GROUP BY and ORDER
 * BY pieces of each QueryParts object and then joins them into one SELECT per table group. When
 * several groups are unioned or the document is an insert-select, it can also wrap the result as
 * INSERT ... SELECT into a storage table. Every piece that names a source asks GetAliasName, so
 * one instance hands out stable aliases (a0, a1, ...) for the same source across all parts.
 * Condition builders from GetQueryConditionBuilder resolve field operands through
 * GetTableFieldOperand, which inlines derived-field expressions. Parameters are numbered by a
 * running count passed by ref and are collected into the first QueryParts.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.Query2;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalFields;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData
{
    /// <summary>
    /// One instance keeps its alias table for its whole life, so FROM, WHERE, GROUP BY and ORDER BY
    /// text written by the same instance all refer to a source by the same alias.
    /// </summary>
    public class DataRowMapperHelper
    {
        /// <summary>
        /// Mapping definition that is searched with FindField, by table and field name or by
        /// FieldKey, whenever a field operand must become SQL text.
        /// </summary>
        private readonly DBMapping _mapping;
        /// <summary>
        /// Passed unchanged to every QueryConditionBuilder this class creates; it is still lazy
        /// when handed over.
        /// </summary>
        private readonly Lazy<Dictionary<Guid, ConstantDocument>> _constants;
        private readonly List<Parameter> _parameters;
        /// <summary>
        /// Optional in the constructor, but AppendFromPart and AppendWherePart call members on it,
        /// so those two methods need an instance built with a mapper.
        /// </summary>
        private readonly DataRowMapper _mapper;
        /// <summary>
        /// Maps a source's AliasOrName to its generated alias; both keys and values are unique (see
        /// GetAliasName).
        /// </summary>
        private readonly Dictionary<string, string> _aliases = new Dictionary<string, string>();
        private readonly IDBMappingDocument _document;
        /// <summary>
        /// Entries override the field that AppendGroupPart would otherwise find in the mapping for
        /// a FieldKey, and the paired function type decides whether that field is grouped at all
        /// (only Standard is).
        /// </summary>
        internal Dictionary<FieldKey, Pair<DerivedField, EFunctionType>> Transformations = new Dictionary<FieldKey, Pair<DerivedField, EFunctionType>>();

        public DataRowMapperHelper(IDBMappingDocument mapping, Lazy<Dictionary<Guid, ConstantDocument>> constants, List<Parameter> parameters, DataRowMapper mapper = null)
        {
            _document = mapping;
            _mapping = mapping.DBMapping;
            _constants = constants;
            _parameters = parameters;
            _mapper = mapper;
        }

        /// <summary>
        /// Writes one source into FromPart: a source with no parent table becomes "table alias",
        /// and any other becomes "JOIN-KIND table alias ON condition". The join's parameters go
        /// into firstPart, and count is advanced past them.
        /// </summary>
        internal void AppendFromPart(DBMappingSourceBase tableSource, DBMappingSourceBase parentTable, QueryParts queryParts, ref int count, QueryParts firstPart)
        {
            IDBTable tableElement = (IDBTable)tableSource.SourceDocument.Document;
            string tableAlias = GetAliasName(tableSource.AliasOrName);
            var connection = _mapper.GetDataSource(tableSource).Connection;
            string dbmsName = connection.DatabaseTypeName;
            ExternalQueryTemplate loader = DBManager.GetQueryTemplate(dbmsName);
            // An on-demand table registered for this source supplies its own database name;
            // otherwise the table document's DBName is used.
            TableDescription onDemandTable = _mapper.OnDemandTables?.GetTableOrDefault(tableSource.SourceDocument.Id);
            string tableDbName = onDemandTable?.GetDBTableName(connection) ?? tableElement.DBName;
            // Only a mapped document that is not an on-demand table is checked for the
            // StoreDataToDatabase flag.
            var dimensionHolder = onDemandTable != null ? null : tableSource.SourceDocument.Document as IDBMappingDocument;
            if (dimensionHolder != null && dimensionHolder.StoreDataToDatabase == false)
            {
                // On SQL Server, a document whose data is not stored to the database is read from
                // a local temp table, so the temp-table prefix is put in front of its name.
                if (tableSource.GetDataSource().Connection.DatabaseType == EDatabaseType.MS_SQL_Server)
                {
                    tableDbName = DBConstants.MsSqlLocalTempTablePrefix + tableDbName;
                }
            }
            string prefix = string.Empty;

            if (_document.IsDirectQuery)
            {
                // For a direct query on SQL Server whose source connection differs from the deploy
                // connection, the table is qualified with that connection's database name,
                // formatted as a name and followed by ".".
                if (connection.DatabaseType == EDatabaseType.MS_SQL_Server)
                {
                    if (!connection.Equals(_mapper.DeploySource.Connection))
                    {
                        var name = DBManager.GetBaseName(connection);
                        prefix = loader.GetFormattedTableName(new ExternalQueryTemplateValue(string.Empty, name, tableAlias, connection)) + ".";
                    }
                }
            }
            string tableName = loader.GetFormattedTableName(new ExternalQueryTemplateValue(string.Empty, tableDbName, tableAlias, connection));

            if (_document.IsDirectQuery)
            {
                if (connection.DatabaseType == EDatabaseType.Oracle)
                {
                    if (!connection.Equals(_mapper.DeploySource.Connection))
                    {
                        // Oracle: a formatted name that begins with the quoted schema dbo
                        // (compared case-insensitively) has that quoted schema and the one
                        // character after it (six characters in all) replaced by the formatted
                        // database name. prefix is then cleared so the same qualifier is not
                        // written again in front.
                        if (tableName.StartsWith("\"dbo\"", true, CultureInfo.InvariantCulture))
                        {
                            var name = DBManager.GetBaseName(connection);
                            prefix = loader.GetFormattedTableName(new ExternalQueryTemplateValue(string.Empty, name, tableAlias, connection)) + ".";
                            tableName = prefix + tableName.Substring(6);
                            prefix = string.Empty;
                        }
                    }
                }
            }

            string tableAliasName = loader.GetFormattedAliasName(new ExternalQueryTemplateValue(string.Empty, tableDbName, tableAlias, connection));

            // For an unknown database type no alias is written; AppendFormat prints a null
            // argument as empty text.
            if (connection.DatabaseType == EDatabaseType.Unknown_Database)
            {
                tableAliasName = null;
            }
            if (parentTable == null)
            {
                // Root source: newline, tab, optional database prefix, table name, space, alias.
                queryParts.FromPart.AppendFormat("{0}\t{3}{1} {2}", Environment.NewLine, tableName, tableAliasName, prefix);
                return;
            }

            BaseStatement joinCondition = tableSource.JoinCondition;

            // Access and Excel sources: each join opens a "(" at the very start of FromPart and
            // closes it after its ON clause. Two joins on t0 then give "((t0 a0 INNER JOIN t1 a1
            // ON c1 ) INNER JOIN t2 a2 ON c2 )".
            if (dbmsName.StartsWith("Access") || dbmsName.StartsWith("Excel"))
            {
                queryParts.FromPart.Insert(0, "(");
            }

            QueryConditionBuilder builder = GetQueryConditionBuilder(connection);
            // Argument order in the format: {4} newline, {3} join keyword, {5} prefix, {0} table,
            // {1} alias, {2} rendered join condition.
            queryParts.FromPart.AppendFormat(
                "{4}\t{3} {5}{0} {1} ON {2} ", tableName, tableAliasName, builder.GetCondition(joinCondition), GetTableJoining((EJoinType)tableSource.JoiningType), Environment.NewLine, prefix);

            if (dbmsName.StartsWith("Access") || dbmsName.StartsWith("Excel"))
            {
                queryParts.FromPart.Append(")");
            }

            // A fresh builder collects the join condition's parameters. count is the running
            // index, so parameters added later are numbered after these, and they are stored in
            // firstPart rather than in queryParts.
            builder = GetQueryConditionBuilder(connection);
            var joinParameters = builder.GetConditionParameters(joinCondition, ref count);
            firstPart.Parameters.AddRange(QueryUtils.ConvertParamToContainer(joinParameters));
        }

        /// <summary>
        /// Writes a NULL placeholder column for a field that has no source. With insert or addAlias
        /// it is named after comment, using the template's name formatting; otherwise it goes
        /// through AddFieldRepresentation without an alias.
        /// </summary>
        public void AddEmptyFieldRepresentation(string dbmsName, StringBuilder builder, string comment, bool insert, ConnectionInformation information, bool addAlias = false)
        {
            var queryTemplateValue = DBManager.GetQueryTemplate(dbmsName);
            if (insert || addAlias)
            {
                var coma = string.Empty;
                // A comma goes before the column only when something has already been written, so
                // the first column has none.
                if (builder.Length != 0)
                {
                    coma = ", ";
                }
                builder.AppendFormat("\t{1}{0} as {3} {2}", queryTemplateValue.NullRepresentation, coma, string.IsNullOrEmpty(comment)
                     ? string.Empty
                     : "\t\t" + queryTemplateValue.GetFormattedComment(comment), queryTemplateValue.GetFormattedTableName(new ExternalQueryTemplateValue(string.Empty, comment, string.Empty, information)));
            }
            else
            {
                AddFieldRepresentation(builder, queryTemplateValue.NullRepresentation, comment, queryTemplateValue, information);
            }
        }

        /// <summary>
        /// Renders a derived field's statement as a select-list expression typed by kind. Constants
        /// are written inline because no parameters are collected on this path. An empty rendering
        /// becomes the template's NULL representation, so the column is never left blank.
        /// </summary>
        internal void AddDerivedFieldRepresentation(ConnectionInformation information, StringBuilder builder, BaseStatement statement, string comment, ETypeKind kind, bool insert = false)
        {
            ExternalQueryTemplate loader = DBManager.GetQueryTemplate(information.DatabaseTypeName);
            QueryConditionBuilder statementBuilder = GetQueryConditionBuilder(information);
            statementBuilder.FieldType = kind;
            statementBuilder.ConvertConstantsToParameters = false;
            string statementExpression = statementBuilder.GetCondition(statement);
            if (string.IsNullOrEmpty(statementExpression))
            {
                statementExpression = loader.NullRepresentation;
            }
            AddFieldRepresentation(builder, statementExpression, comment, loader, information, insert);
        }

        /// <summary>
        /// Writes a physical column qualified by the alias of its source. On an unknown database
        /// type addAlias is forced off, so no "as name" is emitted.
        /// </summary>
        public void AddFieldRepresentation(ConnectionInformation information, StringBuilder builder, IDBTable tableElementList, string name, string comment, DBMappingSourceBase sourceBase, bool addAlias = false)
        {
            string fieldName;
            ExternalQueryTemplate loader = DBManager.GetQueryTemplate(information.DatabaseTypeName);
            if (information.DatabaseType == EDatabaseType.Unknown_Database)
            {
                addAlias = false;
            }
            fieldName = loader.GetFormattedFieldName(new ExternalQueryTemplateValue(name, tableElementList.DBName, GetAliasName(sourceBase.AliasOrName), information));
            AddFieldRepresentation(builder, fieldName, comment, loader, information, false, addAlias);
        }

        /// <summary>
        /// Appends one select-list entry. With an empty builder and no comment the entry is
        /// "\tcol", and a second one is "\t, col2". A non-empty comment adds a tab pair and the
        /// formatted comment. With insert or addAlias the entry becomes "expr as &lt;comment
        /// formatted as a name&gt;".
        /// </summary>
        public void AddFieldRepresentation(StringBuilder builder, string expression, string comment, ExternalQueryTemplate queryTemplate, ConnectionInformation information, bool insert = false, bool addAlias = false)
        {
            var coma = string.Empty;
            if (builder.Length != 0)
            {
                coma = ", ";
            }
            if (insert || addAlias)
            {
                builder.AppendFormat("\t{1}{0} as {3} {2}", expression, coma, string.IsNullOrEmpty(comment)
                    ? string.Empty
                    : "\t\t" + queryTemplate.GetFormattedComment(comment), queryTemplate.GetFormattedTableName(new ExternalQueryTemplateValue(string.Empty, comment, string.Empty, information)));
            }
            else
            {
                builder.AppendFormat("\t{1}{0}{2}", expression, coma, string.IsNullOrEmpty(comment) ? string.Empty : "\t\t" + queryTemplate.GetFormattedComment(comment));
            }
        }

        /// <summary>
        /// Returns the alias already given to id, or the lowest unused "a"+number. The first new id
        /// gets a0, the next a1, and asking for the first id again returns a0. A null id throws,
        /// because Dictionary keys cannot be null.
        /// </summary>
        internal string GetAliasName(string id)
        {
            if (_aliases.ContainsKey(id))
            {
                return _aliases[id];
            }
            string aliasValue;
            int i = 0;
            do
            {
                aliasValue = string.Format("a{0}", i++);
            } while (_aliases.ContainsValue(aliasValue));
            _aliases.Add(id, aliasValue);
            return aliasValue;
        }

        /// <summary>
        /// Same as GetQueryConditionBuilder, but with a caller-supplied resolver for field
        /// operands; AppendExternalConstraints uses it.
        /// </summary>
        private QueryConditionBuilder CreateQueryConditionBuilder(ConnectionInformation information, QueryConditionBuilder.ProcessEventFieldOperandDelegate eventFieldOperandAction)
        {
            return new QueryConditionBuilder(information, DBManager.GetQueryTemplate(information.DatabaseTypeName), eventFieldOperandAction, _constants, _parameters);
        }

        /// <summary>
        /// Each call returns a new builder, so settings such as Index or
        /// ConvertConstantsToParameters changed on one builder never carry over to another.
        /// </summary>
        public QueryConditionBuilder GetQueryConditionBuilder(ConnectionInformation information)
        {
            return new QueryConditionBuilder(information, DBManager.GetQueryTemplate(information.DatabaseTypeName), GetTableFieldOperand, _constants, _parameters);
        }

        /// <summary>
        /// A builder writing constants as literals (as derived-field expressions are written into
        /// the select list) or as parameters.
        /// </summary>
        public QueryConditionBuilder GetQueryConditionBuilder(ConnectionInformation information, bool constantsAsLiterals)
        {
            QueryConditionBuilder builder = GetQueryConditionBuilder(information);
            builder.ConvertConstantsToParameters = !constantsAsLiterals;
            return builder;
        }

        /// <summary>
        /// Turns a field reference inside a condition into SQL. A derived field becomes its own
        /// select-list rendering wrapped in parentheses, which can recurse when that expression
        /// refers to further derived fields. A plain field becomes its qualified column name.
        /// </summary>
        private string GetTableFieldOperand(ConnectionInformation information, string tableName, string name)
        {
            Tuple<IDBField, IDBTable, DBMappingSourceBase> result = _mapping.FindField(tableName, name);
            if (result.Item1 != null)
            {
                DerivedField derivedField = result.Item1 as DerivedField;
                if (derivedField != null)
                {
                    StringBuilder builder = new StringBuilder();
                    BaseStatement statement = derivedField.TransformationExpression;
                    AddDerivedFieldRepresentation(information, builder, statement, statement.DefinedVariable, statement.ValueType);
                    builder.Insert(0, "(");
                    builder.Append(")");
                    return builder.ToString();
                }
            }
            else if (information.DatabaseType == EDatabaseType.InMemoryOLAP)
            {
                // When the field is not found, an in-memory OLAP connection gets empty text
                // instead of an exception; any other connection throws GenerateQueryException
                // naming the field.
                return "";
            }
            else
            {
                throw new GenerateQueryException(name);
            }
            ExternalQueryTemplate loader = DBManager.GetQueryTemplate(information.DatabaseTypeName);
            return loader.GetFormattedFieldName(new ExternalQueryTemplateValue(result.Item1.DBName, result.Item2.DBName, GetAliasName(result.Item3.AliasOrName), information));
        }

        /// <summary>
        /// Adds a source's DataFilter to WHERE, or to HAVING when the filter contains an aggregate,
        /// ANDed with what is already there and wrapped in parentheses.
        /// </summary>
        internal void AppendWherePart(QueryParts queryParts, DBMappingSourceBase table, QueryParts firstPart, ref int count, DBMapping definition)
        {
            if (table.DataFilter != null)
            {
                var dbmsName = queryParts.Group.NamedConnectionInfo.Connection.DatabaseTypeName;
                QueryConditionBuilder builder = GetQueryConditionBuilder(queryParts.Group.NamedConnectionInfo.Connection);

                var statementVisitor = new StatementVisitor();
                // Before rendering, each derived field that the filter refers to and that is not
                // an internal calculation is handed to _mapper.ProcessStatement; fields missing
                // from the mapping are skipped.
                statementVisitor.EventOperandAction = fieldOperand =>
                {
                    var mappingField = _mapping.FindField(fieldOperand.TableAlias, fieldOperand.FieldId);
                    if (mappingField.Item1 == null || mappingField.Item2 == null)
                    {
                        return;
                    }
                    var derivedField = mappingField.Item1 as DerivedField;
                    if (derivedField != null && derivedField.InternalCalculation == false)
                    {
                        _mapper.ProcessStatement(derivedField, queryParts, table);
                    }
                };
                statementVisitor.Visit(table.DataFilter);

                var externalQueryTemplateLoader = DBManager.GetQueryTemplate(dbmsName);
                // Index starts the builder's parameter numbering at the running count, so the
                // rendered text uses the same numbers that GetConditionParameters assigns below.
                builder.Index = count;
                string conditionPart = builder.GetCondition(table.DataFilter);

                if (!string.IsNullOrEmpty(conditionPart))
                {
                    StringBuilder part;
                    if (IsAggregativeStatement(externalQueryTemplateLoader, table.DataFilter))
                    {
                        part = queryParts.HavingPart;
                    }
                    else
                    {
                        part = queryParts.WherePart;
                    }
                    // The leading space in " (" is kept even for the first condition, so a first
                    // filter gives " (cond)" and a second gives " (c1) AND  (c2)".
                    if (part.Length != 0)
                    {
                        part.Append(" AND ");
                    }
                    part.Append(" (");
                    part.Append(conditionPart);
                    part.Append(")");                    
                }

                // Parameters are collected even when the rendered condition is empty, and count
                // moves past them.
                var parameters = builder.GetConditionParameters(table.DataFilter, ref count);
                firstPart.Parameters.AddRange(QueryUtils.ConvertParamToContainer(parameters));
            }
        }

        /// <summary>
        /// Only for an external group: adds its root table's join condition to WHERE. Fields that
        /// belong to tables outside this group become custom query parameter placeholders, because
        /// those values come from outside this query.
        /// </summary>
        public void AppendExternalConstraints(QueryParts queryParts)
        {
            if (queryParts.Group.IsExternalGroup == true)
            {
                var table = queryParts.Group.RootTable;
                var info = queryParts.Group.NamedConnectionInfo.Connection;
                QueryConditionBuilder.ProcessEventFieldOperandDelegate builderTableFieldOperand = (info1, tableFieldPath, name) =>
                {
                    var mappingField = _mapping.FindField(tableFieldPath, name);
                    if (!queryParts.Group.Tables.Contains(mappingField.Item3))
                    {
                        CustomQueryParameter customParameter = new CustomQueryParameter(mappingField.Item2, mappingField.Item1);
                        return customParameter.Representation;
                    }
                    else
                    {
                        return GetTableFieldOperand(info1, tableFieldPath, name);
                    }
                };

                if (table.JoinCondition != null)
                {
                    string condition = CreateQueryConditionBuilder(info, builderTableFieldOperand).GetCondition(table.JoinCondition);
                    if (!string.IsNullOrEmpty(condition))
                    {
                        if (queryParts.WherePart.Length != 0)
                        {
                            queryParts.WherePart.Append(" AND ");
                        }
                        queryParts.WherePart.Append(condition);
                    }

                    // Numbering starts after the parameters already in this QueryParts, and they
                    // are added to queryParts itself rather than to a first part. They are
                    // collected with the standard builder, not the placeholder resolver.
                    int count = queryParts.Parameters.Count;
                    queryParts.Parameters.AddRange(QueryUtils.ConvertParamToContainer(GetQueryConditionBuilder(info).GetConditionParameters(table.JoinCondition, ref count)));
                }
            }
        }

        /// <summary>
        /// Assembles the final statement in this order: SELECT, then DISTINCT and a TOP limit if
        /// set, then select list, FROM, WHERE if non-empty, GROUP BY text, HAVING if non-empty,
        /// ORDER BY text, and a trailing row limit. A web-service connection returns the select
        /// text alone.
        /// </summary>
        public string GetResultQuery(QueryParts query, QueryDescription.PartDescription originalPart, DBMapping mapping)
        {
            if (query.Group.NamedConnectionInfo.IsWS)
            {
                return query.SelectPart.ToString();
            }
            StringBuilder builder = new StringBuilder("SELECT");
            var database = query.Group.NamedConnectionInfo.Connection;
            if (mapping.Distinct)
            {
                builder.Append(" DISTINCT ");
            }
            if (originalPart != null && originalPart.IsUseTop)
            {
                // A row limit uses TOP everywhere except Oracle, MySQL, PostgreSQL and DB2, which
                // get their own forms further down.
                if (database.DatabaseType != EDatabaseType.Oracle && database.DatabaseType != EDatabaseType.MySql5 && database.DatabaseType != EDatabaseType.PostgreSQL && database.DatabaseType != EDatabaseType.DB2)
                {
                    builder.AppendFormat(" TOP {0}", originalPart.Top);
                }
            }

            builder.AppendLine();
            builder.Append(query.SelectPart);
            builder.Append("FROM ");
            builder.Append(query.FromPart);
            if (query.WherePart.Length > 0)
            {
                builder.AppendLine();
                builder.Append("WHERE");
                builder.AppendLine();
                builder.Append("\t");
                builder.Append(query.WherePart);
            }
            builder.AppendLine();
            builder.Append(query.GroupPart);
            builder.AppendLine();

            if (query.HavingPart.Length > 0)
            {
                builder.Append("HAVING");
                builder.AppendLine();
                builder.Append("\t");
                builder.Append(query.HavingPart);
            }
            builder.Append(query.OrderPart);

            if (originalPart != null && originalPart.IsUseTop)
            {
                if (database.DatabaseType == EDatabaseType.MySql5 || database.DatabaseType == EDatabaseType.PostgreSQL)
                {
                    builder.AppendLine();
                    builder.AppendFormat(" LIMIT {0}", originalPart.Top);
                }
            }

            if (originalPart != null && originalPart.IsUseTop)
            {
                if (database.DatabaseType == EDatabaseType.DB2)
                {
                    builder.AppendLine();
                    builder.AppendFormat(" FETCH FIRST {0} ROWS ONLY", originalPart.Top);
                }
            }
            if (originalPart != null && originalPart.IsUseTop)
            {
                if (database.DatabaseType == EDatabaseType.Oracle)
                {
                    // Oracle limits rows by wrapping the whole statement. Top = 10 gives "SELECT *
                    // FROM (<query>) WHERE ROWNUM <= 10", with newlines around FROM and WHERE.
                    return string.Format("SELECT * {0} FROM ({1}) {0} WHERE ROWNUM <= {2}  ", Environment.NewLine, builder, originalPart.Top);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Maps the stored join type to SQL keywords; any other value throws ArgumentException.
        /// </summary>
        private static string GetTableJoining(EJoinType tableJoiningType)
        {
            switch (tableJoiningType)
            {
                case EJoinType.Inner:
                    return "INNER JOIN";
                case EJoinType.LeftOuter:
                    return "LEFT JOIN";
                case EJoinType.RightOuter:
                    return "RIGHT JOIN";
                case EJoinType.FullJoin:
                    return "FULL OUTER JOIN";
                default:
                    throw new ArgumentException("Unknown table joining type");
            }
        }

        /// <summary>
        /// True when the statement, at any depth, calls a function that the template defines as
        /// Aggregative. Only a MathExpression is inspected; any other statement, or null, gives
        /// false. A function missing from FunctionDefinitions is not aggregative, but its arguments
        /// are still searched.
        /// </summary>
        public bool IsAggregativeStatement(ExternalQueryTemplate externalQueryTemplateLoader, BaseStatement statement)
        {
            if (statement is MathExpression)
            {
                foreach (var expression in ((MathExpression)statement).ExpressionElements)
                {
                    if (expression is SQLFunctionOperand)
                    {
                        var sqlFunctionOperand = (SQLFunctionOperand)expression;
                        // Example: with SUM defined as Aggregative, "SUM(x) + 1" returns true at
                        // the SUM operand. With ROUND defined as Standard, "ROUND(SUM(x))" still
                        // returns true through its argument.
                        bool isAggregateFunction = externalQueryTemplateLoader.FunctionDefinitions.ContainsKey(sqlFunctionOperand.Name)
                            && externalQueryTemplateLoader.FunctionDefinitions[sqlFunctionOperand.Name].FunctionType == EFunctionType.Aggregative;

                        if (isAggregateFunction)
                        {
                            return true;
                        }
                        else
                        {
                            foreach (var argument in sqlFunctionOperand.ArgumentsStatements)
                            {
                                if (IsAggregativeStatement(externalQueryTemplateLoader, argument))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    else if (expression is MathExpression)
                    {
                        BaseStatement mathExpressionArgument = (BaseStatement)expression;
                        if (IsAggregativeStatement(externalQueryTemplateLoader, mathExpressionArgument))
                        {
                            return true;
                        }
                    }
                    else if (expression is NewVariableOperand)
                    {
                        var operand = expression as NewVariableOperand;
                        if (IsAggregativeStatement(externalQueryTemplateLoader, operand.DeterminantStatement))
                        {
                            return true;
                        }
                    }
                    else if (expression is FieldOperand)
                    {
                        var operand = expression as FieldOperand;
                        // A field operand counts only through a derived field's expression; a
                        // plain field yields null and so false.
                        if (IsAggregativeStatement(externalQueryTemplateLoader, GetTableFieldStatement(operand.TableAlias, operand.FieldId)))
                        {
                            return true;
                        }
                    }
                    else if (expression is ConditionalOperand)
                    {
                        var concreteOperand = expression as ConditionalOperand;
                        foreach (var conditionalCase in concreteOperand.Cases)
                        {
                            if (IsAggregativeStatement(externalQueryTemplateLoader, conditionalCase.WhenStatement))
                            {
                                return true;
                            }
                            if (IsAggregativeStatement(externalQueryTemplateLoader, conditionalCase.ThenStatement))
                            {
                                return true;
                            }
                        }
                        // The default branch counts only when UseDefault is set.
                        if (concreteOperand.UseDefault)
                        {
                            if (IsAggregativeStatement(externalQueryTemplateLoader, concreteOperand.DefaultStatement))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Produces one QueryDescription from the row mapper's per-group QueryParts. For each group
        /// it adds the time filter and validity checks, GROUP BY and ORDER BY, then builds the SQL.
        /// For insert-select or union-record mappings the group queries are combined into a single
        /// statement.
        /// </summary>
        public QueryDescription CreateQueries([NotNull] DataRowMapper rowMapper, IEnumerable<QueryDescription.PartDescription> parts, string documentName, bool storeRecord, bool withInsert = true)
        {
            if (rowMapper == null)
            {
                throw new ArgumentNullException("rowMapper");
            }
            QueryDescription queryDescription = new QueryDescription();

            QueryDescription.PartDescription partDescription = null;
            var queries = new List<string>();
            QueryParts firstPart = null;
            foreach (var query in rowMapper.QueryTemplates)
            {
                // When the mapping has root sources, the first template stays firstPart for the
                // whole loop and collects all trigger parameters; otherwise each template is its
                // own firstPart.
                if (_mapping.RootSources.Count > 0)
                {
                    if (firstPart == null)
                    {
                        firstPart = query;
                    }
                }
                else
                {
                    firstPart = query;
                }

                // Time filters and validity checks are added only for groups without a parent
                // table; numbering continues from the parameters firstPart already holds.
                if (query.Group.ParentTable == null)
                {
                    int paramCount = firstPart.Parameters.Count;
                    AppendTriggers(query, ref paramCount, firstPart);
                }
                AppendGroupPart(query);
                AppendOrderPart(query);
                QueryDescription.PartDescription part = null;
                // The stored part for this group is the last entry whose GroupId equals the
                // group's root table path; it stays null when none matches.
                foreach (var desc in parts)
                {
                    if (desc.GroupId.Equals(query.Group.RootTablePath))
                    {
                        part = desc;
                    }
                }
                // Insert-select and union-record mappings share one PartDescription, created from
                // the first group and its stored settings. Each group's SQL is collected in
                // queries for combining below.
                if (_document.IsInsertSelectQuery || _mapping.IsUnionRecord())
                {
                    if (partDescription == null)
                    {
                        partDescription = new QueryDescription.PartDescription(query.Group.RootTablePath);
                        if (part != null)
                        {
                            partDescription.IsUseTop = part.IsUseTop;
                            partDescription.Top = part.Top;
                            partDescription.IsCustom = part.IsCustom;
                        }

                        partDescription.Tables = query.Group.Tables.Select(t => t.AliasOrName).ToArray();
                        queryDescription.PartDescriptions.Add(partDescription);
                    }
                    queries.Add(GetResultQuery(query, part, _mapping));
                }
                else
                {
                    partDescription = new QueryDescription.PartDescription(query.Group.RootTablePath);
                    if (part != null)
                    {
                        partDescription.IsUseTop = part.IsUseTop;
                        partDescription.Top = part.Top;
                        partDescription.IsCustom = part.IsCustom;
                        partDescription.Comments = part.Comments;
                    }

                    // A custom part keeps its stored QueryStr instead of generated SQL, but only
                    // when a matching stored part exists.
                    if (partDescription.IsCustom && part != null)
                    {
                        partDescription.QueryStr = part.QueryStr;
                    }
                    else
                    {
                        partDescription.QueryStr = GetResultQuery(query, part, _mapping);
                    }
                    partDescription.Tables = query.Group.Tables.Select(t => t.AliasOrName).ToArray();
                    queryDescription.PartDescriptions.Add(partDescription);
                }
            }

            var baseConnection = _mapping.GetBaseConnection();

            // Groups are joined with UNION ALL, or with UNION when the mapping is Distinct, which
            // drops duplicate rows across groups as well.
            string unionKind = "UNION ALL \n";
            if (_mapping.Distinct)
            {
                unionKind = "UNION \n";
            }
            var intermediateQuery = string.Join(unionKind, queries.ToArray());

            // Insert-select path: the combined SELECT is written into the storage table named
            // after documentName. On SQL Server that name gets the temp-table prefix when
            // storeRecord is false.
            if (queries.Count > 0 && baseConnection != null && IsDirectQuery() && partDescription != null)
            {
                var connectionInformation = baseConnection.Connection;
                string dbmsName = connectionInformation.DatabaseTypeName;
                ExternalQueryTemplate queryTemplate = DBManager.GetQueryTemplate(dbmsName);

                string dataStorageName = documentName;
                if (connectionInformation.DatabaseType == EDatabaseType.MS_SQL_Server)
                {
                    if (!storeRecord)
                    {
                        dataStorageName = DBConstants.MsSqlLocalTempTablePrefix + dataStorageName;
                    }
                }

                string dataStorageFormated = queryTemplate.GetFormattedTableName(new ExternalQueryTemplateValue(string.Empty, dataStorageName, string.Empty, connectionInformation));

                // Target columns are the first table group's select-list items whose IdealItem is
                // an IDBName, in list order. __BatchId and __IsValidValue are appended after them,
                // so each SELECT is expected to end with those two columns.
                var selectList
                    = rowMapper.TableGroups[0].SelectListFields.FindAll(item => item.IdealItem is IDBName).ToList().Select(field => field.IdealItem).ToList();

                Func<List<IDBField>, List<string>> fieldList = selectListFields => selectListFields.Select<IDBField, string>(field => queryTemplate.GetFormattedTableName(new ExternalQueryTemplateValue(string.Empty, field.DBName, string.Empty, connectionInformation))).ToList();

                var columns = fieldList(selectList);

                columns.Add(queryTemplate.GetFormattedTableName(new ExternalQueryTemplateValue(string.Empty, "__BatchId", string.Empty, connectionInformation)));
                columns.Add(queryTemplate.GetFormattedTableName(new ExternalQueryTemplateValue(string.Empty, "__IsValidValue", string.Empty, connectionInformation)));

                if (withInsert)
                {
                    var allColumns = string.Join(", ", columns);

                    if (queries.Count > 1)
                    {
                        // Several groups are wrapped as a derived table aliased u; Oracle does not
                        // accept AS before a table alias, so it gets the bare alias.
                        var external = (connectionInformation.DatabaseType == EDatabaseType.Oracle) ? "u" : "as u";
                        var query = string.Format("insert into {0} ({1}) \nselect * from ({2}) {3}", dataStorageFormated, allColumns, intermediateQuery, external);
                        partDescription.QueryStr = query;
                    }
                    else if (queries.Count == 1)
                    {
                        // One group gives "insert into T (cols) \n<query>" with no wrapping.
                        partDescription.QueryStr = string.Format("insert into {0} ({2}) \n{1}", dataStorageFormated, queries[0], allColumns);
                    }
                }
                else
                {
                    // With withInsert false, only the SELECT text is stored: the union for several
                    // groups, or the single query.
                    if (queries.Count > 1)
                    {
                        partDescription.QueryStr = intermediateQuery;
                    }
                    else if (queries.Count == 1)
                    {
                        partDescription.QueryStr = string.Format("{0}", queries[0]);
                    }
                }
            }
            else if (queries.Count > 0 && _mapping.IsUnionRecord())
            {
                if (partDescription != null)
                {
                    partDescription.QueryStr = intermediateQuery;
                }
            }
            return queryDescription;
        }

        /// <summary>
        /// Adds the root table's time filter and the row-validity checks to one group's query. The
        /// time filter's parameters go into firstPart, and paramCount advances past them.
        /// </summary>
        private void AppendTriggers(QueryParts queryParts, ref int paramCount, QueryParts firstPart)
        {
            ConnectionInformation connection = queryParts.Group.NamedConnectionInfo.Connection;
            string dbmsName = connection.DatabaseTypeName;

            ExternalQueryTemplate externalQueryTemplateLoader = DBManager.GetQueryTemplate(dbmsName);

            bool wasTimeFilter = false;
            if (queryParts.Group.RootTable.TimeFilter != null)
            {
                var timeFilter = queryParts.Group.RootTable.TimeFilter;
                QueryConditionBuilder builder = GetQueryConditionBuilder(connection);

                builder.Index = paramCount;
                string conditionPart = builder.GetCondition(timeFilter);

                if (!string.IsNullOrEmpty(conditionPart))
                {
                    wasTimeFilter = true;

                    StringBuilder part;
                    // An aggregate time filter goes to HAVING; otherwise it goes to WHERE.
                    if (IsAggregativeStatement(externalQueryTemplateLoader, timeFilter))
                    {
                        part = queryParts.HavingPart;
                    }
                    else
                    {
                        part = queryParts.WherePart;
                    }

                    // Existing conditions are wrapped in parentheses before the new ones are
                    // ANDed, so an earlier OR cannot absorb them.
                    if (part.Length != 0)
                    {
                        part.Insert(0, "(");
                        part.Append(")");
                        part.Append(" AND ");
                    }

                    var innerList = new List<string>();
                    // With any non-inner join, a validity column may be NULL for rows where the
                    // join found no match, so those rows are also accepted through "OR ... IS
                    // NULL".
                    var anyOuterJoins = queryParts.Group.Tables.Any((c => (EJoinType)c.JoiningType != EJoinType.Inner));

                    foreach (DBMappingSourceBase table in queryParts.Group.Tables)
                    {
                        // Each light-record or metric source adds a check that its __IsValidValue
                        // column is non-zero.
                        if (table.SourceDocument.Document is LightRecordDocument || table.SourceDocument.Document is Metric)
                        {
                            var aliasName = GetAliasName(table.AliasOrName);
                            var externalQueryTemplateValue = new ExternalQueryTemplateValue("__IsValidValue", "", aliasName, connection);
                            var validValueColumn = externalQueryTemplateLoader.GetFormattedFieldName(externalQueryTemplateValue);
                            var includedConditionPart = string.Format(anyOuterJoins ? "({0}<>0 OR {0} IS NULL)" : "({0}<>0)", validValueColumn);

                            innerList.Add(includedConditionPart);
                        }
                    }

                    if (innerList.Count > 0)
                    {
                        // Example: WHERE holds "x=1", the filter renders T, and one metric source
                        // a1 is inner-joined. WHERE becomes "(x=1) AND (T) AND (V<>0)", where V is
                        // a1's formatted __IsValidValue column. For an aggregate filter these
                        // checks go to HAVING with it.
                        conditionPart = "(" + conditionPart + ") AND " + string.Join(" AND ", innerList);
                    }
                    part.Append(conditionPart);
                }

                firstPart.Parameters.AddRange(GetTriggerParameter(connection, ref paramCount, queryParts.Group.RootTable.TimeFilter));
            }

            // With no time filter, or one that renders empty, the validity checks still go to
            // WHERE alone.
            if(!wasTimeFilter)
            {
                var innerList = new List<string>();
                var anyOuterJoins = queryParts.Group.Tables.Any(c => (EJoinType)c.JoiningType != EJoinType.Inner);
                foreach (DBMappingSourceBase table in queryParts.Group.Tables)
                {
                    if (table.SourceDocument.Document is LightRecordDocument || table.SourceDocument.Document is Metric)
                    {
                        var aliasName = GetAliasName(table.AliasOrName);
                        var externalQueryTemplateValue = new ExternalQueryTemplateValue("__IsValidValue", "", aliasName, connection);
                        var validValueColumn = externalQueryTemplateLoader.GetFormattedFieldName(externalQueryTemplateValue);
                        var includedConditionPart = string.Format(anyOuterJoins ? "({0}<>0 OR {0} IS NULL)" : "({0}<>0)", validValueColumn);

                        innerList.Add(includedConditionPart);
                    }
                }
                if (innerList.Count > 0)
                {
                    var part= queryParts.WherePart;
                    if (part.Length != 0)
                    {
                        part.Insert(0, "(");
                        part.Append(")");
                        part.Append(" AND ");
                    }
                    part.Append(string.Join(" AND ", innerList));
                }
            }
        }

        /// <summary>
        /// Writes GROUP BY only when the query has an aggregate and something non-aggregated is
        /// selected. Grouping expressions are written with constants inline, as
        /// AddDerivedFieldRepresentation writes them in the select list, so the grouped text
        /// matches the selected text. Identical strings are listed once.
        /// </summary>
        private void AppendGroupPart(QueryParts queryPart)
        {
            if (queryPart.HasAggregateFunction && (queryPart.AllFieldPaths.Count > 0 || queryPart.NonAggregativeStatementPaths.Count > 0))
            {
                List<string> groupExpressions = new List<string>();
                var connection = queryPart.Group.NamedConnectionInfo.Connection;
                string databaseTypeName = connection.DatabaseTypeName;
                foreach (var key in queryPart.NonAggregativeStatementPaths)
                {
                    DerivedField derivedField = _mapping.FindField(key).Item1 as DerivedField;
                    EFunctionType functionType = EFunctionType.Standard;
                    if (Transformations.ContainsKey(key))
                    {
                        derivedField = Transformations[key].First;
                        functionType = Transformations[key].Second;
                    }
                    // A non-aggregated derived statement is grouped only if it is not an internal
                    // calculation and its function type is Standard.
                    if (derivedField != null && !derivedField.InternalCalculation && functionType == EFunctionType.Standard)
                    {
                        var statement = derivedField.TransformationExpression;

                        StatementVisitor visitor = new StatementVisitor();

                        // The visitor counts field operands and SQL functions that take arguments.
                        // A count of zero means the expression is built from constants only, which
                        // would not split groups, so it is left out.
                        var onlyConstant = 0;
                        visitor.EventOperandAction = (op)=>{onlyConstant++;};
                        visitor.SqlFunctionAction = (SQLFunctionOperand operand) => { if (operand.Arguments.Count > 0) {onlyConstant++;} };
                        visitor.Visit(statement);

                        if (onlyConstant > 0)
                        {
                            QueryConditionBuilder builder = GetQueryConditionBuilder(connection);
                            builder.ConvertConstantsToParameters = false;
                            var condition = builder.GetCondition(statement);
                            if (!groupExpressions.Contains(condition))
                            {
                                groupExpressions.Add(condition);
                            }
                        }
                    }
                }

                // A selected field is grouped by its qualified column, or, for a derived field, by
                // its rendered expression.
                foreach (FieldKey fieldPath in queryPart.AllFieldPaths)
                {
                    var tuple = _mapping.FindField(fieldPath);
                    var item = tuple.Item1;
                    var tableElementList = tuple.Item2;
                    var dBMappingSourceBase = tuple.Item3;
                    var externalQueryTemplateValue = new ExternalQueryTemplateValue(item.DBName, tableElementList.DBName, GetAliasName(dBMappingSourceBase.AliasOrName), connection);
                    string groupExpression = DBManager.GetQueryTemplate(databaseTypeName).GetFormattedFieldName(externalQueryTemplateValue);

                    DerivedField derivedField = item as DerivedField;

                    if(derivedField != null)
                    {
                        QueryConditionBuilder builder = GetQueryConditionBuilder(connection);
                        builder.ConvertConstantsToParameters = false;
                        groupExpression = builder.GetCondition(derivedField.TransformationExpression);
                    }

                    if (!groupExpressions.Contains(groupExpression))
                    {
                        groupExpressions.Add(groupExpression);
                    }
                }

                if (groupExpressions.Count > 0)
                {
                    queryPart.GroupPart.Append("GROUP BY ");
                    queryPart.GroupPart.Append(string.Join(", ", groupExpressions));
                }
            }
        }

        /// <summary>
        /// Builds ORDER BY from each source's order-by fields, table by table and in FieldIndex
        /// order within a table. An expression that appears twice is written once, with the first
        /// direction given. Fields found neither among the table's fields nor among its derived
        /// fields are skipped.
        /// </summary>
        private void AppendOrderPart(QueryParts parts)
        {
            bool isFirst = true;
            StringBuilder builder = new StringBuilder();
            HashSet<string> hash = new HashSet<string>();
            foreach (var table in parts.Group.Tables)
            {
                var connection = table.GetDataSource().Connection;
                foreach (var orderByField in table.OrderByFields.OrderBy(f => f.FieldIndex))
                {
                    var tableElementList = table.SourceDocument.Document as IDBTable;

                    IDBField iDBField = tableElementList.Fields.ToList().Find(dbField => dbField.Id.Equals(orderByField.FieldId));

                    if (iDBField != null)
                    {
                        ExternalQueryTemplate queryTemplateValue = DBManager.GetQueryTemplate(connection.DatabaseTypeName);
                        string fieldName = queryTemplateValue.GetFormattedFieldName(new ExternalQueryTemplateValue(iDBField.DBName, tableElementList.DBName, GetAliasName(table.AliasOrName), connection));
                        if (!hash.Contains(fieldName))
                        {
                            hash.Add(fieldName);
                            if (isFirst)
                            {
                                isFirst = false;
                            }
                            else
                            {
                                builder.Append(", ");
                            }
                            builder.Append(fieldName + " " + orderByField.QueryOrderType);
                        }
                    }
                    else if (table.DerivedFields.Contains(orderByField.FieldId))
                    {
                        var tableElement = table.DerivedFields[orderByField.FieldId];
                        var derivedField = tableElement.TransformationExpression;
                        var queryConditionBuilder = GetQueryConditionBuilder(connection);
                        queryConditionBuilder.ConvertConstantsToParameters = false;
                        var condition = queryConditionBuilder.GetCondition(derivedField);
                        if (!hash.Contains(condition))
                        {
                            hash.Add(condition);
                            if (isFirst)
                            {
                                isFirst = false;
                            }
                            else
                            {
                                builder.Append(", ");
                            }
                            builder.Append(condition + " " + orderByField.QueryOrderType);
                        }
                    }
                }
            }
            if (builder.Length > 0)
            {
                // Output looks like "ORDER BY a0.x ASC, a1.y DESC \n", with column formatting and
                // direction text taken from the template and the order-by field.
                parts.OrderPart.AppendFormat("ORDER BY {0} \n", builder);
            }
        }

        /// <summary>
        /// Returns a derived field's expression, or null for a plain field; IsAggregativeStatement
        /// treats that null as not aggregative.
        /// </summary>
        private BaseStatement GetTableFieldStatement(string table, string fieldName)
        {
            Tuple<IDBField, IDBTable, DBMappingSourceBase> result = _mapping.FindField(table, fieldName);

            DerivedField derivedField = result.Item1 as DerivedField;
            if (derivedField != null)
            {
                return derivedField.TransformationExpression;
            }
            return null;
        }

        /// <summary>
        /// Parameters of a time filter, numbered from startIndex, which is advanced past them. A
        /// null filter yields an empty list and leaves startIndex unchanged.
        /// </summary>
        public List<ParameterContainer> GetTriggerParameter(ConnectionInformation information, ref int startIndex, BaseStatement timeFilter)
        {
            if (timeFilter != null)
            {
                var param = GetQueryConditionBuilder(information).GetConditionParameters(timeFilter, ref startIndex);
                return QueryUtils.ConvertParamToContainer(param);
            }
            return new List<ParameterContainer>();
        }

        /// <summary>
        /// The statement's parameters; none when its constants are written as literals (a derived
        /// field's expression).
        /// </summary>
        public List<ParameterContainer> GetTriggerParameter(ConnectionInformation information, ref int startIndex, BaseStatement statement, bool constantsAsLiterals)
        {
            // In the literal case startIndex is not advanced, because no parameters are produced.
            return constantsAsLiterals ? new List<ParameterContainer>() : GetTriggerParameter(information, ref startIndex, statement);
        }

        /// <summary>
        /// Makes a custom parameter for each field operand in the root table's join condition; a
        /// field referenced twice is added twice.
        /// </summary>
        public List<CustomQueryParameter> GetExternalQueryParameters(TableGroup tableGroup)
        {
            List<CustomQueryParameter> externalQueryParameters = new List<CustomQueryParameter>();
            var visitor = new StatementVisitor();
            visitor.EventOperandAction = (eventFieldOperand) =>
            {
                var mappingField = _mapping.FindField(eventFieldOperand.TableAlias, eventFieldOperand.FieldId);
                if (mappingField != null)
                {
                    externalQueryParameters.Add(new CustomQueryParameter(mappingField.Item2, mappingField.Item1));
                }
            };

            visitor.Visit(tableGroup.RootTable.JoinCondition);

            return externalQueryParameters;
        }


        /// <summary>
        /// The date bounds and mapping parameters come first. A group with a parent table also gets
        /// its join-condition fields as external parameters.
        /// </summary>
        public List<CustomQueryParameter> GetCustomQueryParameters(TableGroup tableGroup)
        {
            var result = new List<CustomQueryParameter>();
            foreach (var parameter in GetCustomQueryParameters())
            {
                result.Add(parameter);
            }
            if (tableGroup != null && tableGroup.ParentTable!= null)
            {
                result.AddRange(GetExternalQueryParameters(tableGroup));
            }
            return result;
        }

        /// <summary>
        /// Always ToDate, then FromDate, then one named parameter per entry in _parameters, in that
        /// order.
        /// </summary>
        protected IEnumerable<CustomQueryParameter> GetCustomQueryParameters()
        {
            List<CustomQueryParameter> customQueryParameters = new List<CustomQueryParameter>();
            customQueryParameters.Add(new CustomQueryParameter(ECustomQueryParameter.ToDate));
            customQueryParameters.Add(new CustomQueryParameter(ECustomQueryParameter.FromDate));
            foreach (var item in _parameters)
            {
                customQueryParameters.Add(new CustomQueryParameter(ECustomQueryParameter.Parameter, new DocumentReference<Parameter>(item), CustomQueryParameter.GetName(item.Name)));
            }
            return customQueryParameters;
        }
       
        /// <summary>
        /// Returns the document's IsInsertSelectQuery flag; CreateQueries uses it to decide whether
        /// to build the insert-into-storage statement.
        /// </summary>
        public bool IsDirectQuery()
        {
            return _document.IsInsertSelectQuery;
        }
    }
}
