/*
 * Turns a tree of ObjectExpression nodes into a System.Linq.Expressions tree for in-memory
 * evaluation. Every visit override converts its child nodes through ConvertExpression or
 * ConvertExpressions, which open a block on the shared Stack, visit, and pop what was pushed. The
 * override then pushes exactly one LINQ expression of its own. Binary-style nodes first bring both
 * operands to one type with GetPriorityType and InMemoryFunctions.ExpressionConvert, because
 * Binary rejects operands of different types. Function calls gather their arguments on the stack,
 * pass them through the abstract ProcessArguments hook that a subclass supplies, and are built by
 * InMemoryFunctions.CreateFunction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Expressions;
using IxbeDor.Insight.DBCore;
using UnaryExpression = IxbeDor.Insight.DataProcessing.Expressions.UnaryExpression;
using BinaryExpression = IxbeDor.Insight.DataProcessing.Expressions.BinaryExpression;
using ConstantExpression = IxbeDor.Insight.DataProcessing.Expressions.ConstantExpression;

namespace Ixbedor.Insight.Node
{
    /// <summary>
    /// Abstract because a subclass must supply ProcessArguments, which adjusts function arguments
    /// before the function expression is built.
    /// </summary>
    public abstract class ObjectExpressionToLinqConverter : ObjectExpressionVisitor<Expression>
    {
        #region ObjectExpressionToLinqConvertor Constract

        protected ObjectExpressionToLinqConverter(Parameters parameters) : base(parameters)
        {
        }

        protected ObjectExpressionToLinqConverter(VisitorState state) : base(state)
        {
        }

        #endregion

        #region Protected Constants

        /// <summary>
        /// Expression.Constant(null) without a type is typed object. It is pushed for null literals
        /// that declare no type, and IsNull recognises it when operand types are unified.
        /// </summary>
        protected static Expression NullExpression { get; } = Expression.Constant(null);

        /// <summary>
        /// The true and false constants are built once and reused as shared nodes for every
        /// TrueExpression and FalseExpression visited.
        /// </summary>
        protected static Expression TrueExpression { get; } = Expression.Constant(true);

        protected static Expression FalseExpression { get; } = Expression.Constant(false);

        #endregion

        #region Private Static Readonly Fields

        /// <summary>
        /// Widening order for GetPriorityType: when two plain operand types differ, the higher
        /// number wins. For example, int (1) with string (3) converts both operands to string.
        /// Types missing here, such as DateTime or Guid, can only meet the same type, their own
        /// nullable form or a null literal; any other pairing throws in GetPriorityType.
        /// </summary>
        private static readonly IReadOnlyDictionary<Type, int> PriorityOfType = new Dictionary<Type, int>
                                                                                    {
                                                                                        {
                                                                                            typeof (bool), 0
                                                                                        },
                                                                                        {
                                                                                            typeof (int), 1
                                                                                        },
                                                                                        {
                                                                                            typeof (double), 2
                                                                                        },
                                                                                        {
                                                                                            typeof (string), 3
                                                                                        },
                                                                                        {
                                                                                            typeof (object), 4
                                                                                        }
                                                                                    }.AsReadOnly();

        /// <summary>
        /// Maps a type to a form that can hold null. Value types map to their Nullable&lt;T&gt;
        /// form, and string and object map to themselves. GetNullableType indexes this table
        /// directly, so a non-nullable type not listed, such as long or decimal, throws
        /// KeyNotFoundException there.
        /// </summary>
        private static readonly IReadOnlyDictionary<Type, Type> NullableType = new Dictionary<Type, Type>
                                                                                   {
                                                                                       {
                                                                                           typeof (bool),
                                                                                           typeof (bool?)
                                                                                       },
                                                                                       {
                                                                                           typeof (int),
                                                                                           typeof (int?)
                                                                                       },
                                                                                       {
                                                                                           typeof (double),
                                                                                           typeof (double?)
                                                                                       },
                                                                                       {
                                                                                           typeof (DateTime),
                                                                                           typeof (DateTime?)
                                                                                       },
                                                                                       {
                                                                                           typeof (Guid),
                                                                                           typeof (Guid?)
                                                                                       },
                                                                                       {
                                                                                           typeof (string),
                                                                                           typeof (string)
                                                                                       },
                                                                                       {
                                                                                           typeof (object),
                                                                                           typeof (object)
                                                                                       }
                                                                                   }.AsReadOnly();

        /// <summary>
        /// Reflection handle for LikeOperator.IsLike(string, string, EDatabaseType), used by Like.
        /// Expression.Call checks argument types against it, so the value passed to Like must be
        /// string-typed.
        /// </summary>
        private static readonly MethodInfo LikeMethod = typeof (LikeOperator).GetMethod(
            "IsLike",
            new[]
                {
                    typeof (string), typeof (string), typeof (EDatabaseType)
                });

        /// <summary>
        /// string.Concat(string[]) is used for Plus on strings. Both operands are wrapped in a new
        /// string array.
        /// </summary>
        private static readonly MethodInfo ConcatInfo = typeof (string).GetMethod("Concat",
                                                                                   new[]
                                                                                       {
                                                                                           typeof (string[])
                                                                                       });

        /// <summary>
        /// The static string.Equals(string, string, StringComparison) overload is used so that a
        /// null on either side does not throw; two nulls compare equal.
        /// </summary>
        private static readonly MethodInfo StringEqualsMethod = typeof (string).GetMethod("Equals",
                                                                                           new[]
                                                                                               {
                                                                                                   typeof (string),
                                                                                                   typeof (string),
                                                                                                   typeof (
                                                                                                       StringComparison)
                                                                                               });

        #endregion

        #region VisitingExpression

        protected override void OnUnaryVisiting(UnaryExpression expression, out bool continueVisiting)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            // The operand is converted right here through ConvertExpression, so visiting is
            // stopped to keep the base visitor from walking the operand a second time.
            continueVisiting = false;

            var operand = ConvertExpression(expression.Expression);
            // Unary lifts non-nullable value types for IsNull and IsNotNull. Other kinds are
            // applied to the operand's type as it is.
            Expression result = Unary(expression.Kind, operand);
            Stack.Add(result);
        }

        protected override void OnBinaryVisiting(BinaryExpression expression, out bool continueVisiting)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            // Both operands are converted below, so the base visitor is told not to descend into
            // them again.
            continueVisiting = false;

            var left = ConvertExpression(expression.Left);
            var right = ConvertExpression(expression.Right);
            // Only an EqualExpression carries a case setting. For every other node this stays
            // null, and Equals then compares strings ignoring case.
            var ignoreCase = (expression as EqualExpression)?.IgnoreCase;
            // The two operands are converted separately and then unified. For example, an int on
            // the left and a double on the right are both converted to double before the node is
            // built.
            Expression result = BinaryWithTypeConversion(expression.Kind, left, right, ignoreCase);
            Stack.Add(result);
        }

        protected override void VisitNull(NullExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            // A null that declares a type becomes a null constant of that type's nullable form.
            // For example, a null declared as int becomes Constant(null, int?), so it can meet
            // int? operands without further conversion. An untyped null stays object-typed.
            Expression result = expression.Type != null
                                    ? Expression.Constant(null,
                                                          GetNullableType(expression.Type.GetRuntimeType()))
                                    : NullExpression;
            Stack.Add(result);
        }

        protected override void VisitTrue(TrueExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            Stack.Add(TrueExpression);
        }

        protected override void VisitFalse(FalseExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            Stack.Add(FalseExpression);
        }

        protected override void VisitStoredConstant(StoredConstantExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            // Stored constants are resolved through the project, so one must be set on the state
            // before conversion.
            if (State.Project == null)
                throw new InvalidOperationException(string.Format("{0}.{1} == null", "State", "Project"));

            ConstantDocument constant = State.Project.GetConstant(expression.Id, expression.Name);
            // When the expression declares a type, its kind must match the type stored in the
            // constant document. With no declared type, any stored type is accepted.
            if (expression.Type != null && constant.Type != expression.Type.Kind)
            {
                throw new InvalidOperationException(
                    string.Format(
                        "Type conflict: Constant document has type-kind {0} and expression has type {1}.",
                        constant.Type, expression.Type));
            }
            // The constant is localised, then converted to its stored type using the state's
            // format provider, and embedded with the runtime type of the converted value. A null
            // result therefore becomes an object-typed null.
            var value = Expression.Constant(ValueConverter.ConvertValue(State.Localize(constant), constant.Type, State.FormatProvider));
            Stack.Add(value);
        }

        protected override void VisitStoredParameter(StoredParameterExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            // The parameter's value is read once, at conversion time, and frozen into the tree as
            // a constant. A later change to the parameter needs a new conversion to take effect.
            var value = Expression.Constant(State.GetParameterValue(expression.Id, expression.Name, null));
            Stack.Add(value);
        }

        protected override void VisitConstant(ConstantExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            // The constant is typed by its runtime value. A null value gives an object-typed null,
            // which IsNull recognises during type unification.
            var value = Expression.Constant(expression.Value);
            Stack.Add(value);
        }

        protected override void VisitLike(LikeExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            // A block isolates what the base visit pushes. Only its first entry is used as the
            // value to match; the pattern comes from the node as a plain string, not as a
            // converted expression.
            Stack.BeginBlock();
            base.VisitLike(expression);
            Expression result = Like(Stack.EndBlock()[0], expression.Pattern);
            Stack.Add(result);
        }

        protected override void VisitBetween(BetweenExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            var exp = ConvertExpression(expression.Expression);
            var left = ConvertExpression(expression.Left);
            var right = ConvertExpression(expression.Right);
            // Both ends are inclusive: the test is left <= exp and exp <= right. For example, exp
            // 5 with bounds 1 and 5 is true. Each comparison unifies its own pair of types.
            var leftCondition = BinaryWithTypeConversion(ObjectExpressionKind.LessThanOrEqual, left,
                                                         exp);
            var rightCondition = BinaryWithTypeConversion(ObjectExpressionKind.LessThanOrEqual, exp,
                                                          right);
            // Expression.And on bool operands evaluates both comparisons. The converted exp node
            // appears in both, so it is evaluated twice.
            var result = Expression.And(leftCondition, rightCondition);
            Stack.Add(result);
        }

        protected override void VisitCase(CaseExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            // With a base expression this is a simple CASE, and each section's Condition is
            // compared for equality with the base. Without one, each Condition is converted to
            // bool and used directly.
            var caseBase = expression.Expression == null ? null : ConvertExpression(expression.Expression);
            // Reverse buffers the whole sequence, so all sections are converted in their original
            // order first. The list is reversed so that the nesting loop below builds the first
            // section outermost. For example, sections A→1 and B→2 with default 0 become
            // Condition(A, 1, Condition(B, 2, 0)), so the first matching section wins.
            var cases = expression.CaseSections.Select(
                exp => new
                           {
                               exp, condition = ConvertExpression(exp.Condition)
                           }).Select(a => new
                                              {
                                                  a,
                                                  value = ConvertExpression(a.exp.Expression)
                                              }).Select(a => new
                                                                 {
                                                                     a,
                                                                     condition = caseBase == null
                                                                                     ? InMemoryFunctions.
                                                                                           ExpressionConvert
                                                                                           (a.a.condition,
                                                                                            typeof (bool))
                                                                                     : BinaryWithTypeConversion(
                                                                                         ObjectExpressionKind.
                                                                                             Equal, caseBase,
                                                                                         a.a.condition)
                                                                 }
                                                      ).Select(
                                                          a =>
                                                          Pair.Create(a.condition, a.a.value)).Reverse(
                                                          ).ToReadOnlyList();
            var defaultValue = expression.DefaultSection == null ? null : ConvertExpression(expression.DefaultSection);
            // Without a default section, the start type is the nullable form of the first entry's
            // value type, which after the reversal is the last section. If there are no sections
            // and no default, First throws InvalidOperationException.
            Type type = defaultValue == null
                            ? GetNullableType(cases.First().Value.Type)
                            : defaultValue.Type;
            Expression result = defaultValue ?? Expression.Default(type);
            // Widens the result type across all branch values, keeping the running type as a
            // Default placeholder expression. For example, an int? start meeting a double value
            // gives double?, because their ranks 1 and 2 differ and neither exceeds double.
            foreach (var item in cases)
            {
                type = GetPriorityType(item.Value, result);
                result = Expression.Default(type);
            }
            // The fallback branch is rebuilt in the final type: the default value converted, or
            // default(type) when no default section exists, so no match yields that type's default
            // value.
            result = defaultValue != null
                         ? InMemoryFunctions.ExpressionConvert(defaultValue, type)
                         : Expression.Default(type) as Expression;
            foreach (var item in cases)
            {
                // Each branch value is converted to the unified type, because Expression.Condition
                // needs both branches to have the same type.
                var value = InMemoryFunctions.ExpressionConvert(item.Value, type);
                result = Expression.Condition(item.Key, value, result);
            }
            Stack.Add(result);
        }

        protected override void VisitIn(InExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            var value = ConvertExpression(expression.Expression);
            // ConvertExpressions is eager, so all values are visited here in list order, and the
            // list can be checked for emptiness.
            var values = ConvertExpressions(expression.Values).ToReadOnlyList();
            Expression result;
            // Aggregate throws on an empty sequence, so an empty value list is handled first and
            // yields the constant false.
            if (!values.Any())
            {
                result = FalseExpression;
            }
            else
            {
                // Typing the method group as a two-argument Func selects the Expression.Or
                // overload that Aggregate needs. The fold is left-nested, ((a | b) | c), and every
                // equality is evaluated.
                Func<Expression, Expression, Expression> addOperand = Expression.Or;
                // Each value is unified with the tested expression separately. For example, an int
                // x in (1, 2.5) becomes (x == 1) | ((double)x == 2.5).
                Expression or = values.Select(item => BinaryWithTypeConversion(
                    ObjectExpressionKind.Equal,
                    value, item)).Aggregate(addOperand);
                // For the negated form, the whole disjunction is negated.
                result = expression.IsNot ? Expression.Not(or) : or;
            }

            Stack.Add(result);
        }

        protected override void VisitDatabaseFunction(DatabaseFunctionExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            // The lambda captures the base implementation so that the shared VisitFunction can run
            // the base walk of the arguments inside its own stack block.
            Action visitFunctionBase = (() => base.VisitDatabaseFunction(expression));
            VisitFunction(expression, visitFunctionBase);
        }

        protected override void VisitSpecialAggregationFunction(SpecialAggregationFunctionExpression expression)
        {
            // This method does no null check of its own; VisitFunction performs the check before
            // the lambda runs.
            Action visitFunctionBase = (() => base.VisitSpecialAggregationFunction(expression));
            VisitFunction(expression, visitFunctionBase);
        }

        private void VisitFunction(FunctionExpression expression, Action visitFunctionBase)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            if (visitFunctionBase == null)
                throw new ArgumentNullException("visitFunctionBase");

            // The arguments pushed by the base walk are collected in the order they were visited,
            // and that order is the order passed to ProcessArguments.
            Stack.BeginBlock();
            visitFunctionBase();
            Expression[] args = Stack.EndBlock();
            // The subclass hook can rewrite the arguments by function name before
            // InMemoryFunctions builds the call.
            Expression[] processedArgs = ProcessArguments(expression.Name, args);
            Expression result = InMemoryFunctions.CreateFunction(expression.Name, processedArgs);
            Stack.Add(result);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Gives one subtree its own block on the shared stack. Single throws when the visit pushed
        /// zero results or more than one, which holds every visitor to exactly one result per node.
        /// </summary>
        protected Expression ConvertExpression(ObjectExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            Stack.BeginBlock();
            Visit(expression);
            return Stack.EndBlock().Single();
        }

        /// <summary>
        /// Not an iterator: all visits run before the method returns, and the array holds the
        /// results in input order. Empty input gives an empty array.
        /// </summary>
        protected IEnumerable<Expression> ConvertExpressions(IEnumerable<ObjectExpression> expressions)
        {
            if (expressions == null)
                throw new ArgumentNullException("expressions");

            Stack.BeginBlock();
            foreach (var expression in expressions)
            {
                Visit(expression);
            }
            return Stack.EndBlock();
        }

        /// <summary>
        /// This is the path for operands whose types may differ. Binary itself throws unless both
        /// types are identical, so both sides are converted to the priority type first.
        /// </summary>
        protected Expression BinaryWithTypeConversion(ObjectExpressionKind kind, Expression left, Expression right, bool? isIgnoreCase = null)
        {
            Type type = GetPriorityType(left, right);
            left = InMemoryFunctions.ExpressionConvert(left, type);
            right = InMemoryFunctions.ExpressionConvert(right, type);
            return Binary(kind, left, right, isIgnoreCase);
        }

        /// <summary>
        /// A subclass receives a function's converted arguments and returns those to build the
        /// function from. It may return them unchanged.
        /// </summary>
        protected abstract Expression[] ProcessArguments(string functionName, Expression[] arguments);

        #endregion

        #region Private Methods

        /// <summary>
        /// This picks the single type both operands of a binary operation are converted to.
        /// Identical types are returned as they are. If exactly one side is Nullable&lt;T&gt;, two different
        /// numeric underlying types (bool, int, double) are ranked as below and the nullable form of
        /// the winner is returned, for example int? with double gives double?; otherwise that side's
        /// full type wins. A literal null takes the nullable form of the other side's type.
        /// Otherwise the higher PriorityOfType entry wins; for example, int with double gives
        /// double. If either type is missing from that table, it throws.
        /// </summary>
        private Type GetPriorityType(Expression first, Expression second)
        {
            if (first == null)
                throw new ArgumentNullException("first");
            if (second == null)
                throw new ArgumentNullException("second");

            // Identical types need no conversion, so the type is returned at once, for example
            // double with double.
            if (first.Type == second.Type)
                return first.Type;

            Type nullableFirstType = Nullable.GetUnderlyingType(first.Type);
            Type nullableSecondType = Nullable.GetUnderlyingType(second.Type);
            Type firstType = nullableFirstType ?? first.Type;
            Type secondType = nullableSecondType ?? second.Type;

            // Exactly one operand is Nullable<T>. For example, bool? with int has ranks 0 and 1,
            // both at most double's rank, so the result is int?.
            if (nullableFirstType == null ^ nullableSecondType == null)
            {
                int firstRank, secondRank;
                // The bound of double's rank keeps string and object out of this widening. A null
                // literal also skips it, so the nullable side's type is used unchanged.
                if (!IsNull(first) && !IsNull(second)
                    && PriorityOfType.TryGetValue(firstType, out firstRank)
                    && PriorityOfType.TryGetValue(secondType, out secondRank)
                    && firstRank != secondRank
                    && Math.Max(firstRank, secondRank) <= PriorityOfType[typeof(double)])
                    return GetNullableType(firstRank > secondRank ? firstType : secondType);
                return nullableFirstType == null ? second.Type : first.Type;
            }
            // Neither side is Nullable<T> here. A null constant, of any type, adopts the nullable
            // form of the other side. For example, an untyped null with int gives int?.
            if (IsNull(first) || IsNull(second))
                return IsNull(first) ? GetNullableType(secondType) : GetNullableType(firstType);

            int firstTypePriority,
                secondTypePriority;
            bool firstTypeTried = PriorityOfType.TryGetValue(firstType, out firstTypePriority);
            bool secondTypeTried = PriorityOfType.TryGetValue(secondType, out secondTypePriority);

            // Reached only for two different, non-null types of which at least one is missing from
            // PriorityOfType. For example, DateTime with int throws and names the first argument.
            if (!(firstTypeTried && secondTypeTried))
            {
                var exceptionTyp = firstTypeTried ? second.Type : first.Type;
                string exceptionDescription = firstTypeTried ? "second" : "first";
                throw new InvalidOperationException($"Type {exceptionTyp} of {exceptionDescription} argument is not supported.");
            }

            // The winning operand's full type is returned. For example, int? with double? gives
            // double?. Equal priorities cannot occur here, because different types have different
            // entries.
            return (firstTypePriority > secondTypePriority ? first : second).Type;
        }

        protected static Expression Unary(ObjectExpressionKind kind, Expression value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // The lifting is needed because Constant(null, int) cannot be built. A non-nullable
            // int operand is converted to int? and compared with a null of the same type.
            switch (kind)
            {
                case ObjectExpressionKind.IsNotNull:
                    value = AsNullableOperand(value);
                    return Expression.NotEqual(value, Expression.Constant(null, value.Type));
                case ObjectExpressionKind.IsNull:
                    value = AsNullableOperand(value);
                    return Expression.Equal(value, Expression.Constant(null, value.Type));
                case ObjectExpressionKind.Not:
                // Expression.Not is a logical not for bool and a bitwise complement for integer
                // types, so both kinds share it.
                case ObjectExpressionKind.BitwiseNot:
                    return Expression.Not(value);
                case ObjectExpressionKind.Plus:
                    return Expression.UnaryPlus(value);
                case ObjectExpressionKind.Minus:
                    // NegateChecked throws OverflowException at evaluation when the negation
                    // overflows, for example for int.MinValue.
                    return Expression.NegateChecked(value);
                default:
                    throw ObjectExpression.UnexpectedKind(kind);
            }
        }

        private static Expression AsNullableOperand(Expression value)
        {
            // Reference types and Nullable<T> values already accept null and are returned
            // unchanged. Only plain value types are wrapped in a conversion to their Nullable<T>
            // form.
            return value.Type.IsValueType && Nullable.GetUnderlyingType(value.Type) == null
                       ? Expression.Convert(value, typeof (Nullable<>).MakeGenericType(value.Type))
                       : value;
        }

        protected static Expression Binary(ObjectExpressionKind kind, Expression left, Expression right, bool? isIgnoreCase = null)
        {
            if (left == null)
                throw new ArgumentNullException("left");
            if (right == null)
                throw new ArgumentNullException("right");
            // Callers must pass operands of one type. BinaryWithTypeConversion guarantees this;
            // direct callers must ensure it themselves.
            if (left.Type != right.Type)
            {
                throw new InvalidOperationException(
                    $"Incompatible expression types: left.Type = {left.Type} and right.Type = {right.Type}");
            }

            switch (kind)
            {
                case ObjectExpressionKind.And:
                case ObjectExpressionKind.BitwiseAnd:
                    // Expression.And and Expression.Or do not short-circuit: both sides are always
                    // evaluated. For integers they act bitwise, which is why the logical and
                    // bitwise kinds share them.
                    return Expression.And(left, right);
                case ObjectExpressionKind.Or:
                case ObjectExpressionKind.BitwiseOr:
                    return Expression.Or(left, right);
                case ObjectExpressionKind.BitwiseXor:
                    return Expression.ExclusiveOr(left, right);
                case ObjectExpressionKind.Equal:
                    return Equals(left, right, isIgnoreCase);
                case ObjectExpressionKind.NotEqual:
                    // Inequality is the negation of Equals, so string inequality uses the same
                    // case rule as equality.
                    return Expression.Not(Equals(left, right, isIgnoreCase));
                case ObjectExpressionKind.LessThan:
                    return Expression.LessThan(left, right);
                case ObjectExpressionKind.LessThanOrEqual:
                    return Expression.LessThanOrEqual(left, right);
                case ObjectExpressionKind.GreaterThan:
                    return Expression.GreaterThan(left, right);
                case ObjectExpressionKind.GreaterThanOrEqual:
                    return Expression.GreaterThanOrEqual(left, right);
                case ObjectExpressionKind.Plus:
                    // Strings are joined with string.Concat, which treats a null operand as empty.
                    // Numeric addition, subtraction and multiplication are checked and throw
                    // OverflowException when they overflow.
                    return left.Type == typeof(string)
                               ? Expression.Call(ConcatInfo,
                                                 Expression.NewArrayInit(typeof (string), new[]
                                                                                              {
                                                                                                  left, right
                                                                                              }))
                               : Expression.AddChecked(left, right);
                case ObjectExpressionKind.Minus:
                    return Expression.SubtractChecked(left, right);
                case ObjectExpressionKind.Multiply:
                    return Expression.MultiplyChecked(left, right);
                case ObjectExpressionKind.Divide:
                    // Division and modulo are unchecked. An integer division by zero still throws
                    // DivideByZeroException when the tree is evaluated.
                    return Expression.Divide(left, right);
                case ObjectExpressionKind.Modulo:
                    return Expression.Modulo(left, right);
                default:
                    throw ObjectExpression.UnexpectedKind(kind);
            }
        }

        /// <summary>
        /// The pattern is interpreted by LikeOperator.IsLike under the given database dialect,
        /// which defaults to Unknown_Database (SQL Server rules).
        /// </summary>
        protected static Expression Like(Expression value, string pattern, EDatabaseType databaseType = EDatabaseType.Unknown_Database)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            // The pattern and the database type are embedded as constants. Only the value is
            // evaluated at run time.
            return Expression.Call(LikeMethod, value, Expression.Constant(pattern), Expression.Constant(databaseType));
        }

        protected static Expression Equals(Expression left, Expression right, bool? isIgnoreCase)
        {
            if (left == null)
                throw new ArgumentNullException("left");
            if (right == null)
                throw new ArgumentNullException("right");
            // When no case setting is given, string equality ignores case. Other types use
            // Expression.Equal; for Nullable<T> operands it gives a lifted comparison that returns
            // bool.
            return left.Type == typeof (string)
                           ? StringEquals(left, right, isIgnoreCase ?? true)
                           : Expression.Equal(left, right);
        }

        protected static Expression StringEquals(Expression first, Expression second, bool ignoreCase)
        {
            if (first == null)
                throw new ArgumentNullException("first");
            if (second == null)
                throw new ArgumentNullException("second");
            const StringComparison invariantCulture = StringComparison.InvariantCulture;
            const StringComparison invariantCultureIgnoreCase = StringComparison.InvariantCultureIgnoreCase;
            // Comparison uses invariant culture rules rather than ordinal rules, with or without
            // case.
            StringComparison comparison = ignoreCase ? invariantCultureIgnoreCase : invariantCulture;
            return Expression.Call(StringEqualsMethod, first, second, Expression.Constant(comparison));
        }

        protected static bool IsNull(Expression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");
            // Matches only constant nodes whose value is null. Default(T) nodes, and expressions
            // that become null only at evaluation, do not count as null here.
            return expression.NodeType == ExpressionType.Constant && ((System.Linq.Expressions.ConstantExpression) expression).Value == null;
        }

        protected static Type GetNullableType(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            // A Nullable<T> type is returned unchanged. Any other type goes through the
            // NullableType table: for example, int gives int? and string gives string.
            return Nullable.GetUnderlyingType(type) == null ? NullableType[type] : type;
        }

        #endregion
    }
}
