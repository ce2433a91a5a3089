/*
 * Works out the MetadataType of a query series by passing the type through a fixed chain of
 * stages: the source type, aggregation, history, moving average, percentile rank and absent-value
 * fill. The order of the Stages table defines the chain. Building any stage also builds every
 * stage before it, down to DimensionTypeStage, and all of them share a single BuilderState. Asking
 * a stage for its output type recomputes the chain from the source upward, with each stage
 * changing the type it receives. The public methods build a fresh state and return the type either
 * before or after a chosen stage, or after the last stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components;

namespace IxbeDor.Insight.DataProcessing
{
    public static class QuerySeriesTypeBuilder
    {
        #region Public Methods

        /// <summary>
        /// Returns true only for Count, CountAll or CountDistinct with a Float result.
        /// AggregationStage produces this case when a metric whose value is Float is counted,
        /// because it keeps the input kind instead of switching to Int.
        /// </summary>
        public static bool IsExceptionalCountAggregationCase(AggregationKind aggregationKind, MetadataType resultType)
        {
            return ((aggregationKind == AggregationKind.Count) || (aggregationKind == AggregationKind.CountAll) ||
                    (aggregationKind == AggregationKind.CountDistinct))
                   && (resultType.Kind == ETypeKind.Float);
        }

        #endregion

        /// <summary>
        /// The order of entries is the pipeline order. Both PreviousStageCtors and LastStageCtor
        /// depend on the dictionary enumerating entries in the order they were inserted. Static
        /// initializers run in textual order, so this field must stay above the two fields that
        /// read it.
        /// </summary>
        private static readonly ReadOnlyOrderedDictionary<Type, Func<BuilderState, IBuilderStage>> Stages = new OrderedDictionary<Type, Func<BuilderState, IBuilderStage>>
        {
            { typeof(DimensionTypeStage), state => new DimensionTypeStage(state) },
            { typeof(AggregationStage), state => new AggregationStage(state) },
            { typeof(HistoryStage), state => new HistoryStage(state) },
            { typeof(MovingAverageStage), state => new MovingAverageStage(state) },
            { typeof(PercentileRankStage), state => new PercentileRankStage(state) },
            { typeof(AbsentValueStage), state => new AbsentValueStage(state) },
        }.AsReadOnly();

        /// <summary>
        /// Zipping the list without its first entry against the full list pairs each stage type
        /// with the factory of the stage before it. For example, AggregationStage maps to the
        /// DimensionTypeStage factory and AbsentValueStage maps to the PercentileRankStage factory.
        /// DimensionTypeStage has no entry, so a BuilderStage subclass must not be listed first.
        /// </summary>
        private static readonly IReadOnlyDictionary<Type, Func<BuilderState, IBuilderStage>> PreviousStageCtors = Stages
            .Skip(1)
            .Zip(Stages, (c, previous) => Pair.Create(c.Key, previous.Value))
            .ToDictionary()
            .AsReadOnly();

        /// <summary>
        /// This is the AbsentValueStage factory, so GetFinalType returns the same result as
        /// GetTypeAfterAbsentValue.
        /// </summary>
        private static readonly Func<BuilderState, IBuilderStage> LastStageCtor = Stages.Last().Value;

        #region Nested types

        /// <summary>
        /// Holds the inputs that every stage in one chain reads. It is created once per public
        /// call, and later stages reach it through their predecessors.
        /// </summary>
        private sealed class BuilderState
        {
            #region Constructors

            /// <summary>
            /// Rejects any null argument before a stage is built. The drilldowns are wrapped once
            /// into a read-only collection that MovingAverageStage later passes to
            /// IsMovingAverageAllowed.
            /// </summary>
            public BuilderState(ObjectQueryParameters parameters, IEnumerable<QueryDrillDown> drilldowns, QuerySeries series, ObjectMetadata metadata)
            {
                if (parameters == null)
                    throw new ArgumentNullException("parameters");
                if (drilldowns == null)
                    throw new ArgumentNullException("drilldowns");
                if (series == null)
                    throw new ArgumentNullException("series");
                if (metadata == null)
                    throw new ArgumentNullException("metadata");

                this.Parameters = parameters;
                this.DrillDowns = QueryDrillDownReadOnlyCollection.Create(drilldowns);
                this.Series = series;
                this.Metadata = metadata;
            }

            #endregion

            public ObjectQueryParameters Parameters { get; }

            public QueryDrillDownReadOnlyCollection DrillDowns { get; }

            public QuerySeries Series { get; }

            public ObjectMetadata Metadata { get; }
        }

        /// <summary>
        /// This is the root of every chain. It reads the type straight from the metadata and does
        /// not look up a predecessor.
        /// </summary>
        private sealed class DimensionTypeStage : IBuilderStage
        {
            #region Constructors

            public DimensionTypeStage(BuilderState state)
            {
                if (state == null)
                    throw new ArgumentNullException("state");

                this.State = state;
            }

            #endregion

            private static readonly MetadataType RecordCountSeriesMetadataType = MetadataType.Int;

            #region IStage Members

            public BuilderState State { get; }

            /// <summary>
            /// The checks run in order, and the first one that matches wins. A named source takes
            /// the type of its field. A Record counted by its roll-up becomes Int. A Metric takes
            /// the type of its value. Any other source throws InvalidOperationException.
            /// </summary>
            public MetadataType GetTypeBefore()
            {
                var metadata = this.State.Metadata;
                var objectType = metadata.ObjectId.ObjectType;

                var series = this.State.Series;
                var reference = series.Source;

                var rollUpMethod = series.RollUpMethod;
                if (reference.HasName)
                    return metadata.Fields[reference.Name].Type;
                if ((objectType == ObjectType.Record) && (rollUpMethod != null) && (rollUpMethod.RollUpType.ToAggregationKind() == AggregationKind.Count))
                    return RecordCountSeriesMetadataType;
                if (objectType == ObjectType.Metric)
                    return ((MetricObjectMetadata) metadata).Value.Type;

                throw new InvalidOperationException(string.Format("Unsupported source: {0}.", reference));
            }

            /// <summary>
            /// The root stage does not transform its input, so the type before and after it is the
            /// same.
            /// </summary>
            public MetadataType GetTypeAfter()
            {
                return this.GetTypeBefore();
            }

            #endregion
        }

        /// <summary>
        /// Base class for every stage after the root. Each subclass supplies only BuildTypeAfter,
        /// and the predecessor's output becomes its input.
        /// </summary>
        private abstract class BuilderStage : IBuilderStage
        {
            #region Constructors

            /// <summary>
            /// The predecessor is found through the runtime type of the subclass being built, so
            /// each subclass must be a key in PreviousStageCtors. Building it calls the predecessor
            /// factory, which builds its own predecessor in turn. An AbsentValueStage therefore
            /// creates six objects.
            /// </summary>
            protected BuilderStage(BuilderState state)
            {
                var type = this.GetType();
                var previousCtor = PreviousStageCtors[type];
                this.Previous = previousCtor(state);
            }

            #endregion

            #region Properties

            private IBuilderStage Previous { get; }

            #endregion

            #region IBuilderState Members

            /// <summary>
            /// The state is forwarded from the predecessor, so every stage in one chain ends up
            /// reading the BuilderState held by the root.
            /// </summary>
            public BuilderState State => this.Previous.State;

            public MetadataType GetTypeBefore()
            {
                return this.Previous.GetTypeAfter();
            }

            /// <summary>
            /// Nothing is cached. Each call walks the chain from the root again and applies one
            /// transform per stage on the way back.
            /// </summary>
            public MetadataType GetTypeAfter()
            {
                var input = this.GetTypeBefore();
                return this.BuildTypeAfter(input);
            }

            #endregion

            #region Methods

            protected abstract MetadataType BuildTypeAfter(MetadataType input);

            #endregion
        }

        private sealed class AggregationStage : BuilderStage
        {
            #region Constructors

            public AggregationStage(BuilderState state)
                : base(state)
            {
            }

            #endregion

            #region Methods

            /// <summary>
            /// The kind depends on the type of the source object. A Record uses its roll-up method,
            /// or gets null when it has none. A Metric prefers ByTimeAggregation over Aggregation.
            /// The listed pass-through types get null, and any other type throws.
            /// </summary>
            private static AggregationKind? GetAggregationKind(QuerySeries series, ObjectMetadata metadata)
            {
                if (series == null)
                    throw new ArgumentNullException("series");
                if (metadata == null)
                    throw new ArgumentNullException("metadata");

                var reference = series.Source;
                switch (reference.ObjectId.ObjectType)
                {
                    case ObjectType.Record:
                        return series.RollUpMethod?.RollUpType.AsAggregationKind();
                    case ObjectType.Metric:
                        var metricMetadata = (MetricObjectMetadata) metadata;
                        return metricMetadata.ByTimeAggregation ?? metricMetadata.Aggregation;
                    case ObjectType.MetricPool:
                    case ObjectType.TranslationTable:
                    case ObjectType.Process:
                    case ObjectType.MetricGroup:
                    case ObjectType.CustomCalendar:
                        return null;
                    default:
                        throw new InvalidOperationException(string.Format("Unsupported ObjectType: {0}.", series.Source));
                }
            }

            /// <summary>
            /// A null kind returns the input unchanged.
            /// </summary>
            protected override MetadataType BuildTypeAfter(MetadataType input)
            {
                if (input == null)
                    throw new ArgumentNullException("input");

                var aggregationKind = GetAggregationKind(this.State.Series, this.State.Metadata);
                if (aggregationKind == null)
                    return input;
                
                switch (aggregationKind.Value)
                {
                    case AggregationKind.Count:
                    case AggregationKind.CountAll:
                    case AggregationKind.CountDistinct:
                    {
                        // This check reads the type of the metadata object, whereas
                        // GetAggregationKind switches on the type of the series source.
                        if (this.State.Metadata.ObjectId.ObjectType == ObjectType.Metric)
                        {
                            switch (input.Kind)
                            {
                                case ETypeKind.Int:
                                case ETypeKind.Float:
                                    // For example, a metric whose value is a nullable Float counts
                                    // to a non-nullable Float; this is the case that
                                    // IsExceptionalCountAggregationCase reports.
                                    return input.WithIsNullable(false);
                            }

                            throw MetadataType.UnsupportedKind(input.Kind);
                        }

                        return MetadataType.Int;
                    }
                    case AggregationKind.First:
                    case AggregationKind.Last:
                    case AggregationKind.Min:
                    case AggregationKind.Max:
                    case AggregationKind.Percentile:
                        return input.WithIsNullable(true);
                    case AggregationKind.Const:
                        // Without a roll-up method, the input type becomes nullable. With one, the
                        // type is inferred from the method's DisplayText and is nullable.
                        return this.State.Series.RollUpMethod == null
                                   ? input.WithIsNullable(true)
                                   : MetadataType.FromValue(this.State.Series.RollUpMethod.DisplayText, nullable: true);
                    case AggregationKind.Range:
                        // The result is always String, and it keeps the nullability of the input.
                        return MetadataType.String.WithIsNullable(input.IsNullable);
                    case AggregationKind.Sum:
                    case AggregationKind.Spread:
                        return input.WithIsNullable(true);
                    case AggregationKind.Average:
                    case AggregationKind.StdDev:
                    case AggregationKind.Median:
                        // These kinds always give a nullable Float, whatever the input kind.
                        return MetadataType.NullableFloat;
                }

                throw new InvalidOperationException(string.Format("Unsupported AggrigationKind: {0}.", aggregationKind));
            }

            #endregion
        }

        private sealed class HistoryStage : BuilderStage
        {
            #region Constructors

            public HistoryStage(BuilderState state)
                : base(state)
            {
            }

            #endregion

            #region Methods

            private static readonly MetadataType PercentHistoryBaseMetadataType = MetricReadersQueryBuilder.HistoryPercentBaseResultType;

            /// <summary>
            /// Record sources, and series without history settings, pass the type through
            /// unchanged. When Percent and Delta are both set, Percent wins: it combines the input
            /// with the percent base type through ResultOf. Delta alone keeps the kind and makes it
            /// non-nullable.
            /// </summary>
            protected override MetadataType BuildTypeAfter(MetadataType input)
            {
                if (input == null)
                    throw new ArgumentNullException("input");

                var series = this.State.Series;
                var reference = series.Source;
                switch (reference.ObjectId.ObjectType)
                {
                    case ObjectType.Record:
                        return input;
                }

                var history = series.History;
                if (history == null)
                    return input;
                if (history.Percent)
                {
                    return MetadataType.ResultOf(input, PercentHistoryBaseMetadataType);
                }
                else if (history.Delta)
                {
                    return input.WithIsNullable(false);
                }

                return input;
            }

            #endregion
        }

        private sealed class MovingAverageStage : BuilderStage
        {
            #region Constructors

            public MovingAverageStage(BuilderState state)
                : base(state)
            {
            }

            #endregion

            #region Methods

            private static readonly MetadataType MovingAverageMetadataType = MetricReadersQueryBuilder.MovingAverageResultType;

            /// <summary>
            /// When allowed for the drilldowns, the input is discarded and replaced by the fixed
            /// moving-average result type; otherwise the input passes through.
            /// </summary>
            protected override MetadataType BuildTypeAfter(MetadataType input)
            {
                if (input == null)
                    throw new ArgumentNullException("input");

                if (!this.State.Series.IsMovingAverageAllowed(this.State.DrillDowns))
                    return input;

                return MovingAverageMetadataType;
            }

            #endregion
        }

        private sealed class PercentileRankStage : BuilderStage
        {
            #region Constructors

            public PercentileRankStage(BuilderState state)
                : base(state)
            {
            }

            #endregion

            #region Methods

            private static readonly MetadataType PercentileRankMetadataType = MetricReadersQueryBuilder.PercentileRankResultType;

            /// <summary>
            /// Like the moving-average stage, this swaps in a fixed result type when percentile
            /// rank is set and discards whatever earlier stages produced.
            /// </summary>
            protected override MetadataType BuildTypeAfter(MetadataType input)
            {
                if (input == null)
                    throw new ArgumentNullException("input");

                if (!this.State.Series.IsPercentileRank)
                    return input;

                return PercentileRankMetadataType;
            }

            #endregion
        }

        private sealed class AbsentValueStage : BuilderStage
        {
            #region Constructors

            public AbsentValueStage(BuilderState state)
                : base(state)
            {
            }

            #endregion

            #region Methods

            /// <summary>
            /// This applies only to a FixedValue fill that has a non-null value. A string value is
            /// parsed first; any other value is used as it is. A parse that yields null gives a
            /// nullable String, and any other value gives its own type, non-nullable. Every other
            /// case passes the input through.
            /// </summary>
            protected override MetadataType BuildTypeAfter(MetadataType input)
            {
                if (input == null)
                    throw new ArgumentNullException("input");

                if ((this.State.Series.AbsentValuesFillType == EAbsentValuesFillType.FixedValue) && (this.State.Series.AbsentValuesFixedValue != null))
                {
                    var fixedValue = this.State.Series.AbsentValuesFixedValue as string;
                    var actualValue = (fixedValue != null) ? fixedValue.ParseFixedValue() : this.State.Series.AbsentValuesFixedValue;
                    if (actualValue == null)
                        return MetadataType.NullableString;
                    return MetadataType.FromValue(actualValue, nullable: false);
                }

                return input;
            }

            #endregion
        }

        /// <summary>
        /// The contract shared by the root stage and BuilderStage. The type before a stage is the
        /// type after the stage preceding it.
        /// </summary>
        private interface IBuilderStage
        {
            #region Properties

            BuilderState State { get; }

            #endregion

            #region Methods

            MetadataType GetTypeBefore();

            MetadataType GetTypeAfter();

            #endregion
        }

        #endregion

        #region Methods

        public static MetadataType GetFinalType(
            ObjectQueryParameters parameters,
            IEnumerable<QueryDrillDown> drilldowns,
            QuerySeries series,
            ObjectMetadata metadata)
        {
            return GetTypeAfter(LastStageCtor, parameters, drilldowns, series, metadata);
        }

        /// <summary>
        /// Builds a new state and a new chain that ends at the stage the factory makes. This
        /// reports the input to that stage, which is its predecessor's output. The same holds for
        /// GetTypeAfter below, which reports the stage's own output. A null factory throws before
        /// the state is built.
        /// </summary>
        private static MetadataType GetTypeBefore(
            Func<BuilderState, IBuilderStage> factory,
            ObjectQueryParameters parameters,
            IEnumerable<QueryDrillDown> drilldowns,
            QuerySeries series,
            ObjectMetadata metadata)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");

            var state = new BuilderState(parameters, drilldowns, series, metadata);
            return factory(state).GetTypeBefore();
        }

        private static MetadataType GetTypeAfter(
            Func<BuilderState, IBuilderStage> factory,
            ObjectQueryParameters parameters,
            IEnumerable<QueryDrillDown> drilldowns,
            QuerySeries series,
            ObjectMetadata metadata)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");

            var state = new BuilderState(parameters, drilldowns, series, metadata);
            return factory(state).GetTypeAfter();
        }

        /// <summary>
        /// For example, this returns the type from DimensionTypeStage, because that stage comes
        /// just before aggregation. Each Before method here equals the After method of the
        /// preceding stage.
        /// </summary>
        public static MetadataType GetTypeBeforeAggregation(
            ObjectQueryParameters parameters,
            IEnumerable<QueryDrillDown> drilldowns,
            QuerySeries series,
            ObjectMetadata metadata)
        {
            return GetTypeBefore(state => new AggregationStage(state), parameters, drilldowns, series, metadata);
        }

        public static MetadataType GetTypeAfterAggregation(
            ObjectQueryParameters parameters,
            IEnumerable<QueryDrillDown> drilldowns,
            QuerySeries series,
            ObjectMetadata metadata)
        {
            return GetTypeAfter(state => new AggregationStage(state), parameters, drilldowns, series, metadata);
        }

        public static MetadataType GetTypeBeforeHistory(
            ObjectQueryParameters parameters,
            IEnumerable<QueryDrillDown> drilldowns,
            QuerySeries series,
            ObjectMetadata metadata)
        {
            return GetTypeBefore(state => new HistoryStage(state), parameters, drilldowns, series, metadata);
        }

        public static MetadataType GetTypeAfterHistory(
            ObjectQueryParameters parameters,
            IEnumerable<QueryDrillDown> drilldowns,
            QuerySeries series,
            ObjectMetadata metadata)
        {
            return GetTypeAfter(state => new HistoryStage(state), parameters, drilldowns, series, metadata);
        }

        public static MetadataType GetTypeBeforeMovingAverage(
            ObjectQueryParameters parameters,
            IEnumerable<QueryDrillDown> drilldowns,
            QuerySeries series,
            ObjectMetadata metadata)
        {
            return GetTypeBefore(state => new MovingAverageStage(state), parameters, drilldowns, series, metadata);
        }

        public static MetadataType GetTypeAfterMovingAverage(
            ObjectQueryParameters parameters,
            IEnumerable<QueryDrillDown> drilldowns,
            QuerySeries series,
            ObjectMetadata metadata)
        {
            return GetTypeAfter(state => new MovingAverageStage(state), parameters, drilldowns, series, metadata);
        }

        public static MetadataType GetTypeBeforePercentileRank(
            ObjectQueryParameters parameters,
            IEnumerable<QueryDrillDown> drilldowns,
            QuerySeries series,
            ObjectMetadata metadata)
        {
            return GetTypeBefore(state => new PercentileRankStage(state), parameters, drilldowns, series, metadata);
        }

        public static MetadataType GetTypeAfterPercentileRank(
            ObjectQueryParameters parameters,
            IEnumerable<QueryDrillDown> drilldowns,
            QuerySeries series,
            ObjectMetadata metadata)
        {
            return GetTypeAfter(state => new PercentileRankStage(state), parameters, drilldowns, series, metadata);
        }

        public static MetadataType GetTypeBeforeAbsentValue(
            ObjectQueryParameters parameters,
            IEnumerable<QueryDrillDown> drilldowns,
            QuerySeries series,
            ObjectMetadata metadata)
        {
            return GetTypeBefore(state => new AbsentValueStage(state), parameters, drilldowns, series, metadata);
        }

        public static MetadataType GetTypeAfterAbsentValue(
            ObjectQueryParameters parameters,
            IEnumerable<QueryDrillDown> drilldowns,
            QuerySeries series,
            ObjectMetadata metadata)
        {
            return GetTypeAfter(state => new AbsentValueStage(state), parameters, drilldowns, series, metadata);
        }

        #endregion
    }
}
