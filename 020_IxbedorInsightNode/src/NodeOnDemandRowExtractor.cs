/*
 * Turns raw joined rows into the column layout a caller asked for. The constructor compiles one
 * getter per requested dimension, adds getters for the raw fields that deferred aggregating
 * derived fields read, and fixes the column order. Extract runs the getters on each row, or, when
 * any getter aggregates, groups rows by the non-aggregating values and evaluates each getter over
 * its group. It then remaps every result row so process drill-down columns come first as nulls,
 * then dimension columns, then the extra raw fields. ColumnIndexes and GetterByKey describe that
 * remapped layout, and derived fields are compiled to delegates once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Aggregations;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Discovery.Common.MapperControl.Transforms;

namespace Ixbedor.Insight.Node
{
    public sealed class NodeOnDemandRowExtractor
    {
        /// <summary>
        /// The order of steps matters: GetDerivedFieldsMapping appends getters to the shared
        /// getters list, so FieldGetters, ExtractGroupBy and ColumnRemapping must be built after it
        /// to include those getters.
        /// </summary>
        public NodeOnDemandRowExtractor(NodeDbMapping dbMapping, ICollection<string> requestedDimensions, Project project, RowSetsMapping<string, string> mapping, IReadOnlyDictionary<Guid, object> parameters, ICollection<ColumnKey> columnKeys)
        {
            if (dbMapping == null)
                throw new ArgumentNullException("dbMapping");
            if (project == null)
                throw new ArgumentNullException("project");
            if (mapping == null)
                throw new ArgumentNullException("mapping");
            if (columnKeys == null)
                throw new ArgumentNullException("columnKeys");

            DbMapping = dbMapping;
            Project = project;

            // A null parameters argument becomes an empty dictionary, so the statement visitors
            // are never handed null.
            ParameterValues = parameters ?? Sequence.EmptyReadOnlyDictionary<Guid, object>();

            var aggregates = new List<DerivedField>();
            // For record-object metadata, aggregating derived fields and aggregating
            // transformations run inside Extract over grouped raw rows. Otherwise they are
            // deferred and only exposed through GetterByKey, which works on extracted rows.
            var aggregateDerived = DbMapping.Metadata is RecordObjectMetadata;
            // A dimension with no source description, or an aggregating derived field that is
            // deferred into aggregates, gets ValueGetter.Empty. Empty yields null, so each
            // requested dimension still keeps its own position in an extracted row.
            var getters = requestedDimensions.Select(item => CreateGetterInternal(item, mapping, aggregates, aggregateDerived) ?? ValueGetter.Empty).ToList();
            // Requested dimensions that no dimension key in columnKeys covers are added after the
            // supplied dimension keys as plain ColumnKeys. Distinct then drops any repeated key.
            var missingColumns = requestedDimensions.Except(columnKeys.Where(item => item.IsDimensionColumn).Select(item => item.DimensionId));
            var availableColumns = columnKeys.Where(item => item.IsDimensionColumn).Concat(from item in missingColumns
                                                                                           select new ColumnKey(item)).Distinct().ToList();
            // Maps each requested dimension id to its position in requestedDimensions, which is
            // also its position in an extracted row.
            var indexByName = requestedDimensions.Indexed().ToDictionary();

            ProcessKeys = columnKeys.Where(item => item.IsForProcessDrilldown).ToList().AsReadOnly();
            // The raw fields that deferred aggregates read get positions right after the process
            // and dimension columns of the remapped row. Example: requested ["a","b"] and
            // columnKeys [b, process P], where b is a deferred aggregate over field t.f. Then
            // available is [b, a], startIndex is 2 + 1 = 3, t.f maps to 3, and a third getter is
            // appended.
            DerivedFieldsMapping = GetDerivedFieldsMapping(mapping, aggregates, getters, availableColumns.Count + ProcessKeys.Count);
            FieldGetters = getters.AsReadOnly();
            ExtractGroupBy = BuildExtractGroupBy(getters);
            // Each entry names the extracted position that a remapped column copies: dimension
            // columns by their requested index, then every appended raw-field getter in order. The
            // example gives [1, 0, 2]. A dimension key whose id is not among requestedDimensions
            // has no entry in indexByName, so the lookup throws here.
            ColumnRemapping = availableColumns.Select(item => indexByName[item.DimensionId]).Concat(Enumerable.Range(requestedDimensions.Count, FieldGetters.Count - requestedDimensions.Count)).ToReadOnlyList();
            // These positions match RemapRow's output. In the example P maps to 0, b to 1 and a to
            // 2, and t.f sits at 3.
            ColumnIndexes = ProcessKeys.Concat(availableColumns).Indexed().ToDictionary().AsReadOnly();
            // These getters read remapped rows. In the example, b gets an aggregate calculator
            // that reads t.f at index 3 of each row.
            GetterByKey = ColumnIndexes.Select(item => new { item, getter = ExtractedGetter(item.Key, item.Value, aggregateDerived) }).ToDictionary(a => a.item.Key, a => a.getter).AsReadOnly();
        }
        /// <summary>
        /// Resolved once by its exact parameter list, so that CreateCalculator can emit a call to
        /// it inside expression trees.
        /// </summary>
        private static readonly MethodInfo ConvertValueOrDefaultMethod = typeof(ValueConverter).GetMethod("ConvertValueOrDefault", new[] { typeof(object), typeof(ETypeKind), typeof(IFormatProvider), typeof(object) });

        /// <summary>
        /// Holds one value source: a fixed row index, a per-row delegate or a delegate over a group
        /// of rows, with an optional transformation applied afterwards. Empty has no source and no
        /// transformation, so it returns null.
        /// </summary>
        public sealed class ValueGetter
        {
            public ValueGetter(int index, ValueTransformation transformation = null)
                : this(transformation)
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index", "index < 0");
                Index = index;
            }

            public ValueGetter(Func<ItemCollection<object>, object> expression, ValueTransformation transformation = null)
                : this(transformation)
            {
                if (expression == null)
                    throw new ArgumentNullException("expression");
                Expression = expression;
            }

            public ValueGetter(Func<ICollection<ItemCollection<object>>, object> aggregateExpression, ValueTransformation transformation = null)
                : this(transformation)
            {
                if (aggregateExpression == null)
                    throw new ArgumentNullException("aggregateExpression");
                AggregateExpression = aggregateExpression;
            }

            private ValueGetter(ValueTransformation transformation = null)
            {
                Transformation = transformation;
            }

            private int? Index { get; }

            private ValueTransformation Transformation { get; }

            private Func<ItemCollection<object>, object> Expression { get; }

            private Func<ICollection<ItemCollection<object>>, object> AggregateExpression { get; }

            public object Get(ItemCollection<object> row)
            {
                if (row == null)
                    throw new ArgumentNullException("row");

                // Index takes precedence over Expression. A getter that has only an aggregate
                // delegate yields null here, and that null still passes through the transformation
                // if there is one.
                var value = Index != null ? row[Index.Value] : Expression?.Invoke(row);
                if (Transformation == null)
                    return value;
                return Transformation.Get(value);
            }

            public object Get(ICollection<ItemCollection<object>> rows)
            {
                if (rows == null)
                    throw new ArgumentNullException("rows");

                // A non-aggregating getter reads only the first row of a group. This is valid
                // because BuildExtractGroupBy groups rows on exactly these values. The rows must
                // not be empty, since First throws on an empty collection.
                if (AggregateExpression == null && (Transformation == null || !Transformation.IsAggregation))
                {
                    var value = rows.First();
                    return Get(value);
                }

                // Reached only with an aggregating transformation, so the column's values from
                // every row in the group are handed to it as one list.
                if (Index != null)
                {
                    var values = rows.Select(item => item[Index.Value]).ToList();
                    return Transformation.Get(values);
                }

                if (AggregateExpression != null)
                {
                    object value = AggregateExpression(rows);
                    if (Transformation == null)
                        return value;
                    return Transformation.Get(value);
                }

                // Reached when a per-row expression carries an aggregating transformation; such a
                // getter yields null for a group.
                return null;
            }

            /// <summary>
            /// Decides whether BuildExtractGroupBy groups rows at all, and which getters form the
            /// grouping key.
            /// </summary>
            public bool HasAggregation => Transformation != null && Transformation.IsAggregation || AggregateExpression != null;

            public static readonly ValueGetter Empty = new ValueGetter();
        }

        /// <summary>
        /// Identifies an output column. It is either a dimension, optionally with an aggregation,
        /// constant and weight field, or a process drill-down column marked by a process id. Value
        /// equality over all six fields lets it serve as a dictionary key and work with Distinct.
        /// </summary>
        [DebuggerDisplay("{DimensionId}:{Aggregation}")]
        public sealed class ColumnKey : IEquatable<ColumnKey>
        {
            public ColumnKey(string dimensionId, AggregationKind? aggregation = null, object constantValue = null, string weightId = null, ObjectId? processId = null, ObjectId? processFilterDefinitionId = null)
            {
                DimensionId = dimensionId;
                Aggregation = aggregation;
                ConstantValue = constantValue;
                WeightId = weightId;
                this.processId = processId;
                ProcessFilterDefinitionId = processFilterDefinitionId;
            }

            /// <summary>
            /// With weight set, the key describes a sum over the aggregation key's field. Otherwise
            /// that field becomes the WeightId and the key's value supplies the dimension.
            /// </summary>
            public static ColumnKey From(AggregationKey key, bool weight = false)
            {
                if (key == null)
                    throw new ArgumentNullException("key");

                if (weight)
                    return WeightFrom(key.Field.Key);

                return new ColumnKey(key.Value?.Key, key.AggregationKind, key.ConstantValue, key.Field?.Key);
            }

            public static ColumnKey From(DrillDownKey key)
            {
                // Each process-based kind becomes a process column with no dimension id. Only the
                // filter-definition kind also carries its definition id, and any other kind
                // throws.
                switch (key.Kind)
                {
                    case DrillDownKind.Dimension:
                        return new ColumnKey(key.DimensionId);
                    case DrillDownKind.SwimlaneGroup:
                    case DrillDownKind.ProcessStep:
                    case DrillDownKind.ProcessTransition:
                        return new ColumnKey(null, processId: key.ProcessId);
                    case DrillDownKind.ProcessFilterDefinition:
                        return new ColumnKey(null, processId: key.ProcessId, processFilterDefinitionId: key.ProcessFilterDefinitionId);
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            public static ColumnKey From(string dimensionId, RecordRollUpMethod rollUp = null)
            {
                // A non-empty roll-up turns the plain dimension into an aggregated column, with
                // the roll-up's display text as ConstantValue and its referenced field as
                // WeightId.
                if (!rollUp.IsNullOrEmpty())
                {
                    var aggregation = rollUp.RollUpType.AsAggregationKind();
                    return new ColumnKey(dimensionId, aggregation, rollUp.DisplayText, rollUp.ReferencedField);
                }

                return new ColumnKey(dimensionId);
            }

            public static ColumnKey WeightFrom(string dimensionId)
            {
                return new ColumnKey(dimensionId, AggregationKind.Sum);
            }

            public string DimensionId { get; }

            public AggregationKind? Aggregation { get; }

            public object ConstantValue { get; }

            public string WeightId { get; }

            /// <summary>
            /// A key is a process column exactly when it has a process id, so IsDimensionColumn is
            /// always the opposite.
            /// </summary>
            public bool IsForProcessDrilldown => processId != null;

            /// <summary>
            /// Throws rather than returning a default, so callers must check IsForProcessDrilldown
            /// first.
            /// </summary>
            public ObjectId ProcessId => processId != null
                ? processId.Value
                : throw new InvalidOperationException($"{this} is not a ProcessDrilldownColumn.");

            public ObjectId? ProcessFilterDefinitionId { get; }

            public bool IsDimensionColumn => !IsForProcessDrilldown;

            public bool Equals(ColumnKey other) => other != null && other.DimensionId == DimensionId &&
                                                   other.Aggregation == Aggregation && Equals(other.ConstantValue, ConstantValue) && other.WeightId == WeightId &&
                                                   other.processId == processId &&
                                                   other.ProcessFilterDefinitionId == ProcessFilterDefinitionId;

            public override bool Equals(object obj) => Equals(obj as ColumnKey);

            public override int GetHashCode()
            {
                // The shifts move each field's hash to different bits, because << binds tighter
                // than ^. Null strings hash like empty strings, and a null aggregation or id
                // contributes 0.
                return (DimensionId ?? string.Empty).GetHashCode() ^ Aggregation.GetHashCode() << 1 ^
                       (ConstantValue ?? string.Empty).GetHashCode() << 2 ^ (WeightId ?? string.Empty).GetHashCode() << 3 ^
                       (processId != null ? processId.GetHashCode() << 4 : 0) ^
                       (ProcessFilterDefinitionId != null ? ProcessFilterDefinitionId.GetHashCode() << 5 : 0);
            }

            private readonly ObjectId? processId;
        }

        /// <summary>
        /// Returns null when no getter aggregates, and Extract then maps rows one by one. Otherwise
        /// two rows share a group when every non-aggregating getter yields values that the
        /// dimension comparer calls equal. The hash XORs those same values' hashes so that it
        /// agrees with that equality. With no non-aggregating getters, every row falls into a
        /// single group.
        /// </summary>
        private static Func<IEnumerable<ItemCollection<object>>, IEnumerable<ItemCollection<object>>> BuildExtractGroupBy(ICollection<ValueGetter> getters)
        {
            if (getters == null)
                throw new ArgumentNullException("getters");
            if (getters.Any(item => item.HasAggregation))
            {
                var dimesionComparer = DimensionComparers.GetEqualityComparer<object>();
                var simpleGetters = getters.Where(item => !item.HasAggregation).ToList();
                // Each group becomes one row holding every getter's result over the group's rows,
                // in FieldGetters order.
                Func<ItemCollection<object>, IEnumerable<ItemCollection<object>>, ItemCollection<object>> groupBy = (key, items) =>
                                                                                                                    getters.Select(getter => getter.Get(items.ToList())).ToItemCollection();
                Func<ItemCollection<object>, ItemCollection<object>, bool> comparer = (f, s) => simpleGetters.All(getter => dimesionComparer.Equals(getter.Get(f), getter.Get(s)));
                Func<ItemCollection<object>, int> keyGetter = item => simpleGetters.Aggregate(0, (s, getter) => s ^ dimesionComparer.GetHashCode(getter.Get(item)));
                var eqComparer = Comparers.Create(comparer, keyGetter);
                // GroupBy emits groups in the order of their first row, so the output keeps input
                // order by group.
                return rows => rows.GroupBy(row => row, groupBy, eqComparer);
            }

            return null;
        }

        /// <summary>
        /// Position of each output column in the rows returned by Extract.
        /// </summary>
        public ReadOnlyDictionary<ColumnKey, int> ColumnIndexes { get; }

        /// <summary>
        /// Per-column getters meant for Extract's output rows, not for raw rows.
        /// </summary>
        public ReadOnlyDictionary<ColumnKey, ValueGetter> GetterByKey { get; }

        /// <summary>
        /// For each non-process output column, the extracted-row index it copies.
        /// </summary>
        private ReadOnlyCollection<int> ColumnRemapping { get; }

        private ReadOnlyCollection<ColumnKey> ProcessKeys { get; }

        private NodeDbMapping DbMapping { get; }

        private Project Project { get; }

        /// <summary>
        /// Getters for the requested dimensions in request order, followed by the raw-field getters
        /// for deferred aggregates.
        /// </summary>
        private ReadOnlyCollection<ValueGetter> FieldGetters { get; }

        private Func<IEnumerable<ItemCollection<object>>, IEnumerable<ItemCollection<object>>> ExtractGroupBy { get; }

        /// <summary>
        /// Maps table alias and field id to positions in remapped rows, for the aggregate getters
        /// in GetterByKey.
        /// </summary>
        private RowSetsMapping<string, string> DerivedFieldsMapping { get; }

        private IReadOnlyDictionary<Guid, object> ParameterValues { get; }

        /// <summary>
        /// The result is materialized, and each row has ProcessKeys.Count + ColumnRemapping.Count
        /// values.
        /// </summary>
        public ICollection<ItemCollection<object>> Extract(IEnumerable<ItemCollection<object>> rows)
        {
            if (rows == null)
                throw new ArgumentNullException("rows");
            return (ExtractGroupBy != null ? ExtractGroupBy(rows) : from item in rows
                                                                    select Extract(item)).Select(RemapRow).ToList();
        }

        private ItemCollection<object> RemapRow(ItemCollection<object> row)
        {
            if (row == null)
                throw new ArgumentNullException("row");
            var values = ColumnRemapping.Select(idx => row[idx]);
            // Process columns are emitted as null placeholders at the front of the row; no values
            // are produced for them here.
            if (ProcessKeys.Any())
                values = Enumerable.Repeat<object>(null, ProcessKeys.Count).Concat(values);
            return values.ToItemCollection();
        }

        private ItemCollection<object> Extract(ItemCollection<object> row)
        {
            if (row == null)
                throw new ArgumentNullException("row");

            return FieldGetters.Select(item => item.Get(row)).ToItemCollection();
        }

        /// <summary>
        /// Process columns read their own position. A dimension without a source description gets
        /// Empty. A deferred aggregating derived field aggregates remapped rows through
        /// DerivedFieldsMapping and keeps only a non-aggregating transformation. Any other column
        /// reads its own position.
        /// </summary>
        private ValueGetter ExtractedGetter(ColumnKey key, int extractedIndex, bool aggregateDerived = false)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            if (key.IsForProcessDrilldown)
                return new ValueGetter(extractedIndex);

            var dimensionDescription = DbMapping.SourceFieldDescription(key.DimensionId);
            if (dimensionDescription == null)
                return ValueGetter.Empty;
            var derived = dimensionDescription.Item4;
            if (!aggregateDerived && derived != null && !derived.TransformationExpression.IsNullOrEmpty() && derived.TransformationExpression.HasAggregation(DbMapping.Document))
            {
                var valueTransformation = dimensionDescription.Item3 != null && !dimensionDescription.Item3.IsAggregation
                    ? ValueTransformation.Create(dimensionDescription.Item3, derived.MetaType())
                    : null;
                return new ValueGetter(CreateAggregateCalculator(derived, DerivedFieldsMapping), valueTransformation);
            }

            return new ValueGetter(extractedIndex);
        }

        /// <summary>
        /// Returns null for a missing description, for a deferred aggregate, or for a dimension
        /// that has neither a mapping link nor an expression; the constructor substitutes Empty. An
        /// aggregating transformation is kept only when aggregate is true, otherwise it is dropped.
        /// </summary>
        private ValueGetter CreateGetterInternal(string dimensionId, RowSetsMapping<string, string> mapping, ICollection<DerivedField> derivedAggregates = null, bool aggregate = false)
        {
            if (mapping == null)
                throw new ArgumentNullException("mapping");

            var dimensionDescription = DbMapping.SourceFieldDescription(dimensionId);
            if (dimensionDescription == null)
                return null;
            var dimension = dimensionDescription.Item1;
            var fieldId = dimensionDescription.Item2;
            var transform = dimensionDescription.Item3;
            var derived = dimensionDescription.Item4;
            var type = dimension != null ? dimension.Type : derived.MetaType();
            ValueTransformation valueTransformation = null;
            if (transform != null)
                valueTransformation = !transform.IsAggregation || aggregate
                    ? ValueTransformation.Create(transform, type)
                    : null;

            // A linked source column is read straight from the raw row and takes precedence over
            // any derived expression.
            if (dimension != null && mapping.HasLink(fieldId, dimension.Key))
                return new ValueGetter(mapping.Index(fieldId, dimension.Key), valueTransformation);

            if (derived != null && !derived.TransformationExpression.IsNullOrEmpty())
            {
                if (derived.TransformationExpression.HasAggregation(DbMapping.Document))
                {
                    if (!aggregate)
                    {
                        derivedAggregates?.Add(derived);
                        return null;
                    }
                    return new ValueGetter(CreateAggregateCalculator(derived, mapping), valueTransformation);
                }

                return new ValueGetter(CreateCalculator(derived, mapping), valueTransformation);
            }

            return null;
        }

        /// <summary>
        /// Compiles a derived field's expression into a per-row delegate whose field operands read
        /// the raw row through mapping.
        /// </summary>
        private Func<ItemCollection<object>, object> CreateCalculator(DerivedField derived, RowSetsMapping<string, string> mapping)
        {
            if (derived == null)
                throw new ArgumentNullException("derived");
            if (mapping == null)
                throw new ArgumentNullException("mapping");

            var fieldOperandVisit = FieldOperandVisit(mapping);

            var body = StatementExpressionVisitor.VisitStatement(Project, null, derived.TransformationExpression, fieldOperandVisit, null, new CalendarOptions(),
                ParameterValues);
            var type = derived.MetaType(true);
            Expression converted = Expression.Convert(body, typeof(object));
            // When the expression's type differs from the field's declared runtime type, the boxed
            // result goes through ConvertValueOrDefault with the field's value type, no format
            // provider and a null default.
            if (body.Type != type.GetRuntimeType())
            {
                converted = Expression.Call(ConvertValueOrDefaultMethod, converted, Expression.Constant(derived.ValueType), Expression.Default(typeof(IFormatProvider)), Expression.Constant(null, typeof(object)));
            }
            var expression = Expression.Lambda<Func<ItemCollection<object>, object>>(converted, ItemCollectionAccessor.Parameter);
            return expression.Compile();
        }

        /// <summary>
        /// Builds a delegate over a whole group of rows. Each aggregate argument arrives as a
        /// per-row expression; it is wrapped in a one-row lambda and passed with the group to
        /// CalculateArgument, which gives the aggregation one value per row. Unlike
        /// CreateCalculator, the result is only boxed and is not converted to the field's type.
        /// </summary>
        private Func<ICollection<ItemCollection<object>>, object> CreateAggregateCalculator(DerivedField derived, RowSetsMapping<string, string> mapping)
        {
            if (derived == null)
                throw new ArgumentNullException("derived");
            if (mapping == null)
                throw new ArgumentNullException("mapping");

            // GetMethod with only a name finds public methods only, so CalculateArgument must stay
            // public and keep its name, or calculateColumn would be null.
            var calculateColumn = GetType().GetMethod("CalculateArgument");
            var modelSetType = typeof(ICollection<ItemCollection<object>>);
            var modelSetParameter = Expression.Parameter(modelSetType, "rows");
            Func<Expression, Expression> aggregateOperandVisit = argumentExpression =>
                                                                 {
                                                                     var convertGetter = Expression.Lambda(argumentExpression, ItemCollectionAccessor.Parameter);
                                                                     var closedCalculateColumn = calculateColumn.MakeGenericMethod(argumentExpression.Type);
                                                                     return Expression.Call(null, closedCalculateColumn, modelSetParameter, convertGetter);
                                                                 };
            var fieldOperandVisit = FieldOperandVisit(mapping);
            var body = StatementExpressionVisitor.VisitStatement(Project, null, derived.TransformationExpression, fieldOperandVisit, aggregateOperandVisit, new CalendarOptions(),
                ParameterValues);
            Expression converted = Expression.Convert(body, typeof(object));
            var expression = Expression.Lambda<Func<ICollection<ItemCollection<object>>, object>>(converted, modelSetParameter);
            return expression.Compile();
        }

        private Func<FieldOperand, Expression> FieldOperandVisit(RowSetsMapping<string, string> mapping)
        {
            if (mapping == null)
                throw new ArgumentNullException("mapping");

            // Each field operand becomes a read of its column from the row, at the position
            // mapping gives. The value is cast to the source field's runtime type so that the
            // statement's operators receive typed values.
            Func<FieldOperand, Expression> fieldOperandVisit = fieldOperand =>
                                                                {
                                                                    var dimension = DbMapping.SourceField(fieldOperand.TableAlias, fieldOperand.FieldId);
                                                                    var value = ItemCollectionAccessor.Value(mapping.Index(fieldOperand.TableAlias, fieldOperand.FieldId));
                                                                    var type = dimension.Type.GetRuntimeType();
                                                                    return Expression.Convert(value, type);
                                                                };
            return fieldOperandVisit;
        }

        /// <summary>
        /// Collects every distinct table-alias and field pair referenced by the aggregates and
        /// appends a raw-index getter for each pair. The numbering happens in the same loop as the
        /// appending, so the nth appended getter lands at startIndex + n in remapped rows. This
        /// method mutates the caller's getters list.
        /// </summary>
        private static RowSetsMapping<string, string> GetDerivedFieldsMapping(RowSetsMapping<string, string> mapping, IEnumerable<DerivedField> aggregates, IList<ValueGetter> getters, int startIndex)
        {
            if (mapping == null)
                throw new ArgumentNullException("mapping");
            if (aggregates == null)
                throw new ArgumentNullException("aggregates");
            if (getters == null)
                throw new ArgumentNullException("getters");

            var result = new Dictionary<string, Dictionary<string, int>>();
            var fields = new HashSet<Tuple<string, string>>();
            var visitor = new StatementVisitor
                          {
                              EventOperandAction = field => fields.Add(Tuple.Create(field.TableAlias, field.FieldId))
                          };
            foreach (var item in aggregates)
                visitor.Visit(item.TransformationExpression);
            var index = startIndex;
            foreach (var item in fields)
            {
                var table = result.GetOrAdd(item.Item1, () => new Dictionary<string, int>());
                if (!table.ContainsKey(item.Item2))
                {
                    var getter = new ValueGetter(mapping.Index(item.Item1, item.Item2));
                    getters.Add(getter);
                    table[item.Item2] = index++;
                }
            }

            return new RowSetsMapping<string, string>(result);
        }

        /// <summary>
        /// Evaluates the per-row calculator on each row in turn and boxes the results, giving the
        /// aggregation one value per row in row order.
        /// </summary>
        public static ICollection<object> CalculateArgument<T>(ICollection<ItemCollection<object>> rows, Func<ItemCollection<object>, T> calculator)
        {
            return rows.Select(item => (object)calculator(item)).ToList();
        }
    }
}
