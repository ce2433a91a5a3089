/*
 * Extension methods that classify metrics and mapping documents for query building. They answer
 * what kind a metric is, whether its values re-aggregate additively, whether it supports an
 * "others" group, whether it is weighted, and which result type, weight type and aggregation kind
 * it has. The Metric-level overloads call Kind() first and then dispatch to the overload for the
 * concrete class. StandardMetric answers come from the value mapping link, either from its
 * transformation (an SQL aggregation function) or from its derived-field expression. A second
 * group walks DBMapping source trees to decide on-demand status, the connection an on-demand query
 * runs on, and whether a dimension is backed by a stored field. The last group resolves OLAP time
 * and measure fields and builds a date parser over a data reader.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.Olap;
using ExternalKPI = IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalKPI;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// The class holds no state. Most methods throw ArgumentNullException on a null receiver before
    /// doing any other work; the few exceptions are noted at their own methods.
    /// </summary>
    public static class MetricExtensions
    {
        /// <summary>
        /// Maps the runtime class of a metric to a MetricKind. StandardMetric is the only class
        /// split in two, by StoreDataToDatabase: false gives StandardOnDemand and true gives
        /// StandardSaved. Because the tests use "is", a subclass of a listed class is classified as
        /// that class. The tests run in this order, so the first matching test decides.
        /// </summary>
        public static MetricKind Kind(this Metric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }

            if (metric is StandardMetric)
            {
                if (!metric.StoreDataToDatabase)
                {
                    return MetricKind.StandardOnDemand;
                }
                else
                {
                    return MetricKind.StandardSaved;
                }
            }
            if (metric is ProcessMetric)
            {
                return MetricKind.ProcessOnDemand;
            }
            if (metric is DerivedMetric)
            {
                return MetricKind.Derived;
            }
            if (metric is OlapMetric)
            {
                return MetricKind.Olap;
            }
            if (metric is AutoMetric)
            {
                return MetricKind.AutoMetric;
            }
            // Reached when none of the five type tests matched. UnsupportedMetric only builds the
            // exception, so the throw happens here.
            throw UnsupportedMetric(metric);
        }

        /// <summary>
        /// Builds and returns, but does not throw, an ArgumentOutOfRangeException whose message
        /// carries the metric and its runtime type.
        /// </summary>
        private static Exception UnsupportedMetric(Metric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            string message = string.Format("Unsupported type of the metric: {0}, Type is {1}.", metric, metric.GetType());
            return new ArgumentOutOfRangeException(nameof(metric), metric, message);
        }

        /// <summary>
        /// Returns the exception rather than throwing it, so the dispatch switches below can write
        /// "throw metricKind.UnsupportedKind(metric)". With a metric, the message adds its Name, Id
        /// and runtime type; with the default null argument, only the kind is printed.
        /// </summary>
        public static Exception UnsupportedKind(this MetricKind metricKind, Metric metric = null)
        {
            string message = metric != null
                ? string.Format("Unsupported metric kind: {0} on metric \"{1}\" ({2}) of {3}.", metricKind, metric.Name, metric.Id, metric.GetType())
                : string.Format("Unsupported metric kind: {0}.", metricKind);
            return new ArgumentOutOfRangeException(nameof(metricKind), metricKind, message);
        }

        /// <summary>
        /// Wraps any sequence of a DimensionItem subclass in a new DimensionItemCollection, so
        /// typed sequences need no cast. There is no null check here.
        /// </summary>
        public static DimensionItemCollection ToDimensionItemCollection<T>(this IEnumerable<T> source)
            where T : DimensionItem
        {
            return new DimensionItemCollection(source);
        }

        /// <summary>
        /// Collects the Id of each browsable dimension, in the metric's order, into a new list.
        /// Later changes to BrowsableDimensions do not alter the returned list.
        /// </summary>
        public static IList<string> BrowsableDimensionKeys(this Metric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            return metric.BrowsableDimensions.Select(item => item.Id).ToList();
        }

        /// <summary>
        /// Standard, process and auto metrics delegate to their own overloads, while derived and
        /// OLAP metrics are never additive. Kind() either returns one of the six listed values or
        /// throws, so the default branch only matters if Kind() starts returning a value this
        /// switch does not list.
        /// </summary>
        public static bool IsAdditive(this Metric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            MetricKind metricKind = metric.Kind();
            switch (metricKind)
            {
                case MetricKind.StandardOnDemand:
                case MetricKind.StandardSaved:
                    return ((StandardMetric)metric).IsAdditive();

                case MetricKind.ProcessOnDemand:
                    return ((ProcessMetric)metric).IsAdditive();

                case MetricKind.Derived:
                case MetricKind.Olap:
                    return false;

                case MetricKind.AutoMetric:
                    return ((AutoMetric)metric).IsAdditive();

                default:
                    throw metricKind.UnsupportedKind(metric);
            }
        }

        /// <summary>
        /// Answers through a fixed order of checks. A special time aggregation on the value
        /// dimension makes the metric non-additive. A weighted metric is additive. A metric with no
        /// value link is additive; GetAggregationKind reports Count for that case. Only after these
        /// checks does the link's transformation or derived field decide.
        /// </summary>
        public static bool IsAdditive(this StandardMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            // Runs first because any First, Last, Average, Max, Min or Sum time aggregation
            // overrides everything below. It yields null for Regular, for unlisted values, or when
            // the value dimension is not a MetricDimensionItem, and then the checks continue.
            EStatementType? specialTimeAggregation = metric.GetSpecialTimeAggregation();
            if (specialTimeAggregation != null)
            {
                return false;
            }
            // Comes before the transformation checks. A weighted metric, whose aggregation is an
            // Average, is therefore reported additive without consulting
            // AggregationKind.IsAdditive for Average.
            if (metric.IsWeighted())
            {
                return true;
            }
            MappingLink value = metric.Value();
            if (value == null)
            {
                return true;
            }
            // An aggregating SQL function is additive only when its kind is recognised and that
            // kind is additive. A non-aggregating transformation defers to the derived field: a
            // missing derived field means additive, and any aggregation kind found in its
            // expression means non-additive.
            var transform = value.Transformation();
            if (transform != null)
            {
                if (transform.IsAggregation)
                {
                    AggregationKind? aggregationKind = transform.SqlFunction.GetAggregationKind();
                    return aggregationKind != null && aggregationKind.Value.IsAdditive();
                }
                var derived1 = value.DerivedField(metric);
                if (derived1 == null)
                {
                    return true;
                }
                AggregationKind? aggregationKind2 = derived1.TransformationExpression.GetAggregationKind(metric);
                return aggregationKind2 == null;
            }
            // With no transformation, a missing derived field or a null expression counts as
            // additive, and otherwise the expression decides. For example, a plain column mapping
            // with no derived field returns true.
            var derived = value.DerivedField(metric);
            return derived?.TransformationExpression == null || derived.TransformationExpression.IsAdditive(metric);
        }

        /// <summary>
        /// Count definitions are additive; ratio and queue definitions are not. Timing definitions
        /// are additive only when they aggregate by Maximum or Minimum, so Average or any other
        /// AggregationType gives false. A null definition, or a definition class not listed, throws
        /// ArgumentException.
        /// </summary>
        public static bool IsAdditive(this ProcessMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            ProcessMetricDefinition definition = metric.Definition;
            if (definition == null)
            {
                throw new ArgumentException($"Metric`s definition is null: {metric}", nameof(metric));
            }
            if (definition is ProcessCountDefinition)
            {
                return true;
            }
            if (definition is ProcessRatioDefinition)
            {
                return false;
            }
            if (definition is ProcessTimingDefinition processTimingDefinition)
            {
                switch (processTimingDefinition.Aggregation)
                {
                    case AggregationType.Maximum:
                    case AggregationType.Minimum:
                        return true;

                    default:
                        return false;
                }
            }
            if (definition is ProcessQueueDefinition)
            {
                return false;
            }
            throw new ArgumentException($"Unsupported type of process metric definition: {definition.GetType()}", nameof(metric));
        }

        /// <summary>
        /// An auto metric stores its aggregation kind directly, so additivity is just that kind's
        /// own rule.
        /// </summary>
        internal static bool IsAdditive(this AutoMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            return metric.AggregationKind.IsAdditive();
        }

        /// <summary>
        /// Has the same dispatch shape as IsAdditive(Metric): derived and OLAP metrics never
        /// support an "others" group, and the rest delegate to their class overload.
        /// </summary>
        public static bool IsOthersSupported(this Metric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            MetricKind metricKind = metric.Kind();
            switch (metricKind)
            {
                case MetricKind.StandardOnDemand:
                case MetricKind.StandardSaved:
                    return ((StandardMetric)metric).IsOthersSupported();

                case MetricKind.ProcessOnDemand:
                    return ((ProcessMetric)metric).IsOthersSupported();

                case MetricKind.Derived:
                case MetricKind.Olap:
                    return false;

                case MetricKind.AutoMetric:
                    return ((AutoMetric)metric).IsOthersSupported();

                default:
                    throw metricKind.UnsupportedKind(metric);
            }
        }

        /// <summary>
        /// Unlike IsAdditive, both a weighted metric and a metric without a value link answer false
        /// here.
        /// </summary>
        public static bool IsOthersSupported(this StandardMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            if (metric.IsWeighted())
            {
                return false;
            }
            MappingLink value = metric.Value();
            if (value == null)
            {
                return false;
            }
            // An aggregating transformation defers to its aggregation kind, and an unrecognised
            // kind gives false. A non-aggregating transformation accepts a missing derived field
            // or expression as true; otherwise it asks the expression.
            var transform = value.Transformation();
            if (transform != null)
            {
                if (transform.IsAggregation)
                {
                    AggregationKind? aggregationKind = transform.SqlFunction.GetAggregationKind();
                    return aggregationKind != null && aggregationKind.Value.IsOthersSupported();
                }
                var derived1 = value.DerivedField(metric);
                return derived1?.TransformationExpression == null || derived1.TransformationExpression.IsOthersSupported(metric);
            }
            // Without a transformation the rule is reversed: a missing derived field or expression
            // gives false, whereas the branch above treats the same absence as true.
            var derived = value.DerivedField(metric);
            return derived?.TransformationExpression != null && derived.TransformationExpression.IsOthersSupported(metric);
        }

        /// <summary>
        /// Only count definitions qualify. A null Definition simply fails the type test and returns
        /// false, unlike IsAdditive(ProcessMetric), which throws for it.
        /// </summary>
        public static bool IsOthersSupported(this ProcessMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            return metric.Definition is ProcessCountDefinition;
        }

        /// <summary>
        /// The stored aggregation kind alone decides.
        /// </summary>
        internal static bool IsOthersSupported(this AutoMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            return metric.AggregationKind.IsOthersSupported();
        }

        /// <summary>
        /// Only standard and auto metrics can be weighted. Process, derived and OLAP metrics return
        /// false without inspecting anything.
        /// </summary>
        public static bool IsWeighted(this Metric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            MetricKind metricKind = metric.Kind();
            switch (metricKind)
            {
                case MetricKind.StandardOnDemand:
                case MetricKind.StandardSaved:
                    return ((StandardMetric)metric).IsWeighted();

                case MetricKind.ProcessOnDemand:
                    return false;

                case MetricKind.Derived:
                case MetricKind.Olap:
                    return false;

                case MetricKind.AutoMetric:
                    return ((AutoMetric)metric).IsWeighted();

                default:
                    throw metricKind.UnsupportedKind(metric);
            }
        }

        /// <summary>
        /// A standard metric is weighted when its value is aggregated by an Average. That is either
        /// an aggregating transformation whose SQL function maps to Average or, when there is no
        /// transformation, a derived-field expression that reports itself weighted. A
        /// non-aggregating transformation is never weighted.
        /// </summary>
        public static bool IsWeighted(this StandardMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            MappingLink value = metric.Value();
            var transform = value.Transformation();
            if (transform != null)
            {
                if (transform.IsAggregation)
                {
                    var aggregation = transform.SqlFunction.GetAggregationKind();
                    // Comparing a nullable kind with == gives false when the kind is null, so an
                    // unrecognised SQL function is not weighted.
                    return aggregation == AggregationKind.Average;
                }
                else
                {
                    return false;
                }
            }
            var derived = value.DerivedField(metric);
            return derived?.TransformationExpression != null && derived.TransformationExpression.IsWeighted(metric);
        }

        /// <summary>
        /// Average is the only aggregation kind that makes an auto metric weighted.
        /// </summary>
        internal static bool IsWeighted(this AutoMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            return metric.AggregationKind == AggregationKind.Average;
        }

        /// <summary>
        /// OLAP measures are always Float; the other kinds take their type from the class
        /// overloads.
        /// </summary>
        public static ETypeKind ResultType(this Metric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            MetricKind metricKind = metric.Kind();
            switch (metricKind)
            {
                case MetricKind.StandardOnDemand:
                case MetricKind.StandardSaved:
                    return ((StandardMetric)metric).ResultType();

                case MetricKind.ProcessOnDemand:
                    return ((ProcessMetric)metric).ResultType();

                case MetricKind.Derived:
                    return ((DerivedMetric)metric).ResultType();

                case MetricKind.Olap:
                    return ETypeKind.Float;

                case MetricKind.AutoMetric:
                    return ((AutoMetric)metric).ResultType();

                default:
                    throw metricKind.UnsupportedKind(metric);
            }
        }

        /// <summary>
        /// The result type is the declared Type of the value dimension, found by indexing
        /// Dimensions with ValueDimensionId.
        /// </summary>
        public static ETypeKind ResultType(this StandardMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            return metric.Dimensions[metric.ValueDimensionId].Type;
        }

        /// <summary>
        /// Counts and queue measures give Int, and ratios give Float. Timing definitions give Int
        /// unless they average: a Maximum timing gives Int, an Average timing gives Float.
        /// </summary>
        public static ETypeKind ResultType(this ProcessMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            ProcessMetricDefinition definition = metric.Definition;
            if (definition is ProcessCountDefinition)
            {
                return ETypeKind.Int;
            }
            if (definition is ProcessRatioDefinition)
            {
                return ETypeKind.Float;
            }
            if (definition is ProcessTimingDefinition timingDefinition)
            {
                return timingDefinition.Aggregation != AggregationType.Average ? ETypeKind.Int : ETypeKind.Float;
            }
            if (definition is ProcessQueueDefinition)
            {
                return ETypeKind.Int;
            }
            throw new ArgumentException($"Unsupported type of process metric definition: {definition.GetType()}", nameof(metric));
        }

        /// <summary>
        /// Passes both the aggregation statement and the value's type to RecordRollUpHelper, so the
        /// result type can depend on the aggregation applied as well as on the input type.
        /// </summary>
        internal static ETypeKind ResultType(this AutoMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            return RecordRollUpHelper.ResultType(metric.Aggregation, metric.Value.Type);
        }

        /// <summary>
        /// Derived metrics always report Float, whatever their inputs are.
        /// </summary>
        public static ETypeKind ResultType(this DerivedMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            return ETypeKind.Float;
        }

        /// <summary>
        /// Returns the type of the weight dimension, or null when the metric has no weight.
        /// Process, derived and OLAP metrics are never weighted, so they always give null.
        /// </summary>
        public static ETypeKind? WeightType(this Metric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            MetricKind metricKind = metric.Kind();
            switch (metricKind)
            {
                case MetricKind.StandardOnDemand:
                case MetricKind.StandardSaved:
                    return ((StandardMetric)metric).WeightType();

                case MetricKind.ProcessOnDemand:
                    return null;

                case MetricKind.Derived:
                case MetricKind.Olap:
                    return null;

                case MetricKind.AutoMetric:
                    return ((AutoMetric)metric).WeightType();

                default:
                    throw metricKind.UnsupportedKind(metric);
            }
        }

        /// <summary>
        /// Gives null unless IsWeighted is true; otherwise it gives the Type of the dimension at
        /// WeightDimensionId. The cast to ETypeKind? gives both branches of the conditional a
        /// common type.
        /// </summary>
        public static ETypeKind? WeightType(this StandardMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            return !metric.IsWeighted() ? null : (ETypeKind?)metric.Dimensions[metric.WeightDimensionId].Type;
        }

        /// <summary>
        /// Returns null for every auto metric; no weight dimension is read.
        /// </summary>
        internal static ETypeKind? WeightType(this AutoMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            metric.IsWeighted();
            return null;
        }

        /// <summary>
        /// Returns how values combine when rolled up. Null means no single aggregation applies, as
        /// for derived and OLAP metrics.
        /// </summary>
        public static AggregationKind? GetAggregationKind(this Metric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            MetricKind metricKind = metric.Kind();
            switch (metricKind)
            {
                case MetricKind.StandardOnDemand:
                case MetricKind.StandardSaved:
                    return ((StandardMetric)metric).GetAggregationKind();

                case MetricKind.ProcessOnDemand:
                    return ((ProcessMetric)metric).GetAggregationKind();

                case MetricKind.Derived:
                case MetricKind.Olap:
                    return null;

                case MetricKind.AutoMetric:
                    return ((AutoMetric)metric).GetAggregationKind();

                default:
                    throw metricKind.UnsupportedKind(metric);
            }
        }

        /// <summary>
        /// A metric without a value link reports Count. An aggregating transformation maps its SQL
        /// function to a kind, and a non-aggregating one gives null. With no transformation, the
        /// derived-field expression decides, and the result is null when there is no expression.
        /// </summary>
        public static AggregationKind? GetAggregationKind(this StandardMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            MappingLink value = metric.Value();
            if (value == null)
            {
                return AggregationKind.Count;
            }
            var transform = value.Transformation();
            if (transform != null)
            {
                return transform.IsAggregation ? transform.SqlFunction.GetAggregationKind() : null;
            }
            var derived = value.DerivedField(metric);
            return derived?.TransformationExpression == null ? null : derived.TransformationExpression.GetAggregationKind(metric);
        }

        /// <summary>
        /// Counts sum, ratios have no aggregation (null), and timing and queue definitions map by
        /// their own setting. A null Definition is rejected up front with
        /// InvalidOperationException, and so is an unknown definition class or enum value.
        /// </summary>
        public static AggregationKind? GetAggregationKind(this ProcessMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            if (metric.Definition == null)
            {
                throw new InvalidOperationException($"{nameof(ProcessMetric)}::{nameof(ProcessMetric.Definition)} == null");
            }
            if (metric.Definition is ProcessCountDefinition)
            {
                return AggregationKind.Sum;
            }
            if (metric.Definition is ProcessTimingDefinition processTimingDefinition)
            {
                // Maps timing Average, Maximum and Minimum to Average, Max and Min. Any other
                // AggregationType throws here, whereas IsAdditive(ProcessMetric) just returns
                // false for it.
                return processTimingDefinition.Aggregation switch
                {
                    AggregationType.Average => AggregationKind.Average,
                    AggregationType.Maximum => AggregationKind.Max,
                    AggregationType.Minimum => AggregationKind.Min,
                    _ => throw new InvalidOperationException(string.Format("Unsupported {0}::{1} = {2}", nameof(ProcessTimingDefinition), nameof(ProcessTimingDefinition.Aggregation), processTimingDefinition.Aggregation)),
                };
            }
            if (metric.Definition is ProcessQueueDefinition processQueueDefinition)
            {
                // Queue lengths are combined by summing; queue ages by taking the
                // maximum.
                return processQueueDefinition.Measure switch
                {
                    ProcessQueueMeasure.Length => AggregationKind.Sum,
                    ProcessQueueMeasure.Age => AggregationKind.Max,
                    _ => throw new InvalidOperationException(string.Format("Unsupported {0}::{1} = {2}", nameof(ProcessQueueDefinition), nameof(ProcessQueueDefinition.Measure), processQueueDefinition.Measure)),
                };
            }
            if (metric.Definition is ProcessRatioDefinition)
            {
                return null;
            }
            throw new InvalidOperationException(string.Format("Unsupported {0}::{1} = {2}", nameof(ProcessMetric), nameof(ProcessMetric.Definition), metric.Definition.GetType()));
        }

        /// <summary>
        /// The stored kind is returned unchanged, including a null one.
        /// </summary>
        internal static AggregationKind? GetAggregationKind(this AutoMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            return metric.AggregationKind;
        }

        /// <summary>
        /// Only the OnDemand saving mode makes a record virtual; every other EEventSavingMode value
        /// counts as stored.
        /// </summary>
        public static bool IsVirtual(this LightRecordDocument record)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }
            switch (record.SaveEventToRepository)
            {
                // Records that are not stored, only queried on demand, are virtual.
                case EEventSavingMode.OnDemand:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// True when the record's DBMapping holds a custom query part with non-empty text.
        /// CustomQuery returns string.Empty when there is none, so the empty test covers both
        /// cases.
        /// </summary>
        public static bool UseCustomQuery(this RecordDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            return !string.IsNullOrEmpty(document.CustomQuery());
        }

        /// <summary>
        /// Walks all mapping sources, entering a child document only when its StoreDataToDatabase
        /// is not true. A document that is not a mapping document gives null there, which also
        /// passes the test. The result is whether any visited source reads from an on-demand record
        /// that uses a custom query.
        /// </summary>
        public static bool HasCustomQueries(this IDBMappingDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            var sources = from item in document.AllSources(item => (item.SourceDocument.Document as IDBMappingDocument)?.StoreDataToDatabase != true)
                          select new { item, record = item.SourceDocument.Document as RecordDocument };
            // The Select(a => 1).Any() chain is true as soon as one element passes the filter.
            // Enumeration stops at the first match, so the lazy walk in AllSources leaves the
            // remaining sources unvisited.
            return sources.Where(a => a.record != null && a.record.IsOnDemand() && a.record.UseCustomQuery()).Select(a => 1).Any();
        }

        /// <summary>
        /// Returns the QueryStr of the first query part marked IsCustom. It returns string.Empty
        /// when the mapping has no query description, has no custom part, or that part's text is
        /// null.
        /// </summary>
        public static string CustomQuery(this RecordDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            return document.DBMapping.QueryDescription?.PartDescriptions.OrEmpty()
                .Where(item => item.IsCustom).Select(item => item.QueryStr).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// A metric is virtual exactly when it is not stored. Unlike IsOnDemand(Metric), this does
        /// not also require the metric to be a mapping document.
        /// </summary>
        public static bool IsVirtual(this Metric value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            return !value.StoreDataToDatabase;
        }

        /// <summary>
        /// Returns the granulation's InitialInterval. Missing StorageSettings or a missing
        /// Granulation each throw ArgumentException, naming which one was absent.
        /// </summary>
        public static ETimeInterval CalculationInterval(this IStorableDocument value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            if (value.StorageSettings == null)
            {
                throw new ArgumentException("StorageSettings == null", nameof(value));
            }
            if (value.StorageSettings.Granulation == null)
            {
                throw new ArgumentException("StorageSettings.Granulation == null", nameof(value));
            }
            return value.StorageSettings.Granulation.InitialInterval;
        }

        /// <summary>
        /// Only stored metrics have a calculation interval, so an on-demand metric throws. The cast
        /// to IStorableDocument selects the overload above instead of calling this one again; a
        /// metric class that does not implement that interface throws InvalidCastException.
        /// </summary>
        public static ETimeInterval CalculationInterval(this Metric value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            if (!value.StoreDataToDatabase)
            {
                throw new ArgumentException("StoreDataToDatabase == false", nameof(value));
            }
            return ((IStorableDocument)value).CalculationInterval();
        }

        /// <summary>
        /// Finds the SQL aggregation call in the expression, skipping transformations, and returns
        /// its only argument. When no aggregation is found, "function?.Arguments.Count" is null,
        /// null != 1 is true, and the result is null. An aggregation with zero or two arguments
        /// also gives null.
        /// </summary>
        public static ISqlExpression GetAggregationArgument(ISqlCode expression, ConnectionInformation connection)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }
            var function = SqlAggregationFinder.FindWithoutTransformations(expression, connection);
            if (function?.Arguments.Count != 1)
            {
                return null;
            }
            return function.Arguments[0];
        }

        /// <summary>
        /// Translates the value dimension's TimeAggregation into the matching event statement type.
        /// When the value dimension is not a MetricDimensionItem, or its TimeAggregation is Regular
        /// or any unlisted value, the result is null, which IsAdditive reads as no special time
        /// aggregation.
        /// </summary>
        public static EStatementType? GetSpecialTimeAggregation(this StandardMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            var item = metric.Dimensions[metric.ValueDimensionId] as MetricDimensionItem;
            if (item == null)
            {
                return null;
            }
            switch (item.TimeAggregation)
            {
                case TimeAggregationKind.First:
                    return EStatementType.FirstFunctionForEvent;

                case TimeAggregationKind.Last:
                    return EStatementType.LASTFunctionForEvent;

                case TimeAggregationKind.Average:
                    return EStatementType.MEANFunctionForEvent;

                case TimeAggregationKind.Max:
                    return EStatementType.MaximumFunctionForEvent;

                case TimeAggregationKind.Min:
                    return EStatementType.MinimumFunctionForEvent;

                case TimeAggregationKind.Sum:
                    return EStatementType.SUMFunctionForEvent;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Asks GetAggregationKind first and checks transformation names only when that gives null.
        /// A metric without a value link never reaches the name lookup, because GetAggregationKind
        /// has already returned Count for it.
        /// </summary>
        public static AggregationKind? GetAggregationKindForNode(this StandardMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            var kind = metric.GetAggregationKind();
            if (kind != null)
            {
                return kind;
            }
            var transform = metric.Value().Transformation();
            if (transform != null)
            {
                // Matching is exact and case-sensitive: "Median" maps to Median, but "MEDIAN"
                // falls through to null, and so does any other name.
                switch (transform.Name)
                {
                    case "FIRST":
                        return AggregationKind.First;

                    case "LAST":
                        return AggregationKind.Last;

                    case "Median":
                        return AggregationKind.Median;

                    case "Percentile":
                        return AggregationKind.Percentile;

                    case "SPREAD":
                        return AggregationKind.Spread;
                }
            }
            return null;
        }

        /// <summary>
        /// Works like GetSpecialTimeAggregation but returns an AggregationKind and is stricter. The
        /// value dimension is cast directly, so a non-MetricDimensionItem throws
        /// InvalidCastException. An unlisted TimeAggregation also throws, and Regular is the only
        /// value that gives null.
        /// </summary>
        public static AggregationKind? GetSpecialTimeAggregationKind(this StandardMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            var item = (MetricDimensionItem)metric.Dimensions[metric.ValueDimensionId];
            switch (item.TimeAggregation)
            {
                case TimeAggregationKind.Regular:
                    return null;

                case TimeAggregationKind.First:
                    return AggregationKind.First;

                case TimeAggregationKind.Last:
                    return AggregationKind.Last;

                case TimeAggregationKind.Average:
                    return AggregationKind.Average;

                case TimeAggregationKind.Min:
                    return AggregationKind.Min;

                case TimeAggregationKind.Max:
                    return AggregationKind.Max;

                case TimeAggregationKind.Sum:
                    return AggregationKind.Sum;

                default:
                    throw new InvalidOperationException($"TimeAggregation \"{item.TimeAggregation}\" is not supported.");
            }
        }

        /// <summary>
        /// An empty or null dimension id means the role is not mapped. That case returns null
        /// without calling FindLink.
        /// </summary>
        private static MappingLink OptionalLink(this StandardMetric document, string dimensionId)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            if (string.IsNullOrEmpty(dimensionId))
            {
                return null;
            }
            return document.FindLink(dimensionId);
        }

        /// <summary>
        /// Time, Value and Weight each resolve the dimension id held in their matching property
        /// through OptionalLink, so any of the three can return null.
        /// </summary>
        public static MappingLink Time(this StandardMetric document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            return document.OptionalLink(document.TimeDimensionId);
        }

        public static MappingLink Value(this StandardMetric document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            return document.OptionalLink(document.ValueDimensionId);
        }

        public static MappingLink Weight(this StandardMetric document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            return document.OptionalLink(document.WeightDimensionId);
        }

        /// <summary>
        /// True when the value link's derived field contains a percentile call, as found by the
        /// query builder's PercentileFinder. No value link, or no derived field, gives false.
        /// </summary>
        public static bool IsPercentile(this StandardMetric document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            var derived = document.Value()?.DerivedField(document);
            return derived != null && OnDemandMetricQueryBuilder<StandardMetric>.PercentileFinder.HasPercentile(derived.TransformationExpression);
        }

        /// <summary>
        /// For auto metrics, only the median statement counts as a percentile.
        /// </summary>
        internal static bool IsPercentile(this AutoMetric document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            return document.Aggregation == EStatementType.MedianFunctionForEvent;
        }

        /// <summary>
        /// Delegates to the statement type's own IsFirstLast check.
        /// </summary>
        internal static bool IsFirstLast(this AutoMetric document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            return document.Aggregation.IsFirstLast();
        }

        /// <summary>
        /// Compares the value link's transformation name with exactly "FIRST" and "LAST", the same
        /// names GetAggregationKindForNode maps to First and Last.
        /// </summary>
        public static bool IsFirstLast(this StandardMetric document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            var transform = document.Value().Transformation();
            return transform != null && (transform.Name == "FIRST" || transform.Name == "LAST");
        }

        /// <summary>
        /// Looks up an optimized query whose definition equals the one built from the drill-down
        /// values and filter keys. A drill-down on a process key returns null, while no match
        /// returns string.Empty, so the two cases differ; HasCustomQuery treats both as false.
        /// </summary>
        public static string FindCustomQuery(this StandardMetric document, ICollection<ColumnDrillDown> drilldowns, IEnumerable<string> filterKeys = null)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            if (drilldowns == null)
            {
                throw new ArgumentNullException(nameof(drilldowns));
            }
            if (drilldowns.Any(item => item.Key.IsProcess))
            {
                return null;
            }
            var values = drilldowns.Select(item => item.GetValue());
            var filter = ExternalKPI.QueryDefinition.Create(values, filterKeys);
            // The static Equals tolerates a null Definition and otherwise uses the definition
            // type's Equals. Only entries with UseQuery set are eligible, and the first one in
            // OptimizedQueries order wins.
            return document.OptimizedQueries.Where(item => item.UseQuery && Equals(item.Definition, filter)).Select(item => item.Query).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// Has no null check of its own; FindCustomQuery checks the document and the drill-downs.
        /// </summary>
        public static bool HasCustomQuery(this StandardMetric document, ICollection<ColumnDrillDown> drilldowns, IEnumerable<string> filterKeys = null)
        {
            return !string.IsNullOrEmpty(document.FindCustomQuery(drilldowns, filterKeys));
        }

        /// <summary>
        /// An explicit Scale on the item takes priority, and ETimeInterval.Default means none was
        /// set. In that case the cast to Metric picks CalculationInterval(Metric), which throws for
        /// a metric that is not stored.
        /// </summary>
        public static ETimeInterval PreAggregationScale(this StandardMetric metric, MpatItem item)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            if (item == null)
            {
                throw new ArgumentException(nameof(item));
            }
            if (item.Scale != ETimeInterval.Default)
            {
                return item.Scale;
            }
            return ((Metric)metric).CalculationInterval();
        }

        /// <summary>
        /// The null-conditional makes any non-record, non-metric document compare null with
        /// OnDemand, which is false.
        /// </summary>
        public static bool IsOnDemand(this IDBMappingDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            // Only records carry a saving mode; a metric is on demand when it is not stored, other
            // mapping documents (translation tables, R models) are stored.
            return document is Metric metric ? metric.IsOnDemand() : (document as LightRecordDocument)?.SaveEventToRepository == EEventSavingMode.OnDemand;
        }

        /// <summary>
        /// Needs both conditions: a non-stored metric that does not implement IDBMappingDocument is
        /// not on demand.
        /// </summary>
        public static bool IsOnDemand(this Metric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            return !metric.StoreDataToDatabase && metric is IDBMappingDocument;
        }

        /// <summary>
        /// A source is on demand when the document it reads from is an on-demand mapping document.
        /// A document that is not an IDBMappingDocument never is.
        /// </summary>
        private static bool IsOnDemand(this DBMappingSourceBase source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (!(source.SourceDocument.Document is IDBMappingDocument mappingDocument))
            {
                return false;
            }
            return mappingDocument.IsOnDemand();
        }

        /// <summary>
        /// Takes the deploy connection from the reader parameters. The document is null-checked by
        /// the overload it calls.
        /// </summary>
        public static ConnectionInformation GetOnDemandConnection(this IDBMappingDocument document, ReaderParameters parameters)
        {
            if  (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            return document.GetOnDemandConnection(parameters.ConnectionInformation);
        }

        /// <summary>
        /// Chooses the connection for an on-demand query. Each mapping source contributes a
        /// connection: through recursion for on-demand child documents, otherwise from its data
        /// source. FindExternalConnection then compares neighbours. If a pair cannot share one
        /// query, deploy is used; otherwise the last connection produced is used, or deploy when
        /// that one is null.
        /// </summary>
        public static ConnectionInformation GetOnDemandConnection(this IDBMappingDocument document, ConnectionInformation deploy, OnDemandTables onDemandTables = null)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            if (deploy == null)
            {
                throw new ArgumentNullException(nameof(deploy));
            }

            if (onDemandTables != null)
            {
                //Если запрошенный документ есть в списке OnDemand, то connection для него один
                if (onDemandTables.TryGetTable(document.Id, out TableDescription tableDescription))
                    return deploy;
            }

            // A document without root sources has nothing to compare, so deploy is returned
            // directly.
            if (document.DBMapping.RootSources.Count == 0)
            {
                return deploy;
            }
            // The Select is lazy, so recursion into child documents happens only as
            // FindExternalConnection enumerates, and it stops at the first incompatible pair.
            var connections = MappingSources(document).Select(item =>
            {
                ConnectionInformation onDemandConnection = null;
                if (item.IsOnDemand())
                {
                    // Passing the same onDemandTables down lets a listed child document return
                    // deploy immediately.
                    onDemandConnection = GetOnDemandConnection((IDBMappingDocument)item.SourceDocument.Document, deploy, onDemandTables);
                }
                // When the recursion gives null, the source's own data source connection is used;
                // a source without a data source contributes null.
                return onDemandConnection ?? item.GetDataSource()?.Connection;
            });
            var (connection, found) = FindExternalConnection(connections);
            return found ? deploy : (connection ?? deploy);
        }

        /// <summary>
        /// Builds the same per-source connection list as GetOnDemandConnection, but without
        /// onDemandTables. It reports true when no neighbouring pair of connections fails to share
        /// a query, so a mapping with no sources, which yields no connections, also gives true.
        /// </summary>
        public static bool HasSingleSource(this IDBMappingDocument document, ConnectionInformation deploy)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            var tuples = MappingSources(document).Select(item =>
            {
                return new
                {
                    item,
                    onDemandItem = item.IsOnDemand() ? (IDBMappingDocument)item.SourceDocument.Document : null,
                };
            });
            var sources = tuples.Select(item => item.onDemandItem?.GetOnDemandConnection(deploy) ?? item.item.GetDataSource().Connection);
            var (connection, found) = FindExternalConnection(sources);
            return !found;
        }

        /// <summary>
        /// Compares each connection only with the one before it, using
        /// QueryExtensions.CanMakeSingleQuery, and skips the check while the previous connection is
        /// null. At the first incompatible pair it returns the earlier connection with found set to
        /// true. Otherwise it returns the last connection with found set to false, or (null, false)
        /// for an empty sequence. For example, [A, A, B] where B cannot join A gives (A, true), and
        /// [A, A] gives (A, false).
        /// </summary>
        private static (ConnectionInformation connection, bool found) FindExternalConnection(IEnumerable<ConnectionInformation> connections)
        {
            if (connections == null)
            {
                throw new ArgumentNullException(nameof(connections));
            }
            ConnectionInformation externalConnection = null;
            foreach (var item in connections)
            {
                if (externalConnection != null && !QueryExtensions.CanMakeSingleQuery(item, externalConnection, null))
                {
                    return (externalConnection, true);
                }
                externalConnection = item;
            }
            return (externalConnection, false);
        }

        /// <summary>
        /// Проверяет, есть ли в БД источник, к которому относится <paramref name="rootSource"/>
        /// </summary>
        /// <param name="rootSource"></param>
        /// <returns></returns>
        public static DataSource GetOnDemandDataSource(this DBMappingSourceBase rootSource)
        {
            if (rootSource == null)
            {
                throw new ArgumentNullException(nameof(rootSource));
            }
            // A table source returns its own data source. A record source is followed through its
            // first root source, recursively, but only when the record is on demand, so a chain of
            // on-demand records ends at the table beneath it. A stored record, an on-demand record
            // without root sources, and any other document all give null.
            switch (rootSource.SourceDocument.Document)
            {
                case DataSourceTable table:
                    return rootSource.GetDataSource();

                case RecordDocument recordDocument:
                    {
                        if (recordDocument.IsOnDemand())
                        {
                            var recordSources = recordDocument.DBMapping.RootSources;
                            if (recordSources.Count > 0)
                            {
                                return GetOnDemandDataSource(recordSources[0]);
                            }
                        }
                        break;
                    }
            }
            return null;
        }

        /// <summary>
        /// Decides whether a dimension may appear in a GROUP BY of the document's query. A stored
        /// database field always qualifies. Otherwise the link is found, through the named root
        /// source if one is given and falling back to the whole document. Unmapped and derived
        /// fields are refused. A join of several root sources accepts any plain field when no root
        /// source is named. The remaining plain fields qualify only from a non-stored standard
        /// metric, unless preloaded, or from an on-demand record.
        /// </summary>
        public static bool CanUseInsideGroupBy(this IDBMappingDocument document, string dimensionId, string rootSourceAliasOrName = null, bool onDemandIsPreloaded = false)
        {
            if (dimensionId == null)
            {
                throw new ArgumentNullException(nameof(dimensionId));
            }
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // Checked first, so stored fields never reach the link analysis below.
            if (document.HasDatabaseField(dimensionId, rootSourceAliasOrName, onDemandIsPreloaded))
                return true;

            // Computed before the link lookup but used only after the derived-field test.
            bool isJoinRootSource = document.DBMapping.RootSources.Count > 1;

            //Ищем мапинг нужного поля в mappingsHolder'е
            MappingLink mappingLink;
            if (string.IsNullOrEmpty(rootSourceAliasOrName))
            {
                mappingLink = document.FindLink(dimensionId);
            }
            else
            {
                var mappingSource = document.FindMappingSource(new[] { rootSourceAliasOrName });
                // An alias that matches no mapping source is not an error; the lookup falls back
                // to the document-wide FindLink.
                mappingLink = mappingSource != null ? mappingSource.FindLink(dimensionId, null) : document.FindLink(dimensionId);
            }
            if (mappingLink == null)
                return false;

            // Derived fields are refused even when they come from an on-demand source.
            if (mappingLink.IsDerived(document))
                return false;

            if (isJoinRootSource && string.IsNullOrEmpty(rootSourceAliasOrName))
                return true;


            // The link's source document is tested by class below; any class other than
            // StandardMetric and RecordDocument ends in false.
            IIdentifiable metric = mappingLink.MappingSource(document).SourceDocument.Document;

            if (metric is StandardMetric standardMetric)
            {
                if (!standardMetric.StoreDataToDatabase
                    && !onDemandIsPreloaded)
                    return true;
            }

            if (metric is RecordDocument recordDocument)
            {
                if (recordDocument.IsOnDemand())
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// Checks if exist DatabaseField in provided Document
        /// </summary>
        /// <param name="document">Document for analize</param>
        /// <param name="dimensionId">Id of dimension in <paramref name="document"/> or its <paramref name="rootSourceAliasOrName"/> </param>
        /// <param name="rootSourceAliasOrName">Alias form <seealso cref="DBMappingSourceBase.Alias"/> or <seealso cref="RootDataItem.SourceDataItemName"/> for distincting. Function search root sources with corresponding alias or names if this parameter pased. And if it not exist for <paramref name="document"/> - searches using other dimensionId-algorythm with <paramref name="document"/></param>
        /// <param name="onDemandIsPreloaded">Can be used for <see cref="StandardMetric"/> which follows to another <see cref="StandardMetric"/> with <see cref="StandardMetric.StoreDataToDatabase"/> == <see langword="false"/> <para> If <see langword="true"/> - Funtion will be search field all through mapping from without stop on this document</para></param>
        /// <returns><see langword="true"/> if the field with <paramref name="dimensionId"/> is mapped in <paramref name="document"/> and comes from a source that is not on demand</returns>
        public static bool HasDatabaseField(this IDBMappingDocument document, string dimensionId, string rootSourceAliasOrName = null, bool onDemandIsPreloaded = false)
        {
            if (dimensionId == null)
            {
                throw new ArgumentNullException(nameof(dimensionId));
            }
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            // preloaded never changes inside the loop, so once it is true, every document along
            // the chain counts as stored.
            bool preloaded = onDemandIsPreloaded;
            // Each pass finds the link for the current id and document, then either answers or
            // moves on to the source document and the source field. A field carried through
            // several on-demand layers is followed this way until a stored source or a dead end is
            // reached.
            while (true)
            {
                //Ищем мапинг нужного поля в mappingsHolder'е
                MappingLink mappingLink;
                if (string.IsNullOrEmpty(rootSourceAliasOrName))
                {
                    mappingLink = document.FindLink(dimensionId);
                }
                else
                {
                    var mappingSource = document.FindMappingSource(new[] { rootSourceAliasOrName });
                    mappingLink = mappingSource != null ? mappingSource.FindLink(dimensionId, null) : document.FindLink(dimensionId);
                }
                if (mappingLink == null)
                    return false;

                var doc = mappingLink.MappingSource(document).SourceDocument.Document;
                var dbMappingDocument = doc as IDBMappingDocument;
                // A source that is not a mapping document counts as stored, and so does any
                // mapping document that is not on demand.
                bool isStored = (dbMappingDocument == null) || !dbMappingDocument.IsOnDemand();
                isStored |= preloaded;

                // For a derived field, the field operands of its expression are collected. With no
                // operands the answer is false, and with a stored source it is true. With several
                // operands it is true if any one of them is a database field of the source
                // document. With a single operand the loop continues on that field in the source
                // document, and the alias is cleared because it belonged to the previous document.
                var derivedField = mappingLink.DerivedField(document);
                if (derivedField != null)
                {
                    var fields = new List<FieldOperand>();
                    var fieldOperandFinder = new FieldOperandFinder(item => fields.Add(item));
                    fieldOperandFinder.Find(document, derivedField.TransformationExpression);
                    if (!fields.Any())
                        return false;

                    if (isStored)
                        return true;

                    if (fields.Count > 1)
                    {
                        // dbMappingDocument cannot be null here, because a null one makes isStored
                        // true and returns above. These recursive calls use the default arguments,
                        // so preloaded is not passed on to them.
                        return fields.Where(item => dbMappingDocument.HasDatabaseField(item.FieldId)).Select(item => 1).Any();
                    }
                    dimensionId = fields.Single().FieldId;
                    rootSourceAliasOrName = null;
                    document = dbMappingDocument;
                    continue;
                }

                if (isStored)
                    return true;
                
                //Если находим мапинг на БД документ, то для опрашивания значений с него нужно использовать не Id искомого поля, а Id поля в мапингсхолдере
                dimensionId = mappingLink.Source;
                // The cast cannot fail: a doc that is not a mapping document made isStored true,
                // and the method returned above.
                document = (IDBMappingDocument)doc;
            }
        }

        /// <summary>
        /// A null derived field and one whose expression passes the expression's own IsNullOrEmpty
        /// extension both count as empty.
        /// </summary>
        public static bool IsNullOrEmpty(this DerivedField derived)
        {
            return (derived == null || derived.TransformationExpression.IsNullOrEmpty());
        }

        /// <summary>
        /// Standard, auto and process metrics map to Metric, records to Record, and translation
        /// tables to TranslationTable, each with a null second argument. Any other class throws. A
        /// null document fails every type test and also ends in the ArgumentException.
        /// </summary>
        public static ObjectId GetObjectId(this IDBMappingDocument document)
        {
            if (document is StandardMetric || document is AutoMetric || document is ProcessMetric)
            {
                return ObjectId.Metric(((IIdentifiable)document).Id, null);
            }
            if (document is RecordDocument)
            {
                return ObjectId.Record(((IIdentifiable)document).Id, null);
            }
            if (document is TranslationTable)
            {
                return ObjectId.TranslationTable(((IIdentifiable)document).Id, null);
            }
            throw new ArgumentException($"Can't create ObjectId for {nameof(IDBMappingDocument)} {document}");
        }

        /// <summary>
        /// Lazily yields every source in the document's tree of root and joined sources, in
        /// TreeAsEnumerable order. After each source it yields all sources of the document that
        /// source reads from, recursively, when getChildren is null or returns true for that
        /// source. A source is always yielded before its child document's sources, so a caller that
        /// stops early skips the rest.
        /// </summary>
        public static IEnumerable<DBMappingSourceBase> AllSources(this IDBMappingDocument document, Func<DBMappingSourceBase, bool> getChildren = null)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            IEnumerable<DBMappingSourceBase> sources =
                document.DBMapping.RootSources.TreeAsEnumerable(item => item.JoinedSources);
            foreach (var source in sources)
            {
                yield return source;
                // The filter is tested on the source itself, and the same filter is passed down,
                // so it applies at every depth.
                if (getChildren == null || getChildren.Invoke(source))
                {
                    if (source.SourceDocument.Document is IDBMappingDocument childDocument)
                    {
                        foreach (var inner in childDocument.AllSources(getChildren))
                        {
                            yield return inner;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Descends only through on-demand sources and keeps only the stored ones. Suppose metric M
        /// reads on-demand record R, which reads table T, and M also joins stored metric S. The
        /// result is then the sources reading T and S: R's source is dropped, and S's own sources
        /// are never visited.
        /// </summary>
        public static IEnumerable<DBMappingSourceBase> AllStoredSources(this IDBMappingDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            return document.AllSources(item => item.IsOnDemand()).Where(item => !item.IsOnDemand());
        }

        /// <summary>
        /// Covers only this document's own tree of root and joined sources. Unlike AllSources, it
        /// never enters the documents those sources read from.
        /// </summary>
        public static IEnumerable<DBMappingSourceBase> MappingSources(this IDBMappingDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            return document.DBMapping.RootSources.TreeAsEnumerable(item => item.JoinedSources);
        }

        /// <summary>
        /// Walks the joined-source tree under a single source, handing returnRoot, true by default,
        /// to RootAsEnumerable.
        /// </summary>
        public static IEnumerable<DBMappingSourceBase> MappingSources(this DBMappingSourceBase mapping, bool returnRoot = true)
        {
            if (mapping == null)
            {
                throw new ArgumentNullException(nameof(mapping));
            }
            return mapping.RootAsEnumerable(item => item.JoinedSources, returnRoot);
        }

        /// <summary>
        /// An OLAP document filters by time only when it names a date-time field.
        /// </summary>
        public static bool UseTimeFilter(this OlapDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            return !string.IsNullOrEmpty(document.DateTimeField);
        }

        /// <summary>
        /// Returns null when time filtering is off. Otherwise it looks up the dimension field whose
        /// id is stored in the date format chosen for the frequency, and TimeFieldFormat throws
        /// when no such format exists.
        /// </summary>
        public static DataSourceOlapField TimeField(this OlapDocument document, ETimeInterval frequency)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            if (!document.UseTimeFilter())
            {
                return null;
            }
            var format = document.TimeFieldFormat(frequency);
            return document.DimensionFields().GetField(format.FieldId);
        }

        public static OlapDrillDownTimeFormat TimeFieldFormat(this OlapDocument document, ETimeInterval frequency)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            // Prefers the format registered for the requested frequency and falls back to the
            // ETimeInterval.Default entry. A frequency without its own entry therefore gets the
            // Default format, and only when both are missing does it throw.
            var format = document.ApplyedDateFormat.GetItemOrDefault(frequency) ?? document.ApplyedDateFormat.GetItemOrDefault(ETimeInterval.Default);
            if (format == null)
            {
                throw new ArgumentException(string.Format("Time format \"{0}\" for OLAP document {1} is not found.", frequency, document.Name));
            }
            return format;
        }

        /// <summary>
        /// Parser of the current row's date for a timed drill-down: the time levels are read from
        /// the reader's columns, the year level's column first (see OlapTimeFormats.GetParser).
        /// </summary>
        public static Func<DateTime> CreateParser(this OlapDocument document, System.Data.IDataReader reader, ETimeInterval interval)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }
            // The year field is always resolved with Year1, whatever interval is requested. Its
            // FullName is matched as a case-insensitive prefix of the reader's column names, and
            // the first match gives the index at which the time columns start. First throws
            // InvalidOperationException when no column matches.
            var yearField = document.TimeField(ETimeInterval.Year1);
            var yearStart = Enumerable.Range(0, reader.FieldCount)
                .First(index => reader.GetName(index).StartsWith(yearField.FullName, StringComparison.OrdinalIgnoreCase));
            var parse = OlapTimeFormats.GetParser(document, interval, yearStart);
            // The delegate reads whichever row the reader is positioned on when it is called, not
            // the row at creation time. It allocates a fresh array, sized to the current
            // FieldCount, on each call.
            return () =>
            {
                var values = new object[reader.FieldCount];
                reader.GetValues(values);
                return parse(values);
            };
        }

        /// <summary>
        /// Looks up the metric's Measure among the measure fields of the given document's cube.
        /// </summary>
        public static DataSourceOlapField MeasureField(this OlapMetric metric, OlapDocument document)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            return document.MeasureFields().GetField(metric.Measure);
        }

        /// <summary>
        /// MeasureFields and DimensionFields both read the field lists of OlapCube.Document, so the
        /// two always come from the same cube document.
        /// </summary>
        public static DataSourceOlapFieldList MeasureFields(this OlapDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            return document.OlapCube.Document.Measures;
        }

        public static DataSourceOlapFieldList DimensionFields(this OlapDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            return document.OlapCube.Document.Dimentions;
        }
    }
}
