/*
 * Holds shared helpers and nested types used while building SQL for metric readers. The helpers
 * provide empty arrays, a comparer for drill-down key sequences, result types for some
 * calculations, a way to give a set of expressions one common type, and the rules for whether
 * every dimension value is shown. SingleQueryExternalQuerySource asks the builder for a single
 * query and then an optimized multi-query, and returns it with its connection. The other nested
 * types are small immutable holders for join results, translation queries, preaggregated tables
 * and drill-down tables. Only DrillDownTableKey defines value equality.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class MetricReadersQueryBuilder
    {
        /// <summary>
        /// Shared empty arrays; Array.Empty returns one cached instance per element type, so
        /// handing these out allocates nothing.
        /// </summary>
        private static readonly ColumnDrillDown[] EmptyDrillDowns = Array.Empty<ColumnDrillDown>();
        private static readonly DrillDownKey[] EmptyDrillDownKeys = Array.Empty<DrillDownKey>();

        /// <summary>
        /// Comparer for drill-down key sequences built with Comparers.Set; GetTypedExpressions
        /// deliberately uses a plain HashSet instead for its MetadataType set.
        /// </summary>
        private static EqualityComparer<IEnumerable<DrillDownKey>> DrilldownKeysComparer { get; } = Comparers.Set<DrillDownKey>();

        /// <summary>
        /// A zero-length order-by array kept as one shared instance.
        /// </summary>
        private static SqlOrderBy[] EmptyOrderBy { get; } = new SqlOrderBy[0];

        /// <summary>
        /// Moving average, history percent base and percentile rank results are all typed as
        /// nullable float.
        /// </summary>
        public static readonly MetadataType MovingAverageResultType = MetadataType.NullableFloat;
        public static readonly MetadataType HistoryPercentBaseResultType = MetadataType.NullableFloat;
        public static readonly MetadataType PercentileRankResultType = MetadataType.NullableFloat;

        /// <summary>
        /// Wraps TypedExpression.ShadowCopy on the result's typed expression and returns what it
        /// gives for the MetricResult's Result.
        /// </summary>
        internal static ITypedExpression<ISqlExpression> ShadowCopyResult(MetricResult result)
        {
            return TypedExpression.ShadowCopy(result.Result);
        }

        /// <summary>
        /// Removes repeated expressions, then gives the rest one shared MetadataType. With a single
        /// distinct type the expressions are returned unchanged. With several types,
        /// MetadataType.ResultOf picks the common type and each expression is wrapped with AsType.
        /// For example, one Int and one NullableFloat expression both become the type ResultOf
        /// gives for {Int, NullableFloat}.
        /// </summary>
        private static (IEnumerable<ISqlExpression> Expressions, MetadataType Type) GetTypedExpressions(IEnumerable<ITypedExpression<ISqlExpression>> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            var all = new List<ITypedExpression<ISqlExpression>>();
            var types = new HashSet<MetadataType>(); //not using IxbeDor.Insight.Common.Comparers.Set() intentionally, since MetadataType implements IEquatable<MetadataType>

            // Expressions are compared by their expression, so the same expression given twice is
            // counted once. Distinct keeps the first occurrence and the input order.
            foreach (ITypedExpression<ISqlExpression> expression in items.Distinct(TypedExpression.ByExpressionComparer<ISqlExpression>()))
            {
                all.Add(expression);
                types.Add(expression.Type);
            }

            switch (types.Count)
            {
                // Empty input has no type to return, so it fails here rather than yielding an
                // empty sequence.
                case 0: throw new ArgumentException("There are no expressions specified.", "items");
                // Only one type, so no conversion is needed; types.Single() cannot throw here.
                case 1: return (TypedExpression.Expressions(all), types.Single());
                default:
                    {
                        MetadataType type = MetadataType.ResultOf(types);
                        // Select is deferred, so the AsType wrapping runs each time the caller
                        // enumerates the returned sequence, over the captured list.
                        return (all.Select(item => TypedExpression.AsType(item, type)), type);
                    }
            }
        }

        /// <summary>
        /// The ShowAllDimensionValues parameter overrides the table: Yes and No force the answer,
        /// and Default uses the ShowAllValues setting of the project translation table with this
        /// id.
        /// </summary>
        private bool IsShowAllDimensionValues(ObjectId tableId)
        {
            switch (Parameters.ShowAllDimensionValues)
            {
                case ShowAllDimensionValues.Default:
                    return Project.TranslationTables[tableId].ShowAllValues;
                case ShowAllDimensionValues.Yes:
                    return true;
                case ShowAllDimensionValues.No:
                    return false;
                default:
                    throw UnknownShowAllDimensionValue(Parameters.ShowAllDimensionValues);
            }
        }

        /// <summary>
        /// Decides per column whether all dimension values are shown. Columns without a translation
        /// never are, and neither is the drill-down used as the drill-down filter.
        /// Translation-table columns follow the table rule. Swimlane-group and instance-filter
        /// columns only do when the parameter is explicitly Yes, so Default counts as No for them.
        /// Olap columns never do.
        /// </summary>
        private bool IsShowAllDimensionValues(ReaderColumn column)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            if (!QueryExtensions.HasTranslation(column))
                return false;

            ColumnScopeDrillDown filterDrillDown = QueryExtensions.DrillDownFilterDrillDown(Parameters);
            // ReferenceEquals matches only the very same instance as the filter drill-down, not an
            // equal one.
            if (ReferenceEquals(column, filterDrillDown))
                return false;

            // A source not listed below throws, so a new TranslationSource value must be handled
            // here.
            switch (column.Translation.Source)
            {
                case TranslationSource.TranslationTable:
                    return IsShowAllDimensionValues(column.Translation.ObjectId);
                case TranslationSource.SwimlaneGroups:
                case TranslationSource.InstanceFilter:
                    switch (Parameters.ShowAllDimensionValues)
                    {
                        case ShowAllDimensionValues.Yes:
                            return true;
                        case ShowAllDimensionValues.Default:
                        case ShowAllDimensionValues.No:
                            return false;
                        default:
                            throw UnknownShowAllDimensionValue(Parameters.ShowAllDimensionValues);
                    }
                case TranslationSource.Olap:
                    return false;
                default:
                    throw new InvalidOperationException(string.Format("Unsupported {0}: {1}.", nameof(TranslationSource), column.Translation.Source));
            }
        }

        /// <summary>
        /// Returns the exception instead of throwing it, so callers write "throw" at the call site
        /// and the compiler sees that the switch branch does not fall through.
        /// </summary>
        private static Exception UnknownShowAllDimensionValue(ShowAllDimensionValues value)
        {
            return new InvalidOperationException(string.Format("Unknown value in {0}: {1}.", nameof(ShowAllDimensionValues), value));
        }

        /// <summary>
        /// An external query source for one metric query. It keeps the builder, series, keys and
        /// single-query parameters, and builds the SQL only when BuildQuery or BuildMultiQuery is
        /// called.
        /// </summary>
        public sealed class SingleQueryExternalQuerySource : ExternalQuerySource
        {
            public SingleQueryExternalQuerySource(MetricReadersQueryBuilder builder, IReadOnlyList<ColumnAggregation> series, IReadOnlyList<MetricResultKey> keys, ReaderParameters parameters, SingleQueryParametersBuilder.SingleQueryParameters singleParameters, bool topLevel)
                : base(keys.FirstOrDefault(), parameters)
            {
                if (builder == null)
                    throw new ArgumentNullException("builder");

                if (series == null)
                    throw new ArgumentNullException("series");

                // Key is the base property set from keys.FirstOrDefault(), so an empty keys list
                // ends here with a null Key.
                if (Key == null)
                    throw new ArgumentNullException("Key");

                if (singleParameters == null)
                    throw new ArgumentNullException("singleParameters");

                this.Builder = builder;
                Series = series;
                Keys = keys;
                SingleParameters = singleParameters;
                TopLevel = topLevel;
            }

            private MetricReadersQueryBuilder Builder { get; }

            private IReadOnlyList<ColumnAggregation> Series { get; }

            private IReadOnlyList<MetricResultKey> Keys { get; }

            private SingleQueryParametersBuilder.SingleQueryParameters SingleParameters { get; }

            private bool TopLevel { get; }

            /// <summary>
            /// The kind comes from the first key. The first CreateSingleQuery call, without
            /// filters, only checks that any query exists, and BuildMultiQuery then builds again
            /// with the given filters. The ExternalQuery takes the multi-query's select and
            /// sub-queries and leaves the other arguments null or false.
            /// </summary>
            public override ExternalQuery BuildQuery(ExternalQueryFilters filters = null)
            {
                MetricKind kind = Keys.First().Kind;

                SingleQueryItem item = Builder.CreateSingleQuery(kind, Keys, Series, null);

                if (item == null)
                    return null;

                var (query, connection) = BuildMultiQuery(filters);

                if (query == null)
                    return null;

                return new ExternalQuery(query.Select, connection, (IEnumerable<ExpressionIndex>)null, null, null, null, null, query.Queries, false);
            }

            /// <summary>
            /// Returns the optimized multi-query and the connection it should run on, or (null,
            /// null) when CreateSingleQuery returns no item for these keys and filters.
            /// </summary>
            public (MetricMultiQuery, ConnectionInformation) BuildMultiQuery(ExternalQueryFilters externalQueryFilters = null)
            {
                MetricKind kind = Keys.First().Kind;

                SingleQueryItem item = Builder.CreateSingleQuery(kind, Keys, Series, externalQueryFilters);

                if (item == null)
                {
                    return (null, null);
                }

                // The query runs on the connection the single-query parameters chose; an empty
                // result returns (null, null) above.
                var connection = SingleParameters.ConnectionInformation;

                // Optimization is keyed by the first key (Key), while the item was built from all
                // Keys.
                return (
                    Builder.BuildOptimizedQueries(Key, Series, item, SingleParameters, TopLevel),
                    connection
                );
            }
        }

        /// <summary>
        /// Pairs a built MetricQuery with its result expressions. PaggingApplyed defaults to false
        /// when not given.
        /// </summary>
        private sealed class SingleQueryItem
        {
            public SingleQueryItem(MetricQuery query, IReadOnlyList<ITypedExpression<ISqlExpression>> results, bool paggingApplyed = false)
            {
                if (query == null)
                    throw new ArgumentNullException("query");

                if (results == null)
                    throw new ArgumentNullException("results");

                Query = query;
                Results = results;
                PaggingApplyed = paggingApplyed;
            }

            public MetricQuery Query { get; }

            public IReadOnlyList<ITypedExpression<ISqlExpression>> Results { get; }

            public bool PaggingApplyed { get; }

        }

        /// <summary>
        /// Visitor that reports whether a SQL tree refers to a given table. The context carries
        /// "found so far", so once true it stays true. A table matches if it is the same object, or
        /// if it has the same IsTemporary flag and the same Name. For example, two separate
        /// SqlTable objects that are both temporary and both named X match.
        /// </summary>
        private sealed class TableFinder : SqlLayerVisitor<bool>
        {
            private TableFinder(SqlTable table)
            {
                // table is public so check parameter
                if (table == null)
                    throw new ArgumentNullException("table");

                FindingTable = table;
            }

            private SqlTable FindingTable { get; }

            /// <summary>
            /// Visiting starts with a false context, meaning nothing has been found yet.
            /// </summary>
            public static bool Find(ISqlCode code, SqlTable table)
            {
                var tableFinder = new TableFinder(table);
                return tableFinder.Visit(code, false);
            }

            protected override bool OnTableVisiting(SqlTable value, bool context, out bool continueVisiting)
            {
                // return true if table found earlier, or it's current table
                bool result = context || value == FindingTable || (value != null && value.IsTemporary == FindingTable.IsTemporary && value.Name == FindingTable.Name);

                // only visit if table doesn't match, since when it does we are done
                continueVisiting = !result;
                return result;
            }
        }

        /// <summary>
        /// Key with value equality built from a drill-down set, a result set, the null-values flag
        /// and the filter drill-down, so two keys built from the same inputs in another order are
        /// equal. The hash is computed on first use and cached, which relies on every property
        /// being get-only.
        /// </summary>
        [Serializable]
        private sealed class DrillDownTableKey : IEquatable<DrillDownTableKey>
        {
            private static readonly IEqualityComparer<ReadOnlyHashSet<ColumnDrillDown>> DrillDownsComparer = ReadOnlyHashSet<ColumnDrillDown>.CreateSetComparer();
            private static readonly IEqualityComparer<ReadOnlyHashSet<MetricResult>> ResultsComparer = ReadOnlyHashSet<MetricResult>.CreateSetComparer();

            public DrillDownTableKey(IEnumerable<ColumnDrillDown> drilldowns, IEnumerable<MetricResult> results, bool showNullValues, ColumnScopeDrillDown filterDrillDown)
            {
                if (drilldowns == null)
                    throw new ArgumentNullException("drilldowns");

                if (results == null)
                    throw new ArgumentNullException("results");

                // Copying into hash sets means the order of drilldowns and results plays no part
                // in equality, and a repeated item does not change it.
                DrillDowns = new ReadOnlyHashSet<ColumnDrillDown>(drilldowns);
                Results = new ReadOnlyHashSet<MetricResult>(results);
                ShowNullValues = showNullValues;
                FilterDrillDown = filterDrillDown;
            }

            public ReadOnlyHashSet<ColumnDrillDown> DrillDowns { get; }

            public ReadOnlyHashSet<MetricResult> Results { get; }

            public bool ShowNullValues { get; }

            public ColumnScopeDrillDown FilterDrillDown { get; }

            private int? HashCode { get; set; }

            public override bool Equals(object obj)
            {
                return Equals(obj as DrillDownTableKey);
            }

            public override int GetHashCode()
            {
                if (!this.HashCode.HasValue)
                    this.HashCode = (DrillDownsComparer.GetHashCode(DrillDowns) ^ ResultsComparer.GetHashCode(Results) ^ ShowNullValues.GetHashCode() ^ (FilterDrillDown?.GetHashCode() ?? 0));

                return this.HashCode.Value;
            }

            public bool Equals(DrillDownTableKey other)
            {
                // The cheap flag and reference checks run before the two set comparisons.
                return
                    other != null &&
                    other.ShowNullValues == ShowNullValues &&
                    other.FilterDrillDown == FilterDrillDown &&
                    DrillDownsComparer.Equals(other.DrillDowns, DrillDowns) &&
                    ResultsComparer.Equals(other.Results, Results);
            }

            public static bool operator ==(DrillDownTableKey left, DrillDownTableKey right)
            {
                // object.Equals handles nulls: two nulls are equal, one null is not, and otherwise
                // Equals(object) on the left side decides.
                return object.Equals(left, right);
            }

            public static bool operator !=(DrillDownTableKey left, DrillDownTableKey right)
            {
                return !(left == right);
            }
        }

        /// <summary>
        /// Holds the SQL source of a drill-down table, its drill-down to expression map and, when
        /// it came from a translation query, that translation query.
        /// </summary>
        [Serializable]
        private sealed class DrillDownTableValue
        {
            private DrillDownTableValue(ISqlCode source, IEnumerable<KeyValuePair<ColumnDrillDown, ITypedExpression<ISqlExpression>>> drilldowns, ITranslationQuery<ISqlQuery> translationTable = null)
            {
                // TranslationTable can be null

                if (source == null)
                    throw new ArgumentNullException("source");

                Source = source;
                DrillDowns = DrillDownCollections.CreateReadOnlyDictionary(drilldowns);
                TranslationTable = translationTable;
            }

            public ISqlCode Source { get; }

            public DrillDownReadOnlyDictionary<ITypedExpression<ISqlExpression>> DrillDowns { get; }

            public ITranslationQuery<ISqlQuery> TranslationTable { get; }

            /// <summary>
            /// Builds a one-entry map from the drill-down to the translation table's Value column,
            /// and keeps the table's Source and the table itself.
            /// </summary>
            public static DrillDownTableValue Create(ITranslationQuery<ISqlQuery> table, ColumnDrillDown drilldown)
            {
                if (table == null)
                    throw new ArgumentNullException("table");

                if (drilldown == null)
                    throw new ArgumentNullException("drilldown");

                DrillDownDictionary<ITypedExpression<ISqlExpression>> drillDowns = DrillDownCollections.Single<ITypedExpression<ISqlExpression>>(drilldown, table.Value.AsSimple());
                return new DrillDownTableValue(table.Source, drillDowns, table);
            }

            /// <summary>
            /// Builds from a drill-downs result: the source is the result's table, and no
            /// translation table is kept.
            /// </summary>
            public static DrillDownTableValue Create(IDrillDownsResult<ISqlQuery> result)
            {
                if (result == null)
                    throw new ArgumentNullException("result");

                return new DrillDownTableValue(result.Table, result.DrillDowns.AsSimple<ColumnDrillDown, SqlColumn>());
            }
        }

        /// <summary>
        /// Holds a joined select together with its drill-down expressions, the sub-queries it
        /// depends on and an optional translation query.
        /// </summary>
        [Serializable]
        private sealed class JoinResult
        {
            private JoinResult(SqlSelect select, IEnumerable<KeyValuePair<ColumnDrillDown, ITypedExpression<ISqlExpression>>> drilldowns, IEnumerable<IQueryResult<ISqlQuery>> queries = null, ITranslationQuery<ISqlQuery> translation = null)
            {
                // queries can be null

                if (select == null)
                    throw new ArgumentNullException("select");

                Select = select;
                DrillDowns = DrillDownCollections.CreateReadOnlyDictionary(drilldowns);
                Queries = Sequence.ToReadOnlyList(queries);
                Translation = translation;
            }

            public SqlSelect Select { get; }

            public DrillDownReadOnlyDictionary<ITypedExpression<ISqlExpression>> DrillDowns { get; }

            public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries { get; }

            public ITranslationQuery<ISqlQuery> Translation { get; }

            /// <summary>
            /// Overload for a join that carries no drill-down expressions; it passes null for the
            /// drill-downs.
            /// </summary>
            public static JoinResult Create(SqlSelect select, IEnumerable<IQueryResult<ISqlQuery>> queries = null, ITranslationQuery<ISqlQuery> translation = null)
            {
                return new JoinResult(select, null, queries, translation);
            }

            public static JoinResult Create(SqlSelect select, IEnumerable<KeyValuePair<ColumnDrillDown, ITypedExpression<ISqlExpression>>> drilldowns, IEnumerable<IQueryResult<ISqlQuery>> queries = null, ITranslationQuery<ISqlQuery> translation = null)
            {
                return new JoinResult(select, drilldowns, queries, translation);
            }
        }

        /// <summary>
        /// Identifies a preaggregated table by name, dimension names and time interval. It does not
        /// override Equals or GetHashCode, so two instances compare by reference. A null dimensions
        /// set is stored as an empty set.
        /// </summary>
        [DebuggerDisplay("DbName = {DbName}")]
        private sealed class PreaggregatedTableKey
        {
            public PreaggregatedTableKey(string dbName, ReadOnlyHashSet<string> dimensions, Common.TypeUtils.ETimeInterval interval)
            {
                if (dbName == null)
                    throw new ArgumentNullException("dbName");

                DbName = dbName;
                Dimensions = dimensions ?? Sequence.EmptyReadOnlyHashSet<string>();
                Interval = interval;
            }

            public string DbName { get; }

            public ReadOnlyHashSet<string> Dimensions { get; }

            public Common.TypeUtils.ETimeInterval Interval { get; }
        }

        /// <summary>
        /// Names a chosen preaggregated table and whether its rows still need grouping. An empty
        /// name throws ArgumentNullException just as null does.
        /// </summary>
        [DebuggerDisplay("DbName = {DbName}, IsGroupingRequired={IsGroupingRequired}")]
        private sealed class PreaggregatedTableResult
        {
            public PreaggregatedTableResult(string dbname, bool grouped)
            {
                if (string.IsNullOrEmpty(dbname))
                    throw new ArgumentNullException("dbname");

                DbName = dbname;
                IsGroupingRequired = grouped;
            }

            public string DbName { get; }

            public bool IsGroupingRequired { get; }

        }

        /// <summary>
        /// Translation query with no SQL source and no query; Source and Query both return null
        /// through their interface members. Its id and name are both SQL NULL, exposed at indexes 0
        /// and 1 under the field names "Item Id" and "Name".
        /// </summary>
        private sealed class EmptyTranslationQuery : ITranslationQuery<ISqlQuery>, IQuerySource<ISqlQuery>
        {
            public EmptyTranslationQuery(object key, MetadataType valueType, MetadataType translationType, IEnumerable<IQueryResult<ISqlQuery>> queries = null)
            {
                if (key == null)
                    throw new ArgumentNullException("key");

                if (valueType == null)
                    throw new ArgumentNullException("valueType");

                if (translationType == null)
                    throw new ArgumentNullException("translationType");

                Key = key;
                // Each column gets its own ShadowCopy of SqlExtensions.Null rather than both
                // sharing one instance.
                ISqlExpression value = SqlExtensions.Null.ShadowCopy();
                ISqlExpression translation = SqlExtensions.Null.ShadowCopy();

                // The indexes 0 and 1 match the order of the two entries in Fields.
                Value = new ExpressionIndex(value, valueType, 0);
                Translation = new ExpressionIndex(translation, translationType, 1);
                Fields = new OrderedDictionary<string, ExpressionIndex>(2)
                {
                    {"Item Id", Value},
                    {"Name", Translation}
                }.AsReadOnly();

                Queries = Sequence.ToReadOnlyList(queries);
            }

            public object Key { get; }

            ISqlCode ITranslationQuery<ISqlQuery>.Source
            {
                get { return null; }
            }

            public ExpressionIndex Value { get; }

            public ExpressionIndex Translation { get; }

            public ReadOnlyOrderedDictionary<string, ExpressionIndex> Fields { get; }

            ISqlQuery IQuerySource<ISqlQuery>.Query
            {
                get { return null; }
            }

            public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries { get; }
        }

        /// <summary>
        /// Holds a drill-down's id expression, together with its name expression, translation query
        /// and join. Only id is required; the other three are not checked and may be null.
        /// </summary>
        private sealed class JoinedDrillDownExpression
        {
            public JoinedDrillDownExpression(ITypedExpression<ISqlExpression> id, ITypedExpression<ISqlExpression> name, ITranslationQuery<ISqlQuery> query, SqlJoin join)
            {
                if (id == null)
                    throw new ArgumentNullException("id");

                Id = id;
                Name = name;
                Query = query;
                Join = join;
            }

            public ITypedExpression<ISqlExpression> Id { get; }

            public ITypedExpression<ISqlExpression> Name { get; }

            public ITranslationQuery<ISqlQuery> Query { get; }

            public SqlJoin Join { get; }
        }
    }
}
