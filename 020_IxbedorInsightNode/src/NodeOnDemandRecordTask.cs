/*
 * Builds and runs the record calculation for records marked as on demand. Create looks up the
 * record, builds aggregate levels and a NodeOnDemandSource, and wraps the child tasks that source
 * creates. CalculateAsync runs those children, pairs each result with its child's parameters, and
 * has the source join and aggregate them, with an optional drill-down row filter on the result.
 * The task is also the INodeOnDemandSource, so CreateExtractor, CreateAccessor and
 * CreateAggregator share DbMapping and the series roll-up settings. They must build matching
 * column keys: a value key from the source name plus the roll-up, and a weight key from the
 * referenced field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.DataDefs;
using KPITypeData = IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using JetBrains.Annotations;

namespace Ixbedor.Insight.Node
{
    using ColumnKey = NodeOnDemandRowExtractor.ColumnKey;

    /// <summary>
    /// Представляет задачу вычисления на DBCore таблицы данных для метрики по запросу.
    /// </summary>
    internal sealed class NodeOnDemandRecordTask: NodeMultiTask, INodeOnDemandSource
    {
        /// <summary>
        /// Private: instances come only from Create or UpdateChildren. The base constructor takes
        /// the children and mappings, so only the two extra arguments are null-checked here.
        /// </summary>
        private NodeOnDemandRecordTask([NotNull] NodeCalculation calculation,
            [NotNull] ObjectQueryParameters parameters,
            [NotNull] IEnumerable<INodeTask> serieses,
            [NotNull] IEnumerable<ResultSeriesMapping> mappings,
            [NotNull] RecordDocument record,
            [NotNull] NodeOnDemandSource onDemandSource)
            : base(calculation, parameters, serieses, mappings)
        {
            if (record == null)
                throw new ArgumentNullException("record");
            if (onDemandSource == null)
                throw new ArgumentNullException("onDemandSource");

            Record = record;
            OnDemandSource = onDemandSource;
            // The record is passed as both of the first two arguments, and the third is null. Its
            // Metadata.Dimensions supplies the columns that CreateAggregator and CreateExtractor
            // look up by name.
            DbMapping = new NodeDbMapping(Record, Record, null);
        }

        /// <summary>
        /// Метрика.
        /// </summary>
        private RecordDocument Record { get; set; }

        /// <summary>
        /// Определяющая среда метрики по запросу.
        /// </summary>
        private NodeOnDemandSource OnDemandSource { get; set; }

        /// <summary>
        /// Отображение свойств метрики на столбцы.
        /// </summary>
        private NodeDbMapping DbMapping { get; set; }

        /// <summary>
        /// Returns null when the on-demand source yields no child tasks, so callers must handle a
        /// null result as well as the exceptions for bad parameters.
        /// </summary>
        public static NodeOnDemandRecordTask Create([NotNull] NodeCalculation calculation, 
            [NotNull] ObjectQueryParameters parameters)
        {
            if (calculation == null)
                throw new ArgumentNullException("calculation");
            if (parameters == null)
                throw new ArgumentNullException("parameters");
            // ObjectId must be present and typed as Record, because it is used below as the key
            // into project.Records.
            if (!parameters.ObjectId.HasValue)
                throw new ArgumentException("parameters.ObjectId == null", "parameters");
            if (parameters.ObjectId.Value.ObjectType != ObjectType.Record)
                throw new ArgumentException("ObjectQueryParameters::ObjectId = {0}, not {1}."
                    .FormatWith(parameters.ObjectId, ObjectType.Record), "parameters");

            var project = calculation.GetProject(parameters.SourceId);

            var record = project.Records[parameters.ObjectId.Value];
            // Auto-metric queries get levels built from the parameters alone; every other query
            // uses the record builder with its flag set to false.
            var aggregateLevels = parameters.IsAutoMetricQuery()
                ? AggregateLevelsBuilder.BuildForAutoMetric(parameters)
                : AggregateLevelsBuilder.BuildForRecord(parameters, false);
            var onDemand = NodeOnDemandSource.Create(
                parameters,
                project,
                record,
                aggregateLevels,
                false);
            var tasks = onDemand.CreateTasks(calculation);
            var mappings = ResultSeriesMapping.Create(parameters.Serieses.Count, 0);

            // The mappings above are built even on this path, but a null task list makes the whole
            // task null instead of a task with no children.
            if (tasks == null)
                return null;

            return new NodeOnDemandRecordTask(calculation, parameters, tasks, mappings, 
                record, onDemand);
        }

        /// <summary>
        /// With no matching child, IsUpdated stays false and the same instance is returned.
        /// Otherwise a new task shares Record, OnDemandSource and Mappings, and its constructor
        /// rebuilds DbMapping from the record.
        /// </summary>
        protected override INodeTask UpdateChildren(
            Func<INodeTask, bool> predicate,
            Func<INodeTask, INodeTask> update)
        {
            var updater = new NodeTaskUpdater(predicate, update);
            var updatedChildren = updater.UpdateTasks(Children);

            if (!updater.IsUpdated)
                return this;

            return new NodeOnDemandRecordTask(Calculation, Parameters,
                updatedChildren, Mappings, Record, OnDemandSource);
        }

        protected override async Task<ResultTable> CalculateAsync(
            CancellationToken cancellationToken = default (CancellationToken))
        {
            // The Zip below pairs by position, so it relies on tables coming back in the same
            // order as Children.
            var tables = await CalculateChildren(Children, cancellationToken)
                .ConfigureAwait(false);

            // Для подготовки результата надо связать с каждым ответом от базы
            // данных родительский набор атрибутов фильтрации для данных метрики по
            // запросу.
            var parameterTables = Children.Zip(tables, (first, second) =>
                Tuple.Create(first.Parameters, second)).ToList();
            // This task is passed as the INodeOnDemandSource, together with the calculation log.
            var table = OnDemandSource.JoinAndAggregate(parameterTables, this, Calculation.Log);
            // A null filter means no drill-down restriction applies, and the joined table is
            // returned unchanged.
            var rowFilter = DrillDownToRecordGridFilter.Build(Parameters, OnDemandSource.Project);

            if (rowFilter != null)
            {
                // Only the filtered rows are carried into the new table; the other four
                // constructor arguments are passed as null.
                return new ResultTable(table.Rows.Where(rowFilter), null, null, null, null);
            }

            return table;
        }

        /// <summary>
        /// Создает объект для вычисления значения в каждой строке
        /// динамической таблицы базы данных.
        /// </summary>
        /// <returns>Вычислитель для строки таблицы базы ланных.</returns>
        public NodeOnDemandSource.RowAggregator CreateAggregator(
            [NotNull] NodeOnDemandRowAccessor accessor)
        {
            if (accessor == null) 
                throw new ArgumentNullException("accessor");

            // Builds one value description per series known to the accessor. The value column is
            // found by the series source name and stays null if the mapping has no dimension of
            // that name.
            var dimensions = DbMapping.Metadata.Dimensions;
            var descriptions = new Dictionary<QuerySeries, NodeOnDemandSource.ValueDescription>();

            foreach (var series in accessor.SeriesIndexes.Keys)
            {
                var column = dimensions.GetItemOrDefault(series.Source.Name, null);
                var rollUp = series.RollUpMethod;

                // With no roll-up, the value is taken as-is, with no aggregation kind and no
                // weight column.
                if (rollUp.IsNullOrEmpty())
                {
                    descriptions.Add(series, new NodeOnDemandSource.ValueDescription(
                        null, column, null, null, false));
                }
                else
                {
                    var weightColumn = default(DimensionMetadata);

                    // A weight column is looked up only when the roll-up names a referenced field.
                    if (rollUp.ReferencedField != null)
                        weightColumn = dimensions[rollUp.ReferencedField];

                    // An unnamed source with a math-expression roll-up gets no aggregation kind;
                    // every other roll-up has its type converted by AsAggregationKind, including a
                    // math expression on a named source.
                    var aggregation = !series.Source.HasName &&
                        rollUp.RollUpType == KPITypeData.EStatementType.MathExpression
                        ? (AggregationKind?)null
                        : rollUp.RollUpType.AsAggregationKind();

                    descriptions.Add(series, new NodeOnDemandSource.ValueDescription(
                        aggregation, column, weightColumn, rollUp.DisplayText, false));
                }
            }

            // Distinct collapses series weighted by the same field, so each field becomes one
            // summed weight entry. For example, two series both weighted by "Qty" produce a single
            // WeightFrom("Qty") key, which keeps ToDictionary below from meeting a duplicate key.
            var weightFields = (from series in accessor.SeriesIndexes.Keys
                let rollUp = series.RollUpMethod
                where !rollUp.IsNullOrEmpty() && rollUp.ReferencedField != null
                select rollUp.ReferencedField).Distinct();
            var weights = from item in weightFields
                let dimension = dimensions[item]
                let weightKey = ColumnKey.WeightFrom(item)
                select new
                {
                    weightKey,
                    description = new NodeOnDemandSource.ValueDescription(
                        AggregationKind.Sum, dimension, null, null, false)
                };

            return NodeOnDemandSource.RowAggregator.Create(accessor,
                descriptions, weights.ToDictionary(pair => pair.weightKey, 
                pair => pair.description), null);
        }

        public NodeOnDemandRowExtractor CreateExtractor(
            [NotNull] RowSetsMapping<string, string> rowMapping,
            [NotNull] DBMappingSourceBase rootSource)
        {
            // Builds the extractor over the mapping rooted at rootSource. The field list and
            // extended columns decide what each row carries.
            if (rowMapping == null) throw new ArgumentNullException("rowMapping");
            if (rootSource == null) throw new ArgumentNullException("rootSource");

            var project = Calculation.GetProject(Parameters.SourceId);

            var fieldsIds = default(ICollection<string>);

            // A record that needs all fields gets every mapped dimension. Otherwise only the
            // dimensions that the finder reports as requested by the parameters are used.
            if (OnDemandRequestedFieldsFinder.NeedAllFields(Record))
            {
                fieldsIds = DbMapping.Metadata.Dimensions
                    .Select(item => item.Key)
                    .ToList();
            }
            else
            {
                fieldsIds = new OnDemandRequestedFieldsFinder(project)
                    .FindRequestedDimensions(Parameters);
            }

            // Extended columns start with one key per drill-down dimension, with only DimensionId
            // set. Each series then adds its value key, plus a weight key when its roll-up
            // references a field. These match the keys built by CreateAccessor and
            // CreateAggregator.
            var extendedColumns = new List<ColumnKey>(Parameters.DrillDowns
                .Keys().Select(item => new
                {
                    item,
                    columnKey = new ColumnKey(item.DimensionId, null, null, null, null, null)
                })
                .Select(item => item.columnKey));
            
            foreach (var series in Parameters.Serieses)
            {
                var rollUp = series.RollUpMethod;
                var resultColumn = ColumnKey.From(series.Source.Name, rollUp);

                extendedColumns.Add(resultColumn);

                if (!rollUp.IsNullOrEmpty() &&
                    !string.IsNullOrEmpty(rollUp.ReferencedField))
                {
                    var weightColumn = ColumnKey.WeightFrom(rollUp.ReferencedField);

                    extendedColumns.Add(weightColumn);
                }
            }

            return new NodeOnDemandRowExtractor(DbMapping.WithRootSource(rootSource),
                fieldsIds, project, rowMapping, Parameters.Parameters, extendedColumns);
        }

        public NodeOnDemandRowAccessor CreateAccessor(NodeOnDemandRowExtractor extractor)
        {
            if (extractor == null) throw new ArgumentNullException("extractor");

            // getKey must produce the same key as the series value column added in
            // CreateExtractor, or the accessor will not find the values.
            Func<QuerySeries, ColumnKey> getKey = series =>
                ColumnKey.From(series.Source.Name, series.RollUpMethod);
            // The weight keys are collected into a set, so a field shared by several series
            // appears once.
            var extendedColumns = Parameters.Serieses
                .Where(series => !series.RollUpMethod.IsNullOrEmpty() &&
                                 series.RollUpMethod.ReferencedField != null)
                .Select(series => ColumnKey.WeightFrom(series.RollUpMethod.ReferencedField))
                .ToHashSet(null);
            
            return new NodeOnDemandRowAccessor(Parameters, getKey, extractor, DbMapping,
                null, extendedColumns);
        }

        public override string ToString()
        {
            // Value is safe to read here because Create rejects parameters without an ObjectId.
            return "<OnDemand Record> " + Parameters.ObjectId.Value.Name;
        }
    }
}
