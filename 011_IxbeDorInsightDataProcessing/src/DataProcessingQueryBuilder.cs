/*
 * Turns project metadata into SQL insert and select trees and parameterised query text. It does
 * little itself: each public entry point hands off to a specific builder (metric pool, process
 * metric, metric readers, standard on-demand, on-demand record source) and sometimes adds key
 * columns or drill-downs first. Reader queries may be built twice: a first pass is scanned by the
 * nested table counter, and the translation tables it finds referenced exactly once pick which
 * translation builders the second pass receives. The counter works on the query tree and holds no
 * state between calls.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using ExternalKPI = IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalKPI;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    public static class DataProcessingQueryBuilder
    {
        /// <summary>
        /// Only the project, pool, interval and on-demand tables reach the pool builder; the insert
        /// comes from its data-load path.
        /// </summary>
        public static SqlInsert BuildMetricPoolInsert(
            Project project,
            MetricPool metricPool,
            DateTimeInterval interval,
            EDatabaseType deployDatabaseType = EDatabaseType.Unknown_Database,
            ConfigurationSettings configuration = null,
            DateTimeOffset? currentTime = null,
            IOnDemandTables onDemandTables = null)
        {
            var source = new MetricPoolQueryBuilder(project);

            return source.GetDataLoadInsert(metricPool, interval, onDemandTables);
        }

        public static SqlSelect BuildMetricPoolSelect(
            Project project,
            MetricPool metricPool,
            DateTimeInterval interval,
            EDatabaseType deployDatabaseType = EDatabaseType.Unknown_Database,
            ConfigurationSettings configuration = null,
            DateTimeOffset? currentTime = null,
            IOnDemandTables onDemandTables = null)
        {
            var source = new MetricPoolQueryBuilder(project);

            // The select is the insert's From clause, so this gives the pool's source query; the
            // cast yields null if that clause is some other SQL node.
            return source.GetDataLoadInsert(metricPool, interval, onDemandTables).From as SqlSelect;
        }

        public static SqlInsert BuildPreaggregatedInsert(MetricPool metricPool, MpatItem mpat, DateTimeInterval interval)
        {
            return MetricPoolQueryBuilder.BuildPreagregateTable(metricPool, mpat, interval);
        }

        public static SqlInsert BuildGranulationInsert(MetricPool metricPool, ETimeInterval scale, DateTimeInterval interval)
        {
            return MetricPoolQueryBuilder.GetGranulationInsert(metricPool, scale, interval);
        }

        public static SqlInsert BuildProcessMetricInsert(
            Project project,
            ProcessMetric metric,
            DateTimeInterval interval,
            EDatabaseType? databaseType = null)
        {
            if (project is null) throw new ArgumentNullException(nameof(project));
            if (metric is null) throw new ArgumentNullException(nameof(metric));
            if (interval is null) throw new ArgumentNullException(nameof(interval));

            // Each metric dimension becomes a scope drill-down, and a day-level time drill-down is
            // added last, so the select is grouped per dimension combination per day.
            var @params = new List<ColumnDrillDown>(metric.Dimensions.Select(item => new ColumnScopeDrillDown(item.Id)));
            @params.Add(new ColumnTimeDrillDown(DrillDownKey.Days));

            var parameters = new ReaderParameters(project.SourceId) { TimeInterval = interval };
            var builder = new ProcessMetricQueryBuilder(project);
            var select = builder.BuildSelect(metric, @params, parameters);

            // The insert key lists the dimension DB names in metric order, then the time dimension
            // id; for dimensions A and B the key is [A, B, time dimension id].
            var pk = metric.Dimensions.Select(item => item.DBName).Append(metric.TimeDimensionId);

            return new SqlInsert(metric.DBName, select, pk.ToArray());
        }

        /// <summary>
        /// Builds the metric reader queries, and builds them a second time when some translation
        /// tables turn out to be used only once. The log receives only the entries of the factory
        /// whose result is returned.
        /// </summary>
        internal static MetricQueries BuildReadersQuery(Project project, ReaderParameters parameters, LogWriter log)
        {
            var factory = new MetricReadersQueryBuilder(project, parameters);
            var querySource = factory.Build();

            if (querySource.TranslationTableResults.Any())
            {
                // Find out which tables was used
                var tableUsages = TableReferencesFinder.Find(querySource.Query.Select);

                // GetValueOrDefault gives 0 for tables the query never names, so only translations
                // whose table occurs exactly once are chosen; a count of 0 or 2 or more drops the
                // key.
                var builders = querySource.TranslationTableResults
                    .Where(item => tableUsages.GetValueOrDefault(item.Value.Table.Name) == 1)
                    .Select(item => item.Key)
                    .ToHashSet();

                // When no translation qualifies, the rebuild is skipped and the first build is
                // returned unchanged.
                if (builders.Any())
                {
                    var factory2 = new MetricReadersQueryBuilder(project, parameters, builders);
                    var querySource2 = factory2.Build();

                    log?.Append(factory2.Log);

                    return querySource2;
                }
            }

            log?.Append(factory.Log);
            return querySource;
        }

        public static string GenerateStandardMetricQuery(Project project, Guid metricId, string locale, ExternalKPI.QueryDefinition queryDefinition)
        {
            var factory = new StandardOnDemandMetricQueryBuilder(project);

            var query = factory.GetParamQuery(metricId, locale, queryDefinition);

            return query;
        }

        public static string ReplaceQueryParameters(
            Project project,
            string select,
            Guid metricId,
            DateTimeInterval interval = null,
            IDictionary<string, IList<object>> filters = null,
            IDictionary<Guid, object> parametersValues = null,
            ConnectionInformation currentDeploy = null)
        {
            var factory = new StandardOnDemandMetricQueryBuilder(project);

            return factory.ReplaceQueryParameters(select, metricId, interval, filters, parametersValues, currentDeploy);
        }

        /// <summary>
        /// Uses the first root source of the record's mapping, so a mapping with no root sources
        /// throws from First.
        /// </summary>
        public static SqlSelect BuildRecordSelect(Project project, IDBMappingDocument record)
        {
            if (project is null) throw new ArgumentNullException(nameof(project));
            if (record is null) throw new ArgumentNullException(nameof(record));

            var parameters = new ReaderParameters(project.SourceId);
            var source = OnDemandQuerySource.Create(record, record.DBMapping.RootSources.First(), project, parameters);
            var select = source.Select;
            var dimensions = record.Items.Select(item => {
                // Items the source cannot resolve still get a column: a null constant of the
                // item's database type, so the column count and order always match record.Items.
                return source.GetDimension(item.Id) ?? TypedExpression.Typed(new SqlConstant(item.Type.ToDbType(), null), item.MetaType(true));
            });

            // Columns are appended to the source's own select, which is returned rather than
            // copied.
            select.AddColumns(dimensions.Select(item => item.Expression));

            return select;
        }

        #region Table references finder

        /// <summary>
        /// Visits a SQL tree and groups the FROM and JOIN sources that are plain tables by table
        /// name. Subqueries and other source kinds are not counted themselves, though the base
        /// visitor still walks into them.
        /// </summary>
        private sealed class TableReferencesFinder : SqlLayerVisitor<IDictionary<string, HashSet<ISqlCode>>>
        {
            public static IDictionary<string, int> Find(ISqlCode query)
            {
                if (query is null) throw new ArgumentNullException(nameof(query));

                var result = new Dictionary<string, HashSet<ISqlCode>>();
                var visitor = new TableReferencesFinder();

                visitor.Visit(query, result);

                // The result maps each table name to the number of distinct source nodes in its
                // set. A node reached more than once counts once, so the value is the number of
                // places the table is used.
                return result.ToDictionary(item => item.Key, item => item.Value.Count);
            }

            /// <summary>
            /// Each hook records its source before calling the base visit, so nested selects and
            /// joins are still walked.
            /// </summary>
            protected override IDictionary<string, HashSet<ISqlCode>> OnJoinVisited(SqlJoin join, IDictionary<string, HashSet<ISqlCode>> context)
            {
                SourceVisited(join.Source, context);

                return base.OnJoinVisited(join, context);
            }

            protected override IDictionary<string, HashSet<ISqlCode>> OnSelectVisited(SqlSelect value, IDictionary<string, HashSet<ISqlCode>> context)
            {
                SourceVisited(value.From, context);

                return base.OnSelectVisited(value, context);
            }

            private void SourceVisited(ISqlCode code, IDictionary<string, HashSet<ISqlCode>> context)
            {
                if (code is SqlTable table)
                {
                    // GetOrAdd creates the set the first time a table name appears; later tables
                    // with the same name add to that set.
                    context.GetOrAdd(table.Name, () => new HashSet<ISqlCode>()).Add(code);
                }
            }
        }

        #endregion
    }
}
