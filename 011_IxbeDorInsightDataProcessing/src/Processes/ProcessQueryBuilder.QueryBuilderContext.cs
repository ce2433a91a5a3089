/*
 * Holds the working state for assembling one process query, plus a wrapper that turns a finished
 * select into a subquery addressed by alias. The context resolves the process, its metadata,
 * graph, locale map and filter parameters once in its constructor. It then collects columns,
 * joins, translations, a where expression and extra queries as builder code calls it. SubQuery
 * builds its select once and exposes two lookups keyed by alias prefix, one of aliased columns and
 * one of column indexes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataProcessing.Expressions;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using JetBrains.Annotations;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    internal sealed partial class ProcessQueryBuilder
    {
        private sealed class QueryBuilderContext
        {
            public QueryBuilderContext([NotNull] Project project, [NotNull] ProcessReaderParameters parameters, ProcessItemKind itemKind, [NotNull] ProcessQueryTables tables)
            {
                if(project == null) {
                    throw new ArgumentNullException(nameof(project));
                }
                if(parameters == null) {
                    throw new ArgumentNullException(nameof(parameters));
                }
                if(tables == null) {
                    throw new ArgumentNullException(nameof(tables));
                }
                Project = project;
                Parameters = parameters;
                ItemKind = itemKind;
                Tables = tables;

                // Everything below reads from the process found by parameters.ObjectId. Metadata
                // must be set before the table contexts and the Dimensions-sized lists, since
                // those read Metadata.
                Process process = Project.Processes[parameters.ObjectId];
                Metadata = MetadataService.GetProcess(process);
                Graph = ProcessGraph.Create(process);
                Localization = Project.LocalizationTables.GetTranslationMap(Parameters.Locale);
                ExpressionCalculatorParameters = ProcessExtensions.GetObjectExpressionCalculatorParameters(Parameters, Project);
                AllParameters = GetProcessFilters(Parameters, true);
                // Aggregate with no seed throws InvalidOperationException on an empty sequence, so
                // GetProcessFilters must return at least one entry. Otherwise the first entry's
                // user filters are folded through Intersect with each following one.
                AllUserFilters = AllParameters.Select(item => item.UserFilters).Aggregate((acc, item) => acc.Intersect(item));
                // HasSteps is false only for ProcessItemKind.Instances; every other kind works
                // with steps.
                HasSteps = itemKind != ProcessItemKind.Instances;
                Instances = CreateInstancesContext();
                Steps = CreateStepsContext();
                // Dimensions.Count only sets the initial capacity; the lists and the dictionary
                // still grow as columns, joins and translations are added.
                Columns = new List<ExpressionIndex>(Dimensions.Count);
                Joins = new List<SqlJoin>(Dimensions.Count);
                Translations = new OrderedDictionary<string, ITypedExpression<ISqlExpression>>(Dimensions.Count);
                Where = new SqlMathExpression();
                Queries = new List<IQueryResult<ISqlQuery>>();
            }

            public Project Project { get; }
            public ProcessReaderParameters Parameters { get; }
            public ProcessItemKind ItemKind { get; }
            public ProcessQueryTables Tables { get; }
            public EDatabaseType DatabaseType => Parameters.SourceId.DeployDatabaseType;
            public ProcessObjectMetadata Metadata { get; }
            public ProcessGraph Graph { get; }
            /// <summary>
            /// Translation map for Parameters.Locale, loaded once in the constructor and used only
            /// through Localize.
            /// </summary>
            private ReadOnlyDictionary<string, string> Localization { get; }
            public ObjectExpressionContextualVisitor<Optional<object>>.Parameters ExpressionCalculatorParameters { get; }
            public IReadOnlyCollection<ProcessReaderParameters> AllParameters { get; }
            public UserFilterValues AllUserFilters { get; }
            public DimensionMetadataCollection Dimensions => Metadata.Dimensions;
            public bool HasSteps { get; }
            public ProcessInstancesTable Instances { get; }
            public ProcessStepsTable Steps { get; }
            public IList<ExpressionIndex> Columns { get; }
            public IList<SqlJoin> Joins { get; }
            public IDictionary<string, ITypedExpression<ISqlExpression>> Translations { get; }
            public SqlMathExpression Where { get; }
            public IList<IQueryResult<ISqlQuery>> Queries { get; }

            /// <summary>
            /// Translates value with the map for Parameters.Locale; the result may be null.
            /// </summary>
            [CanBeNull]
            public string Localize(string value)
                => LocalizationTables.Translate(value, Localization);

            /// <summary>
            /// Appends the expression as a new select column whose index is its position in
            /// Columns: with two columns present, the new one gets index 2. Because Insert always
            /// targets Count, indexes stay equal to list positions as long as Columns is changed
            /// only here.
            /// </summary>
            public ExpressionIndex AddColumn([NotNull] ITypedExpression<ISqlExpression> value)
            {
                if(value == null) {
                    throw new ArgumentNullException(nameof(value));
                }
                int index = Columns.Count;
                var item = new ExpressionIndex(value, index);
                Columns.Insert(index, item);
                return item;
            }

            /// <summary>
            /// Records a translation expression under key and appends the joins it needs. An empty
            /// joins sequence throws ArgumentException, which is detected by Joins.Count not
            /// growing past its starting count.
            /// </summary>
            public void AddTranslation([NotNull] string key, [NotNull] ITypedExpression<ISqlExpression> value, [NotNull] IEnumerable<SqlJoin> joins)
            {
                if(value == null) {
                    throw new ArgumentNullException(nameof(value));
                }
                if(joins == null) {
                    throw new ArgumentNullException(nameof(joins));
                }
                Translations.Add(key, value);
                int start = Joins.Count;
                Joins.AddRange(joins);
                if(Joins.Count <= start) {
                    throw new ArgumentException("There are no joins in AddTranslation(…).", nameof(joins));
                }
            }

            /// <summary>
            /// Each call builds a new instances table from Tables; the constructor keeps the first
            /// one in Instances.
            /// </summary>
            public ProcessInstancesTable CreateInstancesContext()
                => new ProcessInstancesTable(Tables.CreateInstancesTable(), Metadata);

            public ProcessStepsTable CreateStepsContext()
                => new ProcessStepsTable(Tables.CreateStepsTable(), Metadata);
        }

        private sealed partial class SubQuery
        {
            /// <summary>
            /// Builds the select once and derives both alias lookups from the same builder. Every
            /// item's expression must implement ISqlCode or the cast throws. Items with a null or
            /// empty AliasPrefix are left out, and when several share a prefix only the first is
            /// kept, so each prefix maps to one entry.
            /// </summary>
            [NotNull]
            public static SubQuery Create([NotNull] SqlSelectBuilder builder)
            {
                if(builder == null) {
                    throw new ArgumentNullException(nameof(builder));
                }

                var sqlQuery = builder.ToSqlSelect();
                var columns = ((IEnumerable<ITypedExpression<ISqlExpression>>)builder.Items)
                    .Select(item => new {item, ((ISqlCode)item.Expression).AliasPrefix})
                    .Where(a => !string.IsNullOrEmpty(a.AliasPrefix))
                    .Select(a => new {a.item, a.AliasPrefix, column = TypedExpression.Alias(a.item, sqlQuery)})
                    .GroupBy(a => a.AliasPrefix)
                    .Select(group => Pair.Create(group.Key, group.Select(a => a.column).First()))
                    ;
                var indexes = builder.CreateIndexes()
                    .Select(item => new {item, ((ISqlCode)item.Expression).AliasPrefix})
                    .Where(a => !string.IsNullOrEmpty(a.AliasPrefix))
                    .GroupBy(a => a.AliasPrefix, a => a.item)
                    .Select(group => Pair.Create(group.Key, group.First()))
                    ;
                return new SubQuery(sqlQuery, columns, indexes);
            }

            [NotNull]
            public SqlSelect Source { get; }

            [NotNull]
            private ReadOnlyDictionary<string, ITypedExpression<ISqlExpression>> Columns { get; }

            [NotNull]
            private ReadOnlyDictionary<string, ExpressionIndex> Indexes { get; }

            /// <summary>
            /// Null or empty aliases return null without a lookup; unknown aliases also yield null.
            /// </summary>
            [CanBeNull]
            public ITypedExpression<ISqlExpression> GetColumn([CanBeNull] string columnAlias)
            {
                if(string.IsNullOrEmpty(columnAlias)) {
                    return null;
                }
                return Columns.GetValueOrDefault(columnAlias);
            }

            /// <summary>
            /// Maps each alias to its column and drops those with none. The null check runs at
            /// once, but the lookups are deferred until the result is enumerated.
            /// </summary>
            [NotNull]
            public IEnumerable<ITypedExpression<ISqlExpression>> GetColumns([NotNull] IEnumerable<string> columnAliases)
            {
                if(columnAliases == null) {
                    throw new ArgumentNullException(nameof(columnAliases));
                }
                return columnAliases
                    .Select(item => new {item, column = GetColumn(item)})
                    .Where(a => a.column != null)
                    .Select(a => a.column)
                    ;
            }

            [CanBeNull]
            public ExpressionIndex GetIndex([CanBeNull] string columnAlias)
            {
                if(string.IsNullOrEmpty(columnAlias)) {
                    return null;
                }
                return Indexes.GetValueOrDefault(columnAlias);
            }
        }

        private interface IDataBaseContext
        {
            [NotNull]
            SubQuery BuildPercentileIndexQuery([NotNull] TimeStatisticsParameters parameters);

            [NotNull]
            SqlSelectBuilder GetSourceBuilderFiltered([NotNull] TimeStatisticsParameters parameters, [NotNull] ISet<string> columnAliases);

            [NotNull]
            SqlMathExpression GetEmptyPathFilter([NotNull] ISqlOperand path);
        }
    }
}
