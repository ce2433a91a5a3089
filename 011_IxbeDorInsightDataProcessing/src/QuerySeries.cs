/*
 * Describes one series of a query: a source object reference, a name, optional nested child series
 * and many optional settings, such as filters, process filters, roll-up, absent-value filling,
 * moving average, summary type and sub-aggregations. The type is data-contract serializable with
 * object references preserved, and most optional members are left out of the output when they hold
 * their default value. The ObjectId and ObjectReference constructors check the source with
 * VerifyObjectReference. The copy constructor either copies only the identity (source, name,
 * IsFake) or, with fullCopy, also copies the settings and rebuilds the whole child tree.
 * ToLogString renders the series and its children as nested log entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataProcessing.Processes;

namespace IxbeDor.Insight.DataProcessing
{
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing", IsReference = true)]
    public sealed class QuerySeries : IQueryColumn
    {
        /// <summary>
        /// Every public constructor chains here, so all four collections start empty rather than
        /// null. A null name becomes an empty string.
        /// </summary>
        private QuerySeries(string name)
        {
            Name = name ?? String.Empty;
            Children = new ItemCollection<QuerySeries>();
            Filters = new ItemMultiDictionary<DrillDownKey, FilterValue>();
            ProcessFilters = new ItemCollection<ProcessReaderParameters>();
            SubAggregations = new ItemHashSet<AggregationKind>();
        }

        /// <summary>
        /// Wraps the id in an ObjectReference whose second argument is null, then delegates to the
        /// reference constructor.
        /// </summary>
        public QuerySeries(ObjectId source, String name = null, IEnumerable<QuerySeries> children = null)
            : this(new ObjectReference(source, null), name, children)
        {
        }

        /// <summary>
        /// The source is verified before it is stored, so an unsupported object type throws and no
        /// series is built. A null children argument adds no children.
        /// </summary>
        public QuerySeries(ObjectReference source, String name = null, IEnumerable<QuerySeries> children = null)
            : this(name)
        {
            VerifyObjectReference(source);
            Source = source;
            if (children != null)
            {
                Children.Add(children);
            }
        }

        /// <summary>
        /// The cast to String selects the private constructor; a bare null would be ambiguous
        /// between the String and QuerySeries overloads. Without fullCopy the new series has empty
        /// collections and default settings.
        /// </summary>
        public QuerySeries(QuerySeries other, Boolean fullCopy = false)
            : this((String) null)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            Source = other.Source;
            Name = other.Name;
            IsFake = other.IsFake;

            if (fullCopy)
            {
                // Each child is copied with fullCopy set to true, so the recursion copies the
                // entire subtree, not only the first level.
                var childrenCopy = other.Children.Select(child => new QuerySeries(child, true));
                Children.Add(childrenCopy);

                Filters.Add(other.Filters);
                // Process filters are cloned one by one, so editing the copy's filters does not
                // change the original's.
                ProcessFilters.AddRange(other.ProcessFilters.Select(item => item.Clone()));
                RollUpMethod = other.RollUpMethod;
                AbsentValuesFillType = other.AbsentValuesFillType;
                AbsentValuesFixedValue = other.AbsentValuesFixedValue;
                IsCumulative = other.IsCumulative;
                IsPercentileRank = other.IsPercentileRank;
                GeoOptions = other.GeoOptions;
                History = other.History;
                Interval = other.Interval;
                ResultFilter = other.ResultFilter;
                MovingAverage = other.MovingAverage;
                SummaryType = other.SummaryType;
                IsMandatory = other.IsMandatory;
                SubAggregations.Add(other.SubAggregations);
            }
        }

        [DataMember]
        public ObjectReference Source { get; private set; }

        [DataMember]
        public String Name { get; private set; }

        [DataMember]
        public ItemCollection<QuerySeries> Children { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        public Boolean IsFake { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public HistoryOptions History { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTimeRange? Interval { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ItemMultiDictionary<DrillDownKey, FilterValue> Filters { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        public ItemCollection<ProcessReaderParameters> ProcessFilters { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        public FilterValue ResultFilter { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public RecordRollUpMethod RollUpMethod { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public EAbsentValuesFillType AbsentValuesFillType { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public Object AbsentValuesFixedValue { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTimePeriod? MovingAverage { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ESummaryType? SummaryType { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public Boolean IsCumulative { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public Boolean IsPercentileRank { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ItemHashSet<AggregationKind> SubAggregations { get; private set; }

        /// <summary>
        /// Reads the object type from Source, so the answer changes only if Source does.
        /// </summary>
        public Boolean IsMetricGroup
        {
            [DebuggerStepThrough]
            get { return Source.ObjectId.ObjectType == ObjectType.MetricGroup; }
        }

        /// <summary>
        /// Builds a child of the given log builder and writes the fields to it. Some fields appear
        /// only under conditions: IsMandatory when the context asks for it, Index/Level only for
        /// record queries, RollUpMethod when it is not empty, and AbsentValuesFixedValue only when
        /// the fill type is FixedValue. SubAggregations are sorted so the text does not depend on
        /// hash-set order. Children are logged recursively with this child builder as their parent,
        /// and the result is wrapped in the builder's child prefix and suffix.
        /// </summary>
        public String ToLogString(LogBuilder<QueryParametersLogContext> parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }
            var log = parent.CreateChild();

            var result = log
                .Required(nameof(Source), ToString())
                .Value(nameof(IsFake), IsFake)
                .Value(nameof(IsMandatory), parent.Context.ShouldLogIsMandatory(), IsMandatory)
                .Value("Index/Level", parent.Context.Parameters.IsRecordQuery(), $"{Index} / {Level}")
                .Value(nameof(RollUpMethod), !RollUpMethod.IsNullOrEmpty(), RollUpMethod, item => item.ToLogString())
                .Value(nameof(Interval), Interval)
                .CustomFilters(log.Context, nameof(Filters), Filters, null)
                .Collection(nameof(ProcessFilters), ProcessFilters, item => item.ToLogString(log))
                .Value(nameof(ResultFilter), ResultFilter)
                .Value(nameof(History), History)
                .Value(nameof(AbsentValuesFillType), AbsentValuesFillType)
                .Value(nameof(AbsentValuesFixedValue), AbsentValuesFillType == EAbsentValuesFillType.FixedValue, AbsentValuesFixedValue)
                .Value(nameof(MovingAverage), MovingAverage)
                .Value(nameof(SummaryType), SummaryType)
                .Value(nameof(IsCumulative), IsCumulative)
                .Value(nameof(IsPercentileRank), IsPercentileRank)
                .Collection(nameof(SubAggregations), SubAggregations.OrderBy(item => item))
                .Collection(nameof(Children), Children, item => item.ToLogString(log), complex: true);

            return log.ChildPrefix() + result + log.ChildSuffix();
        }

        /// <summary>
        /// Metric and MetricGroup sources are verified with false and Process sources with true.
        /// Record and TranslationTable sources are accepted without any check. Any other object
        /// type throws ArgumentOutOfRangeException.
        /// </summary>
        private static void VerifyObjectReference(ObjectReference value)
        {
            switch (value.ObjectId.ObjectType)
            {
                case ObjectType.Metric:
                    value.Verify(false);
                    break;
                case ObjectType.MetricGroup:
                    value.Verify(false);
                    break;
                case ObjectType.Process:
                    value.Verify(true);
                    break;
                case ObjectType.Record:
                case ObjectType.TranslationTable:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, String.Empty);
            }
        }

        /// <summary>
        /// Data-contract deserialization does not run constructors, and an omitted ProcessFilters
        /// member is never set. This handler restores an empty collection in that case.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (ProcessFilters == null)
            {
                ProcessFilters = new ItemCollection<ProcessReaderParameters>();
            }
        }

        /// <summary>
        /// With Name "Sales" and source S the result is "Sales", S. When a Translation T is set,
        /// the result becomes "Sales", S [T].
        /// </summary>
        public override string ToString()
        {
            if (!Translation.HasValue)
            {
                return $"\"{Name}\", {Source}";
            }

            return String.Format("\"{0}\", {1} [{2}]", Name, Source, Translation);
        }

        [DataMember(EmitDefaultValue = false)]
        public ObjectReference? Translation { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public GeoDrillDownOptions? GeoOptions { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public Boolean IsMandatory { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public Int32 Index { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public Int32 Level { get; set; }
    }
}
