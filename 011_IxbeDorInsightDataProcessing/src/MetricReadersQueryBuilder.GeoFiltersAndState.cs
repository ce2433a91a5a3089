/*
 * Builds SQL filter conditions for a geographic layer from the drill-down filters on the first
 * series, and holds the query builder's constructor and shared state. GetGeoDataFilters maps each
 * filtered dimension that drills down into a geo layer (not linked by name) to that layer's id. It
 * gathers the common and series filters per layer. BuildGeoDataFilters ties each layer's filters
 * to a column of the target table through the layer dependencies. ExcludeGeoLayerFilter drops any
 * filter that only repeats the value already selected on that layer. The surviving conditions are
 * combined with AND.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing.Processes;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class MetricReadersQueryBuilder
    {
        /// <summary>
        /// Returns an empty sequence when no dimension filter maps to a geo layer; otherwise each
        /// kept filter becomes SQL operands against the column that links its layer to this one.
        /// </summary>
        private IEnumerable<ISqlOperand> BuildGeoDataFilters(SqlTable table, ISqlExpression code, Guid layerId)
        {
            if (table is null) throw new ArgumentNullException(nameof(table));

            var geoDataFilters = GetGeoDataFilters();

            if (!geoDataFilters.Any())
                return Enumerable.Empty<ISqlOperand>();

            // Keys are parent layer ids, so ToDictionary throws if two dependencies of this layer
            // name the same parent.
            var dependencies = Project.Geo.LayerDependencies.Where(item => item.LayerId == layerId)
                .ToDictionary(item => item.ParentLayerId, item => new SqlColumn(table, item.FieldName, DbType.Object).AsSqlExpression());

            var drilldown = Parameters.GeoParameters.DrillDowns
                .FirstOrDefault(item => item.Value.LayerId == layerId);

            // FirstOrDefault yields a default pair when nothing matches, so the layer id is
            // compared again to confirm a real drill-down into this layer.
            if (drilldown.Value.LayerId == layerId)
            {
                if (!drilldown.Value.LinkByName)
                {
                    // Lets filters on the layer itself apply to its own code expression; Add
                    // throws if this layer is also listed as its own parent.
                    dependencies.Add(layerId, code);
                }
            }

            return (from item in geoDataFilters
                where !Parameters.GeoParameters.AllShapes || item.Key != layerId
                let column = dependencies.GetValueOrDefault(item.Key)
                where column != null
                from filter in item.Value
                let custom = ExcludeGeoLayerFilter(item.Key, filter)
                where custom != null
                select custom.ToSqlOperands(column, ETypeKind.Simple, Parameters.ConnectionInformation.DatabaseType))
                .JoinMany(SqlExtensions.OpAnd);
        }

        /// <summary>
        /// Only the first series is read. With no series, or an accessor whose documents hold no
        /// dimension items, the result is empty.
        /// </summary>
        private IReadOnlyDictionary<Guid, IReadOnlyCollection<FilterValue>> GetGeoDataFilters()
        {
            var series = Parameters.Series.FirstOrDefault();

            if (series == null)
                return Sequence.EmptyReadOnlyDictionary<Guid, IReadOnlyCollection<FilterValue>>();

            if (!(Project.GetAccessor(series.ObjectId.ObjectType) is IDocumentAccessor<IDimensionItemsHolder> accessor))
                return Sequence.EmptyReadOnlyDictionary<Guid, IReadOnlyCollection<FilterValue>>();

            var metadata = accessor.Get(series.ObjectId);

            // Maps dimension id to geo layer id for dimensions that have a geo drill-down not
            // linked by name.
            var dimensions = metadata.Dimensions()
                .Where(item => Parameters.GeoParameters.DrillDowns.ContainsKey(item.Key))
                .Select(item => (item, options: Parameters.GeoParameters.DrillDowns[item.Key]))
                .Where(a => !(a.options.LinkByName))
                .Select(a => (a.item.Key, a.options.LayerId))
                .ToDictionary(item => item.Key, item => item.LayerId);

            // Common filters are keyed by dimension id; series filters are kept only when their
            // key is a dimension. Both are then grouped per layer, and each group is combined by
            // Reduce.
            return (from item in Parameters.CommonFilters
                    let layerId = dimensions.GetValueOrNull(item.Key)
                    where layerId != null
                    from filter in item.Value
                    select Pair.Create(layerId.Value, filter))
                .Concat(from item in series.Filters
                        where item.Key.IsDimension
                        let layerId = dimensions.GetValueOrNull(item.Key.DimensionId)
                        where layerId != null
                        from filter in item.Value
                        select Pair.Create(layerId.Value, filter))
                .GroupBy(item => item.Key, item => item.Value)
                .Select(group => (group, reduced: group.Reduce()))
                .Select(a => Pair.Create(a.group.Key, (IReadOnlyCollection<FilterValue>)a.reduced.ToList()))
                .ToDictionary();
        }

        /// <summary>
        /// Returns null to tell BuildGeoDataFilters to drop a filter whose single value equals the
        /// value set for the layer in LayerFilters. Example: layer value X, WhereIn {X} gives null,
        /// while WhereIn {X, Y} is kept. Every other filter type is returned unchanged.
        /// </summary>
        private FilterValue ExcludeGeoLayerFilter(Guid layerId, FilterValue filter)
        {
            if (filter == null) throw new ArgumentNullException(nameof(filter));

            if (Parameters.GeoParameters == null)
                return filter;

            if (!Parameters.GeoParameters.LayerFilters.TryGetValue(layerId, out var filterValue))
                return filter;

            switch (filter.FilterType)
            {
                case Common.TypeUtils.EFilterType.Equal:
                    // Single throws unless an Equal filter holds exactly one value.
                    if (Equals(filter.Values.Single(), filterValue))
                        return null;
                    break;

                case Common.TypeUtils.EFilterType.WhereIn:
                    if (filter.Values.Count == 1 && Equals(filter.Values.Single(), filterValue))
                        return null;
                    break;
            }

            return filter;
        }

        private MetricResultCollection Results { get; } = new MetricResultCollection();

        /// <summary>
        /// Keyed by object, field and aggregation, so one AutoMetric exists per combination.
        /// </summary>
        private IDictionary<(ObjectId objectId, string fieldId, AggregationType aggregationType), AutoMetric> AutoMetrics { get; } = new Dictionary<(ObjectId objectId, string fieldId, AggregationType aggregationType), AutoMetric>();

        /// <summary>
        /// Ordered, so translation results keep the order in which they were added.
        /// </summary>
        private IOrderedDictionary<TranslationOptions, TranslationTableResult> TranslationTableResults { get; } = new OrderedDictionary<TranslationOptions, TranslationTableResult>();

        private IDictionary<ObjectId, TranslationTableQuery> TranslationTableQueries { get; } = new Dictionary<ObjectId, TranslationTableQuery>();

        private IDictionary<(ObjectReference LevelBaseId, string Locale), TranslationTableResult> OlapTranslationResults { get; } = new Dictionary<(ObjectReference LevelBaseId, string Locale), TranslationTableResult>();

        private IDictionary<DrillDownTableKey, DrillDownTableValue> DrillDownQueries { get; } = new Dictionary<DrillDownTableKey, DrillDownTableValue>();

        private Processes.ProcessValueTables ProcessResults { get; set; } = Processes.ProcessValueTables.Empty;

        public MetricReadersQueryBuilder(Project project, ReaderParameters parameters, ISet<TranslationOptions> singleTimeUsedTranslations = null)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            Project = project;
            Parameters = parameters;
            SingleTimeUsedTranslations = singleTimeUsedTranslations.ToReadOnlyHashSet();

            // Buffered logging is built only when the project enables reader logging, and logs
            // only exceptions unless logging is on globally or for these parameters.
            bool disableLogging = !DataProcessingSettings.Instance.IsReadersLoggingEnabled() && !Parameters.IsLoggingEnabled;
            Log = Project.ConfigurationSettings.LogKPIReaders ? LogWriter.CreateBuffered(onlyExceptions: disableLogging) : null;

            TranslationMap = Project.LocalizationTables.GetTranslationMap(Parameters.Locale);
            // OriginalDrillDowns and AllDrillDowns are separate instances built from the same
            // parameters.
            OriginalDrillDowns = new DrillDownReadOnlyCollection(new DrillDownCollection(Parameters.DrillDowns));
            AllDrillDowns = new DrillDownCollection(Parameters.DrillDowns);
            // The indexed Select overload pairs each drill-down with its position in the
            // parameters.
            DrillDownIndexes = new DrillDownDictionary<int>(Parameters.DrillDowns.Select(Pair.Create));
            // Drill-downs absent from the parameters get the count as their index, so they sort
            // after all original ones. Example: three originals get 0 to 2, and any other gets 3.
            OrderByDrillDownSelector = drilldown => DrillDownIndexes.GetValueOrDefault(drilldown, DrillDownIndexes.Count);
            // Memoized, so FindPreAggregatedTable runs once per distinct key.
            GetPreAggregatedTable = Lambda.Memoize<MetricResultKey, PreaggregatedTableResult>(key => FindPreAggregatedTable(key));
        }

        public Project Project { get; }

        public ReaderParameters Parameters { get; }

        public LogWriter Log { get; }

        private System.Collections.ObjectModel.ReadOnlyDictionary<string, string> TranslationMap { get; }

        private DrillDownReadOnlyCollection OriginalDrillDowns { get; }

        private DrillDownCollection AllDrillDowns { get; }

        private DrillDownDictionary<int> DrillDownIndexes { get; }

        private MetricMultiResult FirstDrillDownResult { get; set; }

        private MetricResult DrillDownFilterResult { get; set; }

        private ReadOnlyHashSet<TranslationOptions> SingleTimeUsedTranslations { get; }
    }
}
