/*
 * Defines the abstract base node of a serializable expression tree and a set of static factory
 * methods that build its concrete nodes. Binary arithmetic and bitwise factories without an
 * explicit type work out a result type from the operand types through InferType. AndAll and OrAll
 * fold a sequence into a left-nested chain through Aggregate, skipping null entries. Nodes are
 * walked through two visitor entry points and copied through Clone. Base equality compares only
 * Kind and Type, and derived nodes extend it, so the hash code and the equality operators stay
 * consistent with whatever override they supply.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using BaseType = System.Object;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DBCore;


namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// DataContractSerializer needs the KnownType list to recognise the listed derived types when a
    /// member is declared as ObjectExpression. The DebuggerDisplay attribute shows the
    /// DebuggerDisplay property without quotes.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay, nq}")]
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    [KnownType(typeof(MetadataItemExpression))]
    [KnownType(typeof(ProcessFilterExpression))]
    [KnownType(typeof(UnaryExpression))]
    [KnownType(typeof(BinaryExpression))]
    [KnownType(typeof(FunctionExpression))]
    [KnownType(typeof(StoredDocumentExpression))]
    [KnownType(typeof(NullExpression))]
    [KnownType(typeof(TrueExpression))]
    [KnownType(typeof(FalseExpression))]
    [KnownType(typeof(ConstantExpression))]
    [KnownType(typeof(DirectExpression))]
    [KnownType(typeof(DatabaseColumnExpression))]
    [KnownType(typeof(ExternalParameterExpression))]
    [KnownType(typeof(NewVariableExpression))]
    [KnownType(typeof(KnownVariableExpression))]
    [KnownType(typeof(MetricInDerivedMetricExpression))]
    [KnownType(typeof(LikeExpression))]
    [KnownType(typeof(BetweenExpression))]
    [KnownType(typeof(CaseExpression))]
    [KnownType(typeof(InExpression))]
    public abstract class ObjectExpression : IEquatable<ObjectExpression>
    {

        /// <summary>
        /// This is the only state held by the base class. It is serialized under the name "Type"
        /// and exposed read-only through the Type property. A null value is allowed and is treated
        /// by the type helpers below as an unknown type.
        /// </summary>
        [DataMember(Name = "Type")]
        private readonly MetadataType type;

        /// <summary>
        /// Each concrete node reports its kind here. Equals, GetHashCode and both UnexpectedKind
        /// overloads rely on it, so two nodes of different kinds never compare equal.
        /// </summary>
        public abstract ObjectExpressionKind Kind { get; }

        /// <summary>
        /// This is the double-dispatch entry point for a visitor that returns nothing from the call
        /// itself. Each concrete node implements it.
        /// </summary>
        internal abstract void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor);
        /// <summary>
        /// This contextual variant passes a context value in and returns a context value. A
        /// traversal can therefore thread state through the nodes it visits.
        /// </summary>
        internal abstract TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context);

        /// <summary>
        /// Derived nodes implement the copy here. The public Clone method only forwards to it.
        /// </summary>
        protected abstract ObjectExpression CloneCore();

        public static CustomCalendarExpression CustomCalendar(ObjectId objectId)
        {
            // Splits the ObjectId into its Id and Name and forwards them to the Guid/string
            // overload.
            return CustomCalendar(objectId.Id, objectId.Name);
        }

        public static CustomCalendarExpression CustomCalendar(Guid id, string name)
        {
            return new CustomCalendarExpression(id, name);
        }

        public static DateAddBusinessFunctionExpression DateAddBusinessFunction(Frequency frequency, ObjectExpression number, ObjectExpression date, ObjectExpression calendar)
        {
            return new DateAddBusinessFunctionExpression(frequency, number, date, calendar);
        }

        public static IsBusinessDateFunctionExpression IsBusinessDateFunction(ObjectExpression date, ObjectExpression calendar, bool isWorkingHours)
        {
            return new IsBusinessDateFunctionExpression(date, calendar, isWorkingHours);
        }

        public static DateDiffBusinessFunctionExpression DateDiffBusinessFunction(Frequency frequency, ObjectExpression startDate, ObjectExpression endDate, ObjectExpression calendar)
        {
            return new DateDiffBusinessFunctionExpression(frequency, startDate, endDate, calendar);
        }

        public static MetricInDerivedMetricExpression MetricInDerivedMetric(ObjectId metricId, Guid operandId, ObjectId derivedMetricId, MetadataType type = null)
        {
            return new MetricInDerivedMetricExpression(metricId, operandId, derivedMetricId, type);
        }

        public static ProcessFilterPatternExpression ProcessFilterPattern(ObjectId processId, params int[] steps)
        {
            // Each int is wrapped by Constant(step), which takes its type from
            // MetadataType.FromValue with nullable false. The cast selects the
            // IEnumerable<ObjectExpression> overload. Select is lazy, so the constants are created
            // only when the sequence is enumerated.
            return ProcessFilterPattern(processId, (IEnumerable<ObjectExpression>)steps.Select(step => Constant(step)).AsEnumerable());
        }

        public static ProcessFilterPatternExpression ProcessFilterPattern(ObjectId processId, IEnumerable<int> steps)
        {
            return ProcessFilterPattern(processId, (IEnumerable<ObjectExpression>)steps.Select(step => Constant(step)).AsEnumerable());
        }

        public static ProcessFilterPatternExpression ProcessFilterPattern(ObjectId processId, params ObjectExpression[] steps)
        {
            // Exposes the params array as a sequence so that every ProcessFilterPattern overload
            // ends in the single constructor call below.
            return ProcessFilterPattern(processId, steps.AsEnumerable());
        }

        public static ProcessFilterPatternExpression ProcessFilterPattern(ObjectId processId, IEnumerable<ObjectExpression> steps)
        {
            return new ProcessFilterPatternExpression(processId, steps);
        }

        public static RFunctionExpression RFunction(ObjectId objectId, ObjectId? modelId = null, IEnumerable<ObjectExpression> dataArguments = null, IEnumerable<ObjectExpression> valueArguments = null, MetadataType type = null)
        {
            return new RFunctionExpression(objectId, modelId, dataArguments, valueArguments, type);
        }

        public static SpecialAggregationFunctionExpression Median(ObjectExpression argument)
        {
            // The result type is fixed to MetadataType.NullableFloat whatever the argument's type
            // is.
            return SpecialAggregationFunction("Median", Sequence.Single<ObjectExpression>(argument), MetadataType.NullableFloat);
        }

        public static SpecialAggregationFunctionExpression Percentile(ObjectExpression argument)
        {
            // Unlike Median, the result type here copies the argument's type. A null argument
            // yields a null, unknown type rather than an exception at this point.
            return SpecialAggregationFunction("Percentile", Sequence.Single<ObjectExpression>(argument), argument?.Type);
        }

        public static SpecialAggregationFunctionExpression SpecialAggregationFunction(string name, MetadataType type = null, params ObjectExpression[] arguments)
        {
            // Because the params array follows the optional type, a caller must supply the type,
            // or null, before passing arguments positionally.
            return SpecialAggregationFunction(name, arguments.AsEnumerable(), type);
        }

        public static SpecialAggregationFunctionExpression SpecialAggregationFunction(string name, IEnumerable<ObjectExpression> arguments, MetadataType type = null)
        {
            return new SpecialAggregationFunctionExpression(name, arguments, type);
        }

        public static AddExpression Add(ObjectExpression left, ObjectExpression right)
        {
            // InferType gives a type only when every non-null operand type has the same kind. For
            // example, two types of one kind, one nullable with length 10 and one not nullable
            // with length 20, give a nullable type of that kind with length 20. If the kinds
            // differ, the type is null.
            return Add(left, right, InferType(left?.Type, right?.Type));
        }

        public static AddExpression Add(ObjectExpression left, ObjectExpression right, MetadataType type)
        {
            return new AddExpression(left, right, type);
        }

        public static ObjectExpression AndAll(params ObjectExpression[] items)
        {
            return AndAll(items.AsEnumerable());
        }

        /// <summary>
        /// Null entries are skipped. An empty or all-null sequence returns null, and a single
        /// non-null item is returned as-is rather than wrapped. Three items a, b and c give
        /// And(And(a, b), c).
        /// </summary>
        public static ObjectExpression AndAll(IEnumerable<ObjectExpression> items)
        {
            return Aggregate(items, And);
        }

        public static AndExpression And(ObjectExpression left, ObjectExpression right)
        {
            return new AndExpression(left, right);
        }

        public static BitwiseAndExpression BitwiseAnd(ObjectExpression left, ObjectExpression right)
        {
            return BitwiseAnd(left, right, InferType(left?.Type, right?.Type));
        }

        public static BitwiseAndExpression BitwiseAnd(ObjectExpression left, ObjectExpression right, MetadataType type)
        {
            return new BitwiseAndExpression(left, right, type);
        }

        public static BitwiseNotExpression BitwiseNot(ObjectExpression expression)
        {
            return new BitwiseNotExpression(expression);
        }

        public static BitwiseOrExpression BitwiseOr(ObjectExpression left, ObjectExpression right)
        {
            return BitwiseOr(left, right, InferType(left?.Type, right?.Type));
        }

        public static BitwiseOrExpression BitwiseOr(ObjectExpression left, ObjectExpression right, MetadataType type)
        {
            return new BitwiseOrExpression(left, right, type);
        }

        public static BitwiseXorExpression BitwiseXor(ObjectExpression left, ObjectExpression right)
        {
            return BitwiseXor(left, right, InferType(left?.Type, right?.Type));
        }

        public static BitwiseXorExpression BitwiseXor(ObjectExpression left, ObjectExpression right, MetadataType type)
        {
            return new BitwiseXorExpression(left, right, type);
        }

        public static CaseExpression Case(IReadOnlyCollection<CaseSection> sections, ObjectExpression defaultSection = null, MetadataType type = null)
        {
            // Passing null as the subject expression builds the form where each section carries
            // its own condition.
            return Case(null, sections, defaultSection, type);
        }

        public static CaseExpression Case(ObjectExpression expression, IReadOnlyCollection<CaseSection> sections, ObjectExpression defaultSection = null, MetadataType type = null)
        {
            return new CaseExpression(expression, sections, defaultSection, type);
        }

        public static CaseExpression IsThenElse(ObjectExpression condition, ObjectExpression then, ObjectExpression @else = null, MetadataType type = null) 
        {
            // Builds a one-section case. When @else is null, no default section is supplied.
            return Case(Sequence.Single(CaseSection(condition, then)), @else, type); 
        }
        
        public static CaseSection CaseSection(ObjectExpression condition, ObjectExpression expression) 
        {
            return new CaseSection(condition, expression);
        }

        public static ConstantExpression Constant(object value, bool nullable = false)
        {
            // The type is derived from the runtime value. The nullable flag controls whether that
            // derived type is marked nullable.
            return Constant(value, MetadataType.FromValue(value, nullable));
        }

        public static ConstantExpression Constant(object value, MetadataType type)
        {
            return new ConstantExpression(value, type);
        }

        public static DatabaseColumnExpression DatabaseColumn(SourceId sourceId, string tableName, string columnName, MetadataType type = null)
        {
            return new DatabaseColumnExpression(sourceId, tableName, columnName, type);
        }

        public static DivideExpression Divide(ObjectExpression left, ObjectExpression right)
        {
            return Divide(left, right, InferType(left?.Type, right?.Type));
        }

        public static DivideExpression Divide(ObjectExpression left, ObjectExpression right, MetadataType type)
        {
            return new DivideExpression(left, right, type);
        }

        public static InstanceFilterExpression InstanceFilter(ObjectId processId, ObjectId objectId)
        {
            return new InstanceFilterExpression(processId, objectId);
        }

        public static MinusExpression Minus(ObjectExpression expression)
        {
            return new MinusExpression(expression);
        }

        public static ModuloExpression Modulo(ObjectExpression left, ObjectExpression right)
        {
            return new ModuloExpression(left, right);
        }

        public static MultiplyExpression Multiply(ObjectExpression left, ObjectExpression right)
        {
            return Multiply(left, right, InferType(left?.Type, right?.Type));
        }

        public static MultiplyExpression Multiply(ObjectExpression left, ObjectExpression right, MetadataType type)
        {
            return new MultiplyExpression(left, right, type);
        }

        public static DatabaseFunctionExpression DatabaseFunction(string name, MetadataType type = null, params ObjectExpression[] arguments)
        {
            return DatabaseFunction(name, arguments.AsEnumerable(), type);
        }

        public static DatabaseFunctionExpression DatabaseFunction(string name, IEnumerable<ObjectExpression> arguments, MetadataType type = null)
        {
            return new DatabaseFunctionExpression(name, arguments, type);
        }

        public static DirectExpression Direct(object value)
        {
            // No per-database values are given, so only the default value is stored.
            return Direct(null, value);
        }

        public static DirectExpression Direct(IEnumerable<KeyValuePair<EDatabaseType, object>> values, object defaultValue)
        {
            return new DirectExpression(values, defaultValue);
        }

        public static EqualExpression Equal(ObjectExpression left, ObjectExpression right, bool ignoreCase = false)
        {
            return new EqualExpression(left, right, ignoreCase);
        }

        public static EqualExpression EqualIgnoreCase(ObjectExpression left, ObjectExpression right)
        {
            return Equal(left, right, true);
        }

        public static ObjectExpression IsTrue(ObjectExpression expression)
        {
            // The test is expressed as "not equal to false" rather than "equal to true", which
            // makes it the complementary comparison of IsFalse below.
            return NotEqual(expression, Constant(false, MetadataType.Bool));
        }

        public static ObjectExpression IsFalse(ObjectExpression expression)
        {
            return Equal(expression, Constant(false, MetadataType.Bool));
        }

        public static ExternalParameterExpression ExternalParameter(string name, MetadataType type = null)
        {
            return new ExternalParameterExpression(name, type);
        }

        public static GreaterThanExpression GreaterThan(ObjectExpression left, ObjectExpression right)
        {
            return new GreaterThanExpression(left, right);
        }

        public static GreaterThanOrEqualExpression GreaterThanOrEqual(ObjectExpression left, ObjectExpression right)
        {
            return new GreaterThanOrEqualExpression(left, right);
        }

        public static BetweenExpression Between(ObjectExpression expression, ObjectExpression left, ObjectExpression right)
        {
            return new BetweenExpression(expression, left, right);
        }

        public static PlusExpression Plus(ObjectExpression expression)
        {
            return new PlusExpression(expression);
        }

        public static ProcessFilterMissingStepsExpression ProcessFilterMissingSteps(ObjectId processId, IEnumerable<ObjectExpression> steps)
        {
            return new ProcessFilterMissingStepsExpression(processId, steps);
        }

        public static ProcessFilterStepRepetitionExpression ProcessFilterStepExists(ObjectId processId, ObjectExpression step, ObjectExpression count)
        {
            return new ProcessFilterStepRepetitionExpression(processId, step, count);
        }

        public static ProcessFilterTransitionBetweenStepsExpression ProcessFilterTransitionBetweenSteps(ObjectId processId, ObjectExpression from, ObjectExpression to, ObjectExpression intervalFrequency, ObjectExpression intervalLength, bool useAtMostCalculation = false)
        {
            return new ProcessFilterTransitionBetweenStepsExpression(processId, from, to, intervalFrequency, intervalLength, useAtMostCalculation);
        }

        public static IsNotNullExpression IsNotNull(ObjectExpression expression)
        {
            return new IsNotNullExpression(expression);
        }

        public static IsNullExpression IsNull(ObjectExpression expression)
        {
            return new IsNullExpression(expression);
        }

        public static KnownVariableExpression KnownVariable(string name, MetadataType type = null)
        {
            return new KnownVariableExpression(name, type);
        }

        public static LessThanExpression LessThan(ObjectExpression left, ObjectExpression right)
        {
            return new LessThanExpression(left, right);
        }

        public static LessThanOrEqualExpression LessThanOrEqual(ObjectExpression left, ObjectExpression right)
        {
            return new LessThanOrEqualExpression(left, right);
        }

        public static LikeExpression Like(ObjectExpression expression, string pattern)
        {
            return new LikeExpression(expression, pattern);
        }

        public static MetricDimensionExpression MetricDimension(ObjectId objectId, string key, bool applyTranslation, MetadataType type = null)
        {
            return new MetricDimensionExpression(objectId, key, applyTranslation, type);
        }

        public static NewVariableExpression NewVariable(string name, ObjectExpression expression)
        {
            return new NewVariableExpression(name, expression);
        }

        public static NotEqualExpression NotEqual(ObjectExpression left, ObjectExpression right)
        {
            return new NotEqualExpression(left, right);
        }

        public static NotExpression Not(ObjectExpression expression)
        {
            return new NotExpression(expression);
        }

        public static NullExpression Null(MetadataType type = null)
        {
            return new NullExpression(type);
        }

        /// <summary>
        /// Shared singleton instances are used for the boolean literals. They compare equal to any
        /// other node of the same kind and type through Equals.
        /// </summary>
        public static FalseExpression False { get; } = new FalseExpression();

        public static TrueExpression True { get; } = new TrueExpression();

        /// <summary>
        /// The type may be null, which the helper methods in this class treat as unknown.
        /// </summary>
        protected ObjectExpression(MetadataType type)
        {
            this.type = type;
        }

        public MetadataType Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// This property backs the DebuggerDisplay attribute on the class, so the debugger shows
        /// the expression's string form.
        /// </summary>
        private string DebuggerDisplay
        {
            get { return this.ToExpressionString(); }
        }

        /// <summary>
        /// The exception is returned rather than thrown, so callers write "throw
        /// UnexpectedKind(...)" and the compiler sees the branch end. A null expression still
        /// formats, with an empty kind.
        /// </summary>
        public static Exception UnexpectedKind(ObjectExpression expression)
        {
            return new InvalidOperationException(
                string.Format("Unexpected expression kind: {0} in expression {1}.", expression?.Kind, expression));
        }

        public static Exception UnexpectedKind(ObjectExpressionKind kind)
        {
            return new InvalidOperationException(string.Format("Unexpected expression kind: {0}.", kind));
        }

        /// <summary>
        /// This fold is shared by AndAll and OrAll. The func argument is the And or Or factory, and
        /// the generic T lets those method groups, which return derived types, bind to it.
        /// </summary>
        private static ObjectExpression Aggregate<T>(IEnumerable<ObjectExpression> items, Func<ObjectExpression, ObjectExpression, T> func)
             where T : ObjectExpression
    {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            if (func == null)
            {
                throw new ArgumentNullException("func");
            }

            ObjectExpression ret = null;
            foreach (ObjectExpression item in items)
            {
                // When nothing has been kept yet, the item becomes the result, even if it is null.
                // Afterwards, a null item leaves the result unchanged, and any other item is
                // combined as func(result, item). For example, [a, null, b] gives a, then a again,
                // then func(a, b).
                ret = ret != null ? item != null ? func(ret, item) : ret : item;
            }

            return ret;
        }

        protected static MetadataType InferType(params MetadataType[] types)
        {
            return InferType(types.AsEnumerable());
        }

        /// <summary>
        /// A null sequence is treated as empty, and null entries are ignored. If no types remain,
        /// the result is null.
        /// </summary>
        protected static MetadataType InferType(IEnumerable<MetadataType> types)
        {
            ETypeKind? kind = null;
            bool isNullable = false;
            int? length = null;
            foreach (MetadataType type in types ?? Enumerable.Empty<MetadataType>())
            {
                if (type == null)
                {
                    continue;
                }

                if (kind == null)
                {
                    kind = type.Kind;
                }
                else if (kind != type.Kind)
                {
                    // A single kind mismatch makes the inferred type unknown, so Add and the other
                    // arithmetic factories then build a node with a null type.
                    return null;
                }

                // The result is nullable if any contributing type is nullable.
                isNullable |= type.IsNullable;
                // This keeps the largest length seen, and lengths that are null do not reset it.
                // For example, lengths null, 5 and 3 give 5, while lengths that are all null give
                // null.
                length = type.Length != null ? length != null ? Math.Max(type.Length.Value, length.Value) : type.Length : length;
            }

            if (!kind.HasValue)
            {
                return null;
            }

            // MetadataType.Get builds the final type from the agreed kind, the combined
            // nullability and the maximum length.
            return MetadataType.Get(kind.Value, isNullable, length);
        }

        public ObjectExpression Clone()
        {
            // The copy is produced entirely by the derived node's CloneCore.
            return this.CloneCore();
        }

        /// <summary>
        /// A null side counts as unknown, so the other side is returned. If both are null, the
        /// result is null. Only when both are known does MetadataType.ResultOf decide.
        /// </summary>
        protected static MetadataType ResultOf(MetadataType left, MetadataType right)
        {
            if (left == null)
            {
                return right;
            }

            if (right == null)
            {
                return left;
            }

            return MetadataType.ResultOf(left, right);
        }

        /// <summary>
        /// When check is null, the result is null even if type is known. Otherwise it is type with
        /// check's nullability, or null if type itself is null.
        /// </summary>
        protected static MetadataType WithIsNullable(MetadataType type, MetadataType check)
        {
            if (check == null)
            {
                return null;
            }

            return type?.WithIsNullable(check.IsNullable);
        }

        public override int GetHashCode()
        {
            // The ^ operator binds tighter than ??, so a null Type makes the whole lifted XOR
            // null, and the hash becomes 0. Equal nodes therefore still hash alike, because Equals
            // also compares Type.
            return (this.Kind.GetHashCode() ^ this.Type?.GetHashCode() ?? 0);
        }

        /// <summary>
        /// Derived nodes override this to add their own operands. They still depend on this base
        /// check that Kind and Type match, and Type is compared with MetadataType's == operator.
        /// </summary>
        public virtual bool Equals(ObjectExpression other)
        {
            return other != null && other.Kind == this.Kind && other.Type == this.Type;
        }

        public static bool operator ==(ObjectExpression left, ObjectExpression right)
        {
            // object.Equals returns true for two nulls and false when exactly one side is null.
            // Otherwise it calls the virtual Equals(object), which routes to the typed override.
            return object.Equals(left, right);
        }

        public static bool operator !=(ObjectExpression left, ObjectExpression right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            // A non-expression argument becomes null through the as cast, and it is therefore
            // unequal.
            return this.Equals(obj as ObjectExpression);
        }

        public static ObjectExpression OrAll(params ObjectExpression[] items)
        {
            return OrAll(items.AsEnumerable());
        }

        public static ObjectExpression OrAll(IEnumerable<ObjectExpression> items)
        {
            // Works the same as AndAll but builds a left-nested chain of Or nodes, with the same
            // null and empty handling.
            return Aggregate(items, Or);
        }

        public static OrExpression Or(ObjectExpression left, ObjectExpression right)
        {
            return new OrExpression(left, right);
        }

        public static ProcessAttributeExpression ProcessAttribute(ObjectId objectId, string key)
        {
            return new ProcessAttributeExpression(objectId, key);
        }

        public static ProcessPropertyExpression ProcessProperty(ObjectId objectId, string key, bool applyTranslation, MetadataType type = null)
        {
            return new ProcessPropertyExpression(objectId, key, applyTranslation, type);
        }

        public static RecordFieldExpression RecordField(ObjectId objectId, string key, bool applyTranslation, MetadataType type = null)
        {
            return new RecordFieldExpression(objectId, key, applyTranslation, type);
        }

        public static StoredConstantExpression StoredConstant(Guid id, string name, MetadataType type = null)
        {
            return new StoredConstantExpression(id, name, type);
        }

        public static StoredParameterExpression StoredParameter(Guid id, string name, MetadataType type = null)
        {
            return new StoredParameterExpression(id, name, type);
        }

        public static SubtractExpression Subtract(ObjectExpression left, ObjectExpression right)
        {
            return Subtract(left, right, InferType(left?.Type, right?.Type));
        }

        public static SubtractExpression Subtract(ObjectExpression left, ObjectExpression right, MetadataType type)
        {
            return new SubtractExpression(left, right, type);
        }

        public static SwimlaneGroupsExpression SwimlaneGroups(ObjectId processId, ObjectId objectId)
        {
            // Wraps the single id in a one-element sequence. The cast selects the
            // IEnumerable<ObjectId> overload rather than the params one.
            return SwimlaneGroups(processId, (IEnumerable<ObjectId>)Sequence.Single(objectId));
        }

        public static SwimlaneGroupsExpression SwimlaneGroups(ObjectId processId, params ObjectId[] items)
        {
            return SwimlaneGroups(processId, items.AsEnumerable());
        }

        public static SwimlaneGroupsExpression SwimlaneGroups(ObjectId processId, IEnumerable<ObjectId> items)
        {
            return new SwimlaneGroupsExpression(processId, items);
        }

        public static InExpression In(ObjectExpression expression, params ObjectExpression[] values)
        {
            // Every In and NotIn overload funnels into the final overload. NotIn differs only in
            // passing isNot as true.
            return In(expression, false, values.AsEnumerable());
        }

        public static InExpression In(ObjectExpression expression, IEnumerable<ObjectExpression> values)
        {
            return In(expression, false, values);
        }

        public static InExpression NotIn(ObjectExpression expression, params ObjectExpression[] values)
        {
            return In(expression, true, values.AsEnumerable());
        }

        public static InExpression NotIn(ObjectExpression expression, IEnumerable<ObjectExpression> values)
        {
            return In(expression, true, values);
        }

        public static InExpression In(ObjectExpression expression, bool isNot, params ObjectExpression[] values)
        {
            return In(expression, isNot, values.AsEnumerable());
        }

        public static InExpression In(ObjectExpression expression, bool isNot, IEnumerable<ObjectExpression> values)
        {
            return new InExpression(expression, isNot, values);
        }

        /// <summary>
        /// These shared static comparers let derived nodes compare collections of child expressions
        /// without creating a comparer on each call. This one is built by
        /// Comparers.CollectionReadOnly.
        /// </summary>
        protected static IEqualityComparer<IReadOnlyCollection<ObjectExpression>> OredredEqualityComparer { get; } =
            Comparers.CollectionReadOnly<ObjectExpression>();

        /// <summary>
        /// This comparer is built by Comparers.Set instead of Comparers.CollectionReadOnly.
        /// </summary>
        protected static IEqualityComparer<IReadOnlyCollection<ObjectExpression>> UnoredredEqualityComparer { get; } =
            Comparers.Set<ObjectExpression>();
   
    }
}
