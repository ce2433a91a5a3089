/*
 * Converts an ObjectExpression tree into the statement element model of constants, operands and
 * MathExpression sequences through one recursive visit. Convert builds a fresh converter for each
 * call, whose constructor picks a string comparer from the State's format provider, then visits
 * the root with a null context. Leaf visits map one expression to one operand. Unary and binary
 * visits convert their children by calling Visit themselves and report continueVisiting as false.
 * Each operator becomes a flat MathExpression array, and kinds without a mapping throw through
 * ObjectExpression.UnexpectedKind.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataProcessing.Expressions;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;


namespace IxbeDor.Insight.DataProcessing
{
    internal sealed class ObjectExpressionToStatementConverter : ObjectExpressionContextualVisitor<BaseExpressionElement>
    {
        /// <summary>
        /// The culture comes from GetFormat(typeof(CultureInfo)). A null provider or a null format
        /// falls back to ordinal comparison; otherwise the comparer is culture aware and case
        /// sensitive, since ignoreCase is false. A provider that returns a non-CultureInfo object
        /// makes the cast throw InvalidCastException.
        /// </summary>
        private ObjectExpressionToStatementConverter(ObjectExpressionContextualVisitor<BaseExpressionElement>.Parameters parameters = null)
        : base(parameters)
        {
            CultureInfo culture = (CultureInfo)State.FormatProvider?.GetFormat(typeof(CultureInfo));
            StringComparer = culture != null ? StringComparer.Create(culture, false) : StringComparer.Ordinal;
        }

        private StringComparer StringComparer { get; }

        /// <summary>
        /// A null expression throws before any state is built. A null parameters value is handed to
        /// the base constructor as is. A new converter for each call means no visitor state carries
        /// over between conversions.
        /// </summary>
        public static BaseExpressionElement Convert(
            ObjectExpression expression,
            ObjectExpressionContextualVisitor<BaseExpressionElement>.Parameters parameters = null)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            ObjectExpressionToStatementConverter converter = new ObjectExpressionToStatementConverter(parameters);
            return converter.Visit(expression, null);
        }

        /// <summary>
        /// The value is turned into its text form by ValueConverter.ToString and tagged with the
        /// expression's type kind, using the two-argument Constant constructor.
        /// </summary>
        private static BaseExpressionElement Value(object value, ETypeKind kind)
        {
            return new Constant(ValueConverter.ToString(value), kind);
        }

        protected override BaseExpressionElement VisitNull(NullExpression expression, BaseExpressionElement context)
        {
            return new NullOperand();
        }

        protected override BaseExpressionElement VisitTrue(TrueExpression expression, BaseExpressionElement context)
        {
            // Unlike Value, the boolean literals use the three-argument Constant constructor with
            // a fixed text and true as the last argument.
            return new Constant("TRUE", ETypeKind.Bool, true);
        }

        protected override BaseExpressionElement VisitFalse(FalseExpression expression, BaseExpressionElement context)
        {
            return new Constant("FALSE", ETypeKind.Bool, true);
        }

        protected override BaseExpressionElement VisitConstant(ConstantExpression expression, BaseExpressionElement context)
        {
            return Value(expression.Value, expression.Type.Kind);
        }

        protected override BaseExpressionElement VisitDirect(DirectExpression expression, BaseExpressionElement context)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // Each keyed value becomes a pair of the same key and the stringified value, and the
            // default value is appended last with a null key. For example, two keyed entries plus
            // a default of 0 yield three pairs, and the last one is (null, "0").
            IEnumerable<Pair<EDatabaseType?, string>> values = expression.Values.Select(item => new Pair<EDatabaseType?, string>(item.Key, ValueConverter.ToString(item.Value))).Append(new Pair<EDatabaseType?, string>(null, ValueConverter.ToString(expression.DefaultValue)));

            DirectExpressionOperand directExpressionOperand = new DirectExpressionOperand();
            directExpressionOperand.Values.AddRange(values);
            return directExpressionOperand;
        }

        protected override BaseExpressionElement VisitStoredConstant(StoredConstantExpression expression, BaseExpressionElement context)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            return new StoredConstant(expression.Id, expression.Name);
        }

        protected override BaseExpressionElement VisitStoredParameter(StoredParameterExpression expression, BaseExpressionElement context)
        {   
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // The parameter is looked up in State.Project by both id and name and wrapped in a
            // DocumentReference. The operand also keeps expression.Name.
            DocumentReference<DataDefs.CalculationParameters.Parameter> parameter = new DocumentReference<DataDefs.CalculationParameters.Parameter>(State.Project.GetParameter(expression.Id, expression.Name));
            return new CustomQueryParameterOperand(new CustomQueryParameter(ECustomQueryParameter.Parameter, parameter, expression.Name));
        }



        protected override BaseExpressionElement VisitKnownVariable(KnownVariableExpression expression, BaseExpressionElement context)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            return new KnownVariable(expression.Name);
        }

        protected override BaseExpressionElement VisitDatabaseColumn(DatabaseColumnExpression expression, BaseExpressionElement context)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // The column's table name is stored as the field's table alias, and the column name is
            // stored as its FieldId.
            return new FieldOperand() { TableAlias = expression.TableName, FieldId = expression.ColumnName };
        }

        protected override BaseExpressionElement VisitDatabaseFunction(DatabaseFunctionExpression expression, BaseExpressionElement context)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // The operand starts with an empty argument list and a default second argument; the
            // loop below fills in its arguments.
            SQLFunctionOperand function = new SQLFunctionOperand(Enumerable.Empty<string>(), default)
            {
                Name = expression.Name
            };

            foreach (ObjectExpression arg in expression.Arguments)
            {
                // Each argument is converted in the same context and cast to BaseStatement, so a
                // converted argument of any other element type throws InvalidCastException.
                BaseStatement argument = (BaseStatement)Visit(arg, context);
                // An empty string is added for each converted argument so Arguments and
                // ArgumentsStatements stay the same length and aligned by index.
                function.Arguments.Add(string.Empty);
                function.ArgumentsStatements.Add(argument);
            }

            return function;
        }

        protected override BaseExpressionElement VisitIn(InExpression expression, BaseExpressionElement context)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            WhereInOperand inOperand = new WhereInOperand();

            BaseExpressionElement testExpression = Visit(expression.Expression, context);
            // The tested expression and every listed value are passed through AsMath. For example,
            // x IN (1, 2) gives Expression [x] and Values [[1], [2]].
            inOperand.Expression = AsMath(testExpression);

            foreach (ObjectExpression value in expression.Values)
            {
                BaseExpressionElement valueElement = Visit(value, context);
                MathExpression valueMath = AsMath(valueElement);

                inOperand.Values.Add(valueMath);
            }

            return inOperand;
        }

        protected override BaseExpressionElement OnUnaryVisiting(UnaryExpression expression, BaseExpressionElement context, out bool continueVisiting)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // The child is converted here, before the kind is checked, so an unsupported kind
            // still converts its operand before throwing below.
            continueVisiting = false;
            BaseExpressionElement operand = Visit(expression.Expression, context);

            // Operator position depends on the kind. Not, Plus and Minus are prefix, so -a becomes
            // [Sub, a]. IsNull and IsNotNull are postfix, so a IS NULL becomes [a, IsNull].
            switch (expression.Kind)
            {
                case ObjectExpressionKind.Not:
                    return new MathExpression(new BaseExpressionElement[] { Operator.Not, operand });

                case ObjectExpressionKind.IsNull:
                    return new MathExpression(new BaseExpressionElement[] { operand, Operator.IsNull });

                case ObjectExpressionKind.IsNotNull:
                    return new MathExpression(new BaseExpressionElement[] { operand, Operator.IsNotNull });

                case ObjectExpressionKind.Plus:
                    return new MathExpression(new BaseExpressionElement[] { Operator.Add, operand });

                case ObjectExpressionKind.Minus:
                    return new MathExpression(new BaseExpressionElement[] { Operator.Sub, operand });
            }

            // Any unary kind that has no case above reaches this throw.
            throw ObjectExpression.UnexpectedKind(expression);
        }

        protected override BaseExpressionElement OnBinaryVisiting(BinaryExpression expression, BaseExpressionElement context, out bool continueVisiting)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            continueVisiting = false;
            // Left is converted before right, so nested conversions run in source order. Both
            // sides are converted before VisitBinary checks whether the kind is supported.
            BaseExpressionElement left = Visit(expression.Left, context);
            BaseExpressionElement right = Visit(expression.Right, context);

            BaseExpressionElement result = VisitBinary(expression, left, right);
            // A null result from VisitBinary means the kind has no operator mapping.
            if (!(result is null))
            {
                return result;
            }

            throw ObjectExpression.UnexpectedKind(expression);

        }

        private BaseExpressionElement VisitBinary(BinaryExpression expression, BaseExpressionElement left, BaseExpressionElement right)
        {
            // Create captures the already converted sides, so for example a < b becomes [a,
            // LessThan, b]. And and Or below build the same infix shape inline.
            BaseExpressionElement Create(Operator @operator)
            {
                return new MathExpression(new BaseExpressionElement[] { left, @operator, right });
            }

            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            switch (expression.Kind)
            {
                case ObjectExpressionKind.And:
                    return new MathExpression(new BaseExpressionElement[] { left, Operator.And, right });

                case ObjectExpressionKind.Or:
                    return new MathExpression(new BaseExpressionElement[] { left, Operator.Or, right });

                case ObjectExpressionKind.Equal:
                    return Create(Operator.Equal);

                case ObjectExpressionKind.NotEqual:
                    return Create(Operator.NotEqual);

                case ObjectExpressionKind.LessThan:
                    return Create(Operator.LessThan);

                case ObjectExpressionKind.LessThanOrEqual:
                    return Create(Operator.LessOrEqual);

                case ObjectExpressionKind.GreaterThan:
                    return Create(Operator.GreaterThan);

                case ObjectExpressionKind.GreaterThanOrEqual:
                    return Create(Operator.GreaterOrEqual);

                case ObjectExpressionKind.Add:
                    return Create(Operator.Add);

                case ObjectExpressionKind.Subtract:
                    return Create(Operator.Sub);

                case ObjectExpressionKind.Multiply:
                    return Create(Operator.Multiply);

                case ObjectExpressionKind.Divide:
                    return Create(Operator.Divide);

                case ObjectExpressionKind.Modulo:
                    return Create(Operator.Modulo);

                case ObjectExpressionKind.BitwiseAnd:
                    return Create(Operator.BitwiseAnd);

                case ObjectExpressionKind.BitwiseOr:
                    return Create(Operator.BitwiseOr);

                default:
                    // Returning null instead of throwing lets OnBinaryVisiting raise
                    // UnexpectedKind with the original expression.
                    return null;
            }
        }

        private MathExpression AsMath(BaseExpressionElement element)
        {
            // An element that is already a MathExpression is returned as is rather than nested.
            // Any other element is wrapped in a one-element MathExpression, so a constant 5
            // becomes [5].
            return element as MathExpression ?? new MathExpression(new BaseExpressionElement[] { element });
        }
    }
}
