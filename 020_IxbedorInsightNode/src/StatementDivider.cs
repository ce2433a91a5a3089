/*
 * Splits filter statements into per-source filter parts. Each statement has its parameters
 * replaced and is parsed by a shunting-yard builder into an OperandNode tree. The tree is then cut
 * at every And into conjuncts, and each conjunct records the table aliases it reads. A conjunct
 * reading exactly one alias is tried as a time filter (a field compared with a DateTime constant)
 * and, failing that, as a simple field filter. Divide then merges all conjuncts with the same
 * alias set into one FilterPart, rejoining their operands with And, pooling their field filters
 * and keeping one intersected time filter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
	internal sealed class StatementDivider
    {
        /// <summary>
        /// Shared by the grouping in Group and by the FilterPartsCollection keys, so both treat the
        /// same alias collections as equal.
        /// </summary>
        private static readonly IEqualityComparer<ICollection<string>> SourcesComparer = Comparers.Collection<string>();

        /// <summary>
        /// One condition on one field: the field id plus a FilterValue built from the filter kind
        /// and its values; the params array may be empty.
        /// </summary>
        public sealed class FieldFilter
        {
            public FieldFilter(string field, EFilterType filterType, params object[] values)
            {
	            this.Field = field;
	            this.FilterValue = new FilterValue(filterType, values);
            }

            public FilterValue FilterValue { get; private set; }
            public string Field { get; private set; }
        }

        /// <summary>
        /// Bounds one time dimension to an interval; with no interval given it defaults to
        /// DateTimeInterval.Infinity().
        /// </summary>
        public sealed class TimeFilter
        {
            public TimeFilter(string timeDimensionId, DateTimeInterval interval = null)
            {
            
                TimeDimensionId = timeDimensionId;
                Interval = interval ?? DateTimeInterval.Infinity();
            }

            /// <summary>
            /// Turns one comparison into a one-sided interval: field &lt;= dateTime gives an
            /// interval with no start that ends at dateTime, and field &gt; dateTime gives one that
            /// starts at dateTime with no end. Any other operator throws, which is why AsTimeFilter
            /// only calls this with these two.
            /// </summary>
            public TimeFilter(string timeDimensionId, DateTime dateTime, EOperatorType @operator)
            {
                TimeDimensionId = timeDimensionId;
                switch (@operator)
                {
                    case EOperatorType.LessOrEqual:
                        Interval = DateTimeInterval.Create(null, to: dateTime);
                        break;
                    case EOperatorType.GreaterThan:
                        Interval = DateTimeInterval.Create(from: dateTime, null);
                        break;
                    default: throw new ArgumentException("@operator");
                }
            }

            public string TimeDimensionId { get; private set; }
            public DateTimeInterval Interval { get; private set; }

        }

        /// <summary>
        /// The conditions that touch one set of table aliases: the infix operand tokens to
        /// evaluate, an optional time filter and any field filters extracted from them.
        /// </summary>
        public sealed class FilterPart
        {
            /// <summary>
            /// The named argument fieldFilter: null binds the call to the single-filter overload,
            /// which creates an empty Filter; the list is appended afterwards, and a null list
            /// leaves Filter empty.
            /// </summary>
            public FilterPart(IEnumerable<string> sources, IEnumerable<BaseExpressionElement> operands, TimeFilter timeFilter = null, IList<FieldFilter> fieldFilters = null)
                : this(sources, operands, timeFilter, fieldFilter: null)
            {
                if (fieldFilters != null)
                {
                    Filter.AddRange(fieldFilters);
                }
            }

            public FilterPart(IEnumerable<string> sources, IEnumerable<BaseExpressionElement> operands, TimeFilter timeFilter = null, FieldFilter fieldFilter = null)
            {
                Sources = sources.ToReadOnlyList();
                Operands = operands.ToReadOnlyList();
                this.TimeFilter = timeFilter;

                // Filter is always a fresh list, so two parts never share one filter list.
                Filter = new List<FieldFilter>();

                if (fieldFilter != null)
                {
                    Filter.Add(fieldFilter);
                }
            }

            public ReadOnlyCollection<string> Sources { get; private set; }
            public ReadOnlyCollection<BaseExpressionElement> Operands { get; private set; }
            public TimeFilter TimeFilter { get; private set; }

            public IList<FieldFilter> Filter { get; private set; }


        }

        /// <summary>
        /// Parts keyed by their alias collection under SourcesComparer; Group yields one part per
        /// distinct alias set, so the parts Divide passes in carry distinct keys.
        /// </summary>
        public sealed class FilterPartsCollection : KeyedItemCollection<ICollection<string>, FilterPart>
        {
            public FilterPartsCollection(IEnumerable<FilterPart> parts = null) : base(parts ?? Enumerable.Empty<FilterPart>(), SourcesComparer)
            {
            }

            protected override ICollection<string> GetKeyForItem(FilterPart item)
            {
                return item.Sources;
            }
        }


        /// <summary>
        /// All four arguments are required; they are used only to build QueryParameters, which
        /// later replaces parameters in each statement.
        /// </summary>
        public StatementDivider(IDBMappingDocument document, Project project, DateTimeInterval interval, IDictionary<Guid, object> parametersValues)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (interval == null)
            {
                throw new ArgumentNullException("interval");
            }

            if (parametersValues == null)
            {
                throw new ArgumentNullException("parametersValues");
            }

            Project = project;
            QueryParameters = new QueryParameters(document, project, interval, parametersValues);
        }

        private Project Project { get; set; }
        private QueryParameters QueryParameters { get; set; }

        /// <summary>
        /// Null or empty statements contribute no parts; the rest are parsed, split at And and
        /// merged, so the result holds one part per distinct alias set read by any conjunct.
        /// </summary>
        public FilterPartsCollection Divide(IEnumerable<BaseStatement> statements)
        {
            if (statements == null)
            {
                throw new ArgumentNullException("statements");
            }
            else
            {
                return new FilterPartsCollection( Group(statements.Select(DivideToParts).SelectMany(item => item)));
            }
        }


        /// <summary>
        /// Merges parts with equal alias sets; e.g. parts on {a} with operands a.x &gt; 1 and a.y =
        /// 2 become one part on {a} whose operands are joined with And and whose Filter lists both
        /// parts' field filters in order.
        /// </summary>
        private static IEnumerable<FilterPart> Group(IEnumerable<FilterPart> parts)
        {
            if (parts == null)
            {
                throw new ArgumentNullException("parts");
            }

            // GroupBy keeps groups in the order their first part appears, so output order follows
            // the statements and their conjuncts.
            var partsBySource = parts.GroupBy(item => item.Sources, item => item, SourcesComparer).ToList();

            // Each part's operand list is combined through JoinMany with an And operator,
            // rebuilding one conjunction for the whole group.
            Func<IEnumerable<FilterPart>, IEnumerable<BaseExpressionElement>> joinParts
                = items => items.Select(item => item.Operands).JoinMany<BaseExpressionElement>(new Operator(EOperatorType.And));

            
            foreach (var group in partsBySource)
            {
                var items = group.ToList();

                var operands = joinParts(items);
                var filters = items.SelectMany(item => item.Filter).ToList();

                // Time filters are grouped by dimension; parts without one add no interval, and
                // every part's operands, time conditions included, stay in the joined conjunction.
                var timeFilter = group.Where(item => item.TimeFilter != null).GroupBy(item => item.TimeFilter.TimeDimensionId, item => item).ToList();

                TimeFilter merged = null;

                if (timeFilter.Any())
                {
                    // The intervals of each dimension are intersected; each GroupBy group holds at
                    // least one part, so the seedless Aggregate always has a first value.
                    var intervals = timeFilter.Select(item => new { item, interval = item.Select(f => f.TimeFilter.Interval).Aggregate((f, s) => f.Intersect(s)) }).ToList();

					// Only one dimension survives: the one whose intersected interval is shortest,
					// the first one on a tie. E.g. dimension A bounded from day 0 onward and up to
					// day 60 intersects to 60 days, while B has one 10-day interval, so merged
					// uses B, and A's bounds remain only in the operands.
					var minIntervalDuration = intervals.Min(item => item.interval.Duration.TotalMilliseconds);
                    var result = intervals.First(item => item.interval.Duration.TotalMilliseconds == minIntervalDuration);

                    merged = new TimeFilter(result.item.Key, result.interval);
                }

                yield return new FilterPart(group.Key, operands, merged, filters);
            }
        }


        /// <summary>
        /// Yields one part per And-conjunct of the statement, or nothing when the statement is null
        /// or empty.
        /// </summary>
        private IEnumerable<FilterPart> DivideToParts(BaseStatement statement)
        {
            if (statement.IsNullOrEmpty())
            {
                yield break;
            }
            else
            {
                // Parameters are replaced before the tree is built, so filters are extracted from
                // the substituted statement.
                var statementWithParameter = QueryParameters.ReplaceParameters(statement);

                // A fresh builder per statement keeps one statement's operator and node stacks
                // from mixing with another's.
                var operandsBuilder = new TreeOperandsBuilder(this.Project);
                var tree = operandsBuilder.Build(statementWithParameter);


                foreach (var item in tree.Divide())
                {
                    var sources = item.Sources();
                    // Filters are extracted only from conjuncts that read exactly one alias, and a
                    // field filter is tried only when no time filter was found, so a part carries
                    // at most one of the two.
                    var timeFilter = sources.Count == 1 ? AsTimeFilter(item) : null;
                    var fieldFilter = timeFilter == null && sources.Count == 1
                        ? AsFieldFilter(item)
                        : null;

                    var part = new FilterPart(sources, item.ToOperands(), timeFilter, fieldFilter);

                    yield return part;
                }
            }
        }


        #region Вспомогательные методы

        /// <summary>
        /// Only an operator node with exactly two children can become a time filter; anything else
        /// gives null.
        /// </summary>
        private TimeFilter AsTimeFilter(OperandNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (!node.IsOperator || node.Child.Count != 2)
            {
                return null;
            }

            return AsTimeFilter(node.Child[0], node.Child[1], node.Operator.OperatorType);
        }

        /// <summary>
        /// Accepts a field on the left and a DateTime constant on the right with &lt;= or &gt;;
        /// other relational forms get one more try with the sides swapped and the operator
        /// mirrored. Traces: X &lt; d mirrors to d &gt; X and succeeds; d &gt;= X mirrors to X
        /// &lt;= d, whose left side is not a field, so the result is null.
        /// </summary>
        private TimeFilter AsTimeFilter(OperandNode left, OperandNode right, EOperatorType @operator, bool rotate = true)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            if (!IsRelational(@operator))
            {
                return null;
            }

            // Operand is null when a side is an operator node, so a nested expression on either
            // side yields null here or after the swap.
            var filedId = left.Operand as FieldOperand;
            var contant = right.Operand as Constant;

            // Ends the attempt when only one of field and constant is present, or when the
            // constant is not a DateTime; when both are absent, the sides may still be swapped.
            if ((filedId == null ^ contant == null) || (contant != null && contant.ValueType != ETypeKind.DateTime))
            {
                return null;
            }
            else if (filedId != null && (@operator == EOperatorType.LessOrEqual || @operator == EOperatorType.GreaterThan))
            {
                // The constant is non-null here too, since the check above rejects a field without
                // a constant, and that check also made it a DateTime constant, so the cast holds.
                return new TimeFilter(filedId.FieldId, (DateTime) contant.GetValue(), @operator);
            }
            else if (rotate)
            {
                // Only relational operators reach this point, so Rotate does not throw; rotate:
                // false stops a second swap.
                var newOperator = Rotate(@operator);
                return AsTimeFilter(right, left, newOperator, false);
            }


            return null;
        }


        /// <summary>
        /// Recognises a conjunct on at most one alias as a field filter; leaves, operators without
        /// a filter-kind mapping and Or give null.
        /// </summary>
        private FieldFilter AsFieldFilter(OperandNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (!node.IsOperator || node.Sources().Count > 1)
            {
                return null;
            }
            else
            {
                // GetFilterType also acts as a whitelist: arithmetic operators map to null, so a.x
                // + 1 as a conjunct yields no filter.
                var op = node.Operator.OperatorType;
                var filterType = GetFilterType(op);

                if (!filterType.HasValue)
                {
                    return null;
                }

                if (filterType.Value == EFilterType.IsNull || filterType.Value == EFilterType.IsNotNull)
                {
                    var filed = node.Operand as FieldOperand;
                    if (filed == null)
                    {
                        return null;
                    }
                    else
                    {
                        return new FieldFilter(filed.FieldId, filterType.Value);
                    }
                }
                else if(op == EOperatorType.And)
                {
                    var first = AsFieldFilter(node.Child[0]);
                    var second = AsFieldFilter(node.Child[1]);

                    if(first != null && second != null)
                    {
                        return new FieldFilter(first.Field, EFilterType.Between, first.FilterValue, second.FilterValue);
                    }
                }
                else if(op == EOperatorType.Or)
                {
                    // Or yields no field filter even though GetFilterType maps it to WhereIn, so a
                    // disjunction travels only as operands.
                    return null;
                }
                else if(node.Child.Count == 2 && node.Child.All(item => item.IsOperand))
                {
                    // Both children must be leaves, so a.x > 5 qualifies while a.x + 1 > 5 does
                    // not.
                    return AsFieldFilter(node.Child[0].Operand, node.Child[1].Operand, node.Operator.OperatorType);
                }
            }
            
            return null;
        }


        /// <summary>
        /// Builds field-operator-constant; a constant-first form such as 5 &lt; a.x is swapped once
        /// with the operator mirrored, giving Greater with value 5. Equal and NotEqual are swapped
        /// without mirroring, so 5 = a.x gives Equal with 5.
        /// </summary>
        private FieldFilter AsFieldFilter(BaseOperand first, BaseOperand second, EOperatorType @operator, bool rotate = true)
        {
            if (first == null)
            {
                throw new ArgumentNullException("first");
            }

            if (second == null)
            {
                throw new ArgumentNullException("second");
            }

            var field = first as FieldOperand;
            var constant = second as Constant;

            // Rejects a field without a constant (such as two fields), a constant without a field,
            // and a swapped second attempt that still finds no field.
            if((field == null ^ constant == null) || (field == null && !rotate))
            {
                return null;
            }
            else if(field != null)
            {
                var filterType = GetFilterType(@operator);

                if(!filterType.HasValue)
                {
                    return null;
                }

                // The constant is non-null here because the first check rejects a field without
                // one.
                return new FieldFilter(field.FieldId, filterType.Value, constant.GetValue());
            }
            else
            {
                @operator = IsRelational(@operator) ? Rotate(@operator) : @operator;

                return AsFieldFilter(second, first, @operator, rotate: false);
            }

            
        }

        /// <summary>
        /// Maps comparison and logic operators to filter kinds; any unlisted operator, such as
        /// arithmetic or a bracket, gives null.
        /// </summary>
        private static EFilterType? GetFilterType(EOperatorType operatorType)
        {
            switch (operatorType)
            {
                case EOperatorType.And:
                    return EFilterType.Between;
                case EOperatorType.Equal:
                    return EFilterType.Equal;
                case EOperatorType.GreaterThan:
                    return EFilterType.Greater;
                case EOperatorType.GreaterOrEqual:
                    return EFilterType.GreaterOrEqual;
                case EOperatorType.IsNotNull:
                    return EFilterType.IsNotNull;
                case EOperatorType.IsNull:
                    return EFilterType.IsNull;
                case EOperatorType.LessThan:
                    return EFilterType.Less;
                case EOperatorType.LessOrEqual:
                    return EFilterType.LessOrEqual;
                case EOperatorType.NotEqual:
                    return EFilterType.NotEqual;
                case EOperatorType.Or:
                    return EFilterType.WhereIn;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only these four ordering comparisons can be mirrored by Rotate.
        /// </summary>
        private static bool IsRelational(EOperatorType @operator)
        {
            switch (@operator)
            {
                case EOperatorType.GreaterThan:
                case EOperatorType.GreaterOrEqual:
                case EOperatorType.LessThan:
                case EOperatorType.LessOrEqual:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Mirrors an operator for swapped operands, not its negation: a &lt; b equals b &gt; a, so
        /// LessThan becomes GreaterThan.
        /// </summary>
        private static EOperatorType Rotate(EOperatorType @operator)
        {
            switch (@operator)
            {
                case EOperatorType.LessThan:
                    return EOperatorType.GreaterThan;
                case EOperatorType.LessOrEqual:
                    return EOperatorType.GreaterOrEqual;
                case EOperatorType.GreaterThan:
                    return EOperatorType.LessThan;
                case EOperatorType.GreaterOrEqual:
                    return EOperatorType.LessOrEqual;
                default:
                    throw new ArgumentException("Rotate is only allowed for relational operators", "@operator");
            }
        }


        #endregion


        /// <summary>
        /// Turns a statement's flat infix token stream into an OperandNode tree by the
        /// shunting-yard method: operands go on Nodes, and operators wait on Operators until an
        /// operator of lower or equal priority, a closing bracket or the end of input makes them
        /// reduce.
        /// </summary>
        public sealed class TreeOperandsBuilder : CommonStatementVisitor<OperandNode>
        {
            /// <summary>
            /// Higher numbers bind tighter. Brackets have the lowest priority, so no real operator
            /// pops an open bracket; an operator type missing here makes the dictionary indexer
            /// throw KeyNotFoundException.
            /// </summary>
            private static readonly ReadOnlyDictionary<EOperatorType, int> Prioritet = new Dictionary<EOperatorType, int>
            {
                { EOperatorType.IsNull, 7 },
                { EOperatorType.IsNotNull, 7 },
                { EOperatorType.Subtraction, 6 },
                { EOperatorType.Addition, 6 },
                { EOperatorType.Division, 5 },
                { EOperatorType.Multiplication, 5 },
                { EOperatorType.GreaterThan, 4 },
                { EOperatorType.LessThan, 4 },
                { EOperatorType.GreaterOrEqual, 4 },
                { EOperatorType.LessOrEqual, 4 },
                { EOperatorType.Equal, 4 },
                { EOperatorType.NotEqual, 4 },
                { EOperatorType.And, 3 },
                { EOperatorType.Or, 2 },
                { EOperatorType.LeftBracket, 1 },
                { EOperatorType.RightBracket, 1 }
            }.AsReadOnly();
            
            public TreeOperandsBuilder(Project project):base(project)
            {
                Operators = new Stack<Operator>();
                Nodes = new Stack<OperandNode>();
            }

            /// <summary>
            /// Working stacks shared by all Visit calls; they are never cleared, so a builder
            /// serves one statement.
            /// </summary>
            private Stack<OperandNode> Nodes { get; set; }
            private Stack<Operator> Operators { get; set; }

            public static int GetPriority(EOperatorType @operator)
            {
                return Prioritet[@operator];
            }

            public static int GetPriority(Operator @operator)
            {
                if(@operator == null)
                {
                    throw new ArgumentNullException("@operator");
                }

                return Prioritet[@operator.OperatorType];
            }

            /// <summary>
            /// Trace for a &gt; 1 And b &lt; 2: &gt; is pushed, And (3) pops &gt; (4) into
            /// node(&gt;, a, 1), &lt; (4) waits on top of And, and the final drain builds
            /// node(&lt;, b, 2) and then node(And, ...).
            /// </summary>
            public OperandNode Build(BaseStatement statement)
            {
                if(statement == null)
                {
                    throw new ArgumentNullException("statement");
                }

                Visit(statement);
    
                while (Operators.Count > 0)
                {
                    ProcessOperator(Operators.Pop());
                }

                // A well-formed statement leaves exactly one node; an empty one leaves none and
                // returns null, and leftover nodes make SingleOrDefault throw.
                return this.Nodes.SingleOrDefault();
            }

            public override void Visit(BaseOperand operand)
            {
                if(operand == null)
                {
                    throw new ArgumentNullException("operand");
                }

               Nodes.Push(new OperandNode(operand));
            }

            /// <summary>
            /// A nested expression is wrapped in bracket tokens, so its operators reduce before any
            /// operator outside it.
            /// </summary>
            public override void Visit(MathExpression mathExpression)
            {
                if(mathExpression == null)
                {
                    throw new ArgumentNullException("mathExpression");
                }

                Visit(new Operator(EOperatorType.LeftBracket));
                    base.Visit(mathExpression);
                Visit(new Operator(EOperatorType.RightBracket));
            }

            public override void Visit(Operator @operator)
            {
                if(@operator == null)
                {
                    throw new ArgumentNullException("operator");
                }


                if (@operator.OperatorType == EOperatorType.RightBracket)
                {
                    ProcessRightBracket();
                    return;
                }
                
                // An open bracket is pushed without popping anything and leaves the stack only
                // through its matching close bracket.
                if(@operator.OperatorType == EOperatorType.LeftBracket)
                {
                    Operators.Push(@operator);
                }
                else
                {
                    var prioritet = GetPriority(@operator);
                    // Popping on equal priority makes operators left-associative: a - b + c
                    // becomes (a - b) + c.
                    while (Operators.Count > 0 && prioritet <= GetPriority(Operators.Peek()))
                    {
                        ProcessOperator(Operators.Pop());
                    }

                    Operators.Push(@operator);
                }
            }


            /// <summary>
            /// Reduces one operator into a tree node: IsNull and IsNotNull take one operand, every
            /// other operator takes two.
            /// </summary>
            private void ProcessOperator(Operator @operator)
            {
                if(@operator == null)
                {
                    throw new ArgumentNullException("@operator");
                }

                if (@operator.OperatorType == EOperatorType.IsNull || @operator.OperatorType == EOperatorType.IsNotNull)
                {
                    var operand = Nodes.Pop();

                    Nodes.Push(new OperandNode(@operator, operand));
                }
                else
                {


                    // The right operand is on top of the stack, so for a - b first is b and second
                    // is a, and the node stores them as (a, b).
                    var first = Nodes.Pop();
                    var second = Nodes.Pop();

                    Nodes.Push(new OperandNode(@operator, second, first));
                }
            }

            private void ProcessRightBracket()
            {
                while (Operators.Count > 0)
                {
                    var op = Operators.Pop();

                    if (op.OperatorType == EOperatorType.LeftBracket)
                    {
                        return;
                    }
                    else
                    {

                        ProcessOperator(op);
                    }
                }

                // Reached when the operator stack empties without a matching open bracket.
                throw new ArgumentException("Left bracket isn't found");
            }

        }

        /// <summary>
        /// A leaf holds an Operand; an inner node holds an Operator with one child (IsNull,
        /// IsNotNull) or two children.
        /// </summary>
        public sealed class OperandNode
        {
	        /// <summary>
	        /// Gives leaves an empty Child list; the unary constructor sets its own list without
	        /// chaining here.
	        /// </summary>
	        private OperandNode()
	        {
				Child = new List<OperandNode>();
	        }

	        public OperandNode(BaseOperand operand) : this()
            {
                if (operand == null)
                {
                    throw new ArgumentNullException("operand");
                }

                this.Operand = operand;
            }

            public OperandNode(Operator @operator, OperandNode first, OperandNode second) : this()
            {
                if (@operator == null)
                {
                    throw new ArgumentNullException("@operator");
                }

                if (first == null)
                {
                    throw new ArgumentNullException("first");
                }

                if (second == null)
                {
                    throw new ArgumentNullException("second");
                }

                Operator = @operator;
                Child = new List<OperandNode> { first, second };
            }

			public OperandNode(Operator @operator, OperandNode operand)
            {
                if (@operator == null)
                {
                    throw new ArgumentNullException("@operator");
                }

                if (operand == null)
                {
                    throw new ArgumentNullException("operand");
                }

                Operator = @operator;
                Child = new List<OperandNode> { operand };
            }

            public BaseOperand Operand { get; private set; }
            public Operator Operator { get; private set; }

            public IList<OperandNode> Child { get; private set; }

            public bool IsOperand { get { return this.Operand != null; } }
            public bool IsOperator { get { return this.Operator != null; } }

            /// <summary>
            /// Only And nodes are split by Divide; Or and comparisons stay whole.
            /// </summary>
            private bool IsDivisible { get { return IsOperator && Operator.OperatorType == EOperatorType.And; } }


            /// <summary>
            /// Pre-order walk over this node and all its descendants.
            /// </summary>
            private IEnumerable<OperandNode> Nodes()
            {
                yield return this;

                foreach (var item in Child)
                {
                    foreach (var result in item.Nodes())
                    {
                        yield return result;
                    }
                }
            }

			/// <summary>
			/// Rebuilds infix tokens, bracketing a child whose operator priority is not above its
			/// parent's. E.g. node(And, node(Or, a, b), c) gives ( a Or b ) And c, and equal
			/// priorities are bracketed too, so (a - b) - c keeps its brackets. A unary node emits
			/// its operand, then its operator.
			/// </summary>
			public IEnumerable<BaseExpressionElement> ToOperands(EOperatorType? parentOperator = null)
			{
				if (Operand != null)
				{
					yield return Operand;
				}
				else if(Operator != null)
				{
					if(parentOperator.HasValue && TreeOperandsBuilder.GetPriority(Operator) <= TreeOperandsBuilder.GetPriority(parentOperator.Value))
					{
						yield return new Operator(EOperatorType.LeftBracket);
					}

					var first = this.Child.First();

					foreach(var left in first.ToOperands(Operator.OperatorType))
					{
						yield return left;
					}

					yield return this.Operator;

					if(Child.Count == 2)
					{
						var second = this.Child.Last();

						foreach(var right in second.ToOperands(Operator.OperatorType))
						{
							yield return right;
						}
					}

					if (parentOperator.HasValue && TreeOperandsBuilder.GetPriority(Operator) <= TreeOperandsBuilder.GetPriority(parentOperator.Value))
					{
						yield return new Operator(EOperatorType.RightBracket);
					}
				}
			}

			/// <summary>
			/// Collects the table aliases of the fields the visitor reports for the leaves below
			/// this node; the HashSet keeps each alias once.
			/// </summary>
			public ICollection<string> Sources()
            {
                var fieldFinder = new StatementVisitor();
                
                var sources = new HashSet<string>();
                fieldFinder.EventOperandAction = field => sources.Add(field.TableAlias);


                this.Nodes().Where(item => item.Operand != null).ForEach(item => fieldFinder.Visit(item.Operand));

                return sources;
            }

            /// <summary>
            /// Flattens nested And nodes into their conjuncts: (A And B) And C yields A, B, C,
            /// while (A Or B) And C yields the Or node and C. A node that is not an And is returned
            /// as it is.
            /// </summary>
            public IEnumerable<OperandNode> Divide()
            {
                if (!IsDivisible)
                {
                    yield return this;
                }
                else
                {
                    foreach (var item in this.Child)
                    {
                        foreach (var result in item.Divide())
                        {
                            yield return result;
                        }
                    }
                }
            }
        }
    }
}
