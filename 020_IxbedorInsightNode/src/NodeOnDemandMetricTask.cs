/*
 * Builds and runs an on-demand calculation for a metric pool node. Create resolves the project and
 * pool, builds aggregate levels and a NodeOnDemandSource, and takes the child tasks from that
 * source. CalculateAsync runs the children and hands their tables to the source's
 * JoinAndAggregate, passing this task. Through INodeOnDemandSource, this task supplies
 * CreateExtractor, CreateAccessor and CreateAggregator, which map each query series to one of the
 * pool's generated metrics. From that metric they derive column keys, weight columns and
 * aggregation kinds using the pool's db mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
    /// <summary>
    /// This task for OnDemand node. It calculates all children, 
    /// joins them and makes RowAggregator for modificated ResultTable.
    /// </summary>
    internal sealed class NodeOnDemandMetricTask : NodeMultiTask, INodeOnDemandSource
    {
        /// <summary>
        /// Pool whose generated metrics back every series; its template also supplies the shared
        /// weight dimension.
        /// </summary>
        private readonly MetricPool MetricPool;
        private readonly NodeDbMapping DbMapping;
        /// <summary>
        /// Kept so UpdateChildren can build a replacement task around the same source.
        /// </summary>
        private readonly NodeOnDemandSource OnDemandSource;
        private readonly Project Project;
        /// <summary>
        /// Requested dimensions, found once from the parameters and passed to every extractor this
        /// task creates.
        /// </summary>
        private readonly ICollection<string> Dimensions;

        private NodeOnDemandMetricTask(NodeCalculation calculation, MetricPool metricPool,
                                       ObjectQueryParameters parameters, IEnumerable<INodeTask> children,
                                       NodeOnDemandSource onDemandSource)
            : base(calculation, parameters, children, new ResultSeriesMapping[0])
        {
            if (metricPool == null)
                throw new ArgumentNullException("metricPool");
            if (onDemandSource == null)
                throw new ArgumentNullException("onDemandSource");

            this.MetricPool = metricPool;
            OnDemandSource = onDemandSource;
            // The mapping is built over the pool and its template, with null as the third
            // argument.
            DbMapping = new NodeDbMapping(metricPool, metricPool.Template, null);

            // Project and Dimensions are recomputed here, so a task rebuilt by UpdateChildren
            // derives them again from the same parameters.
            Project = this.Calculation.GetProject(this.Parameters.SourceId);
            var finder = new OnDemandRequestedFieldsFinder(Project);
            Dimensions = finder.FindRequestedDimensions(this.Parameters);
        }

        /// <summary>
        /// Create task for node
        /// </summary>
        public static NodeOnDemandMetricTask Create(NodeCalculation calculation, ObjectQueryParameters parameters)
        {
            if (calculation == null)
                throw new ArgumentNullException("calculation");
            if (parameters == null)
                throw new ArgumentNullException("parameters");

            // ObjectId must be present and refer to a MetricPool; any other object type raises
            // ArgumentException.
            if (!parameters.ObjectId.HasValue)
                throw new ArgumentException("parameters.ObjectId == null");
            if (parameters.ObjectId.Value.ObjectType != ObjectType.MetricPool)
                throw new ArgumentException(String.Format("ObjectQueryParameters::ObjectId = {0}, not {1}.", parameters.ObjectId, ObjectType.MetricPool));

            var project = calculation.GetProject(parameters.SourceId);
            var metric = project.MetricPools[parameters.ObjectId.Value];
            var levels = AggregateLevelsBuilder.BuildForMetricPool(parameters, metric);

            var onDemandSource = NodeOnDemandSource.Create(parameters, project, metric.Template, levels, true);

            IList<INodeTask> children = onDemandSource.CreateTasks(calculation);
            // When the source yields no child list, Create returns null instead of a task, so
            // callers must handle a null result.
            if (children == null)
                return null;

            return new NodeOnDemandMetricTask(calculation, metric, parameters, children, onDemandSource);
        }

        /// <summary>
        /// Make aggregator by accessor
        /// </summary>
        public NodeOnDemandSource.RowAggregator CreateAggregator(NodeOnDemandRowAccessor accessor)
        {
            if (accessor == null)
                throw new ArgumentNullException("accessor");

            // Prepare values positions
            var sourceFields = (from series in accessor.SeriesIndexes.Keys
                                let metric = GetMetric(series)
                                let dimension = DbMapping.Metadata.Fields[metric.ValueDimensionId]
                                let field = DbMapping.SourceFieldDescription(metric.ValueDimensionId)
                                let derivedAggregation = field.Item4 != null
                                    && field.Item4.TransformationExpression.HasAggregation(DbMapping.Document)
                                let aggregation = derivedAggregation
                                    ? (AggregationKind?)null
                                    : metric.GetAggregationKindForNode()
                                let weightKey = NodeOnDemandRowExtractor.ColumnKey.WeightFrom(metric.WeightDimensionId)
                                let weightIdx = metric.IsWeighted()
                                                && accessor.WeightsIndexes.ContainsKey(weightKey)
                                    ? (int?)accessor.WeightsIndexes[weightKey]
                                    : null
                                let weight = weightIdx.HasValue
                                    ? DbMapping.Metadata.Fields[metric.WeightDimensionId]
                                    : null
                                let description = new NodeOnDemandSource.ValueDescription(
                                    aggregation,
                                    dimension,
                                    weight,
                                    null,
                                    derivedAggregation)
                                select Pair.Create(series, description))
                .ToDictionary();

            // Aggregations for weights
            var weights = (from series in accessor.SeriesIndexes.Keys
                           let metric = GetMetric(series)
                           let weightKey = NodeOnDemandRowExtractor.ColumnKey.WeightFrom(metric.WeightDimensionId)
                           where metric.IsWeighted() && accessor.WeightsIndexes.ContainsKey(weightKey)
                           group metric by weightKey into sameWeight
                           let weightIdx = accessor.WeightsIndexes[sameWeight.Key]
                           let weight = DbMapping.Metadata.Fields[sameWeight.First().WeightDimensionId]
                           let description = new NodeOnDemandSource.ValueDescription(AggregationKind.Min, weight, null, null, false)
                           select Pair.Create(sameWeight.Key, description))
                .ToDictionary();

            // sourceFields gives each series in the accessor a value description. When the value
            // field's transformation expression already contains an aggregation, the aggregation
            // kind is null and the derived flag is true. A weight field is attached only when the
            // metric is weighted and the accessor has an index for its weight key. weights groups
            // weighted series by weight key and aggregates each key with Min. For example, three
            // series sharing weight W produce one entry for W.
            return NodeOnDemandSource.RowAggregator.Create(accessor, sourceFields, weights, null);
        }

        public NodeOnDemandRowAccessor CreateAccessor(NodeOnDemandRowExtractor extractor)
        {
            if (extractor == null)
                throw new ArgumentNullException("extractor");

            // Metadata lookup per series is wrapped in Lambda.Memoize and handed to the accessor
            // as its metric provider.
            var metricProvider = Lambda.Memoize<QuerySeries, ObjectMetadata>(series => MetadataService.GetMetric(GetMetric(series)));

            HashSet<NodeOnDemandRowExtractor.ColumnKey> weights = GetWeights();

            // SeriesKey is passed as a method group, so the accessor builds column keys the same
            // way the extractor does.
            return new NodeOnDemandRowAccessor(Parameters, SeriesKey, extractor, DbMapping, metricProvider, weights);
        }

        /// <summary>
        /// Get collection with weights for all serieses.
        /// </summary>
        private HashSet<NodeOnDemandRowExtractor.ColumnKey> GetWeights()
        {
            var result = new HashSet<NodeOnDemandRowExtractor.ColumnKey>();
            var serieses = this.Parameters.Serieses
                .Select(series => Tuple.Create(series, GetMetric(series)))
                .Select(a => a.Item2)
                .Where(a => a.IsWeighted());

            // The set holds at most one key: the template's weight dimension. It is added only
            // when the template has a weight and at least one requested series maps to a weighted
            // metric. For example, with two series of which one is weighted and template weight W,
            // the result is {WeightFrom(W)}; with no weighted series it is empty.
            if (MetricPool.Template.WeightDimensionId != null
                && serieses.Any())
            {
                result.Add(NodeOnDemandRowExtractor.ColumnKey.WeightFrom(MetricPool.Template.WeightDimensionId));
            }

            return result;
        }

        private static IEnumerable<NodeOnDemandRowExtractor.ColumnKey> GetProcessDrilldownsColumns(
            ObjectQueryParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");

            // Only drill-downs whose key is a process become extra extractor columns.
            return parameters.DrillDowns
                .Where(drillDown => drillDown.Key.IsProcess)
                .Select(drillDown => NodeOnDemandRowExtractor.ColumnKey.From(drillDown.Key));
        }

        private NodeOnDemandRowExtractor.ColumnKey SeriesKey(QuerySeries series)
        {
            if (series == null)
                throw new ArgumentNullException("series");

            var metric = GetMetric(series);
            var valueField = DbMapping.SourceFieldDescription(metric.ValueDimensionId);

            // This uses the same rule as CreateAggregator: no aggregation kind when the source
            // field's expression already aggregates.
            var aggregationKind = valueField.Item4 != null 
                && valueField.Item4.TransformationExpression.HasAggregation(DbMapping.Document)
                ? default(AggregationKind?) :  metric.GetAggregationKindForNode();

            // The weight column is the template's weight dimension, not the metric's own
            // WeightDimensionId. It is set only for weighted metrics.
            var weightColumn = metric.IsWeighted() && MetricPool.Template.WeightDimensionId != null
                                   ? MetricPool.Template.WeightDimensionId
                                   : null;

            return new NodeOnDemandRowExtractor.ColumnKey(metric.ValueDimensionId, aggregationKind, null, weightColumn);
        }

        public NodeOnDemandRowExtractor CreateExtractor(
            RowSetsMapping<string, string> rowMapping, DBMappingSourceBase rootSource = null)
        {
            if (rowMapping == null)
                throw new ArgumentNullException("rowMapping");

            // Concat keeps all series keys and weight keys. Union then removes duplicates across
            // the whole sequence using ColumnKey equality. The list holds series keys first, then
            // weights, then process drill-down columns.
            List<NodeOnDemandRowExtractor.ColumnKey> query =
                Parameters.Serieses
                          .Select(item => this.SeriesKey(item))
                          .Concat(GetWeights())
                          .Union(GetProcessDrilldownsColumns(Parameters))
                          .ToList();

            return new NodeOnDemandRowExtractor(DbMapping, Dimensions, Project, rowMapping, Parameters.Parameters, query);
        }

        protected override INodeTask UpdateChildren(Func<INodeTask, bool> predicate, Func<INodeTask, INodeTask> update)
        {
            var updater = new NodeTaskUpdater(predicate, update);

            var newChildren = updater.UpdateTasks(Children);
            // When no child matched the predicate, the same instance is returned unchanged.
            if (!updater.IsUpdated)
                return this;
            // The rebuilt task shares the calculation, pool, parameters and on-demand source, and
            // gets only the new children.
            return new NodeOnDemandMetricTask(Calculation, MetricPool, Parameters, newChildren, OnDemandSource);
        }

        protected override async Task<ResultTable> CalculateAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            // Results come back in the same order as Children, which the positional Zip below
            // relies on.
            ResultTable[] results = await CalculateChildren(this.Children, cancellationToken).ConfigureAwait(false);

            // Each child's parameters travel with its table so the source can tell the tables
            // apart while joining.
            var tables = this.Children.Zip(results, (first, second) => Tuple.Create(first.Parameters, second)).ToList();

            return OnDemandSource.JoinAndAggregate(tables, this, this.Calculation.Log);
        }

        private StandardMetric GetMetric(QuerySeries series)
        {
            if (series == null)
                throw new ArgumentNullException("series");

            // First throws InvalidOperationException when no generated metric has the series'
            // source ObjectId. If several match, the first one wins.
            return MetricPool.GeneratedMetrics
                             .First(item => item.Document.ObjectId() == series.Source.ObjectId)
                             .Document;
        }

        public override string ToString()
        {
            // ObjectId.Value is safe to read here only because Create rejects parameters without
            // an ObjectId.
            return "<StandardOnDemand> " + Parameters.ObjectId.Value.Name;
        }
    }
}
