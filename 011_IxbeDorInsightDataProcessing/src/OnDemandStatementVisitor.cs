/*
 * Converts a KPI statement tree into an SQL expression for an on-demand query. VisitDerivedField
 * builds a visitor from caller-supplied callbacks and runs VisitStatement on it. Each Visit
 * override pushes its result onto the Stack shared with the base converter, where enclosing
 * elements pick it up. Field operands are resolved only through the getField callback, and an
 * optional specialReplace callback can override any operand before normal conversion. Custom query
 * parameters are either rewritten through the given QueryParameters or emitted as named SQL
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.Query2;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DBCore.SqlLayer;

#nullable enable
namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Turns a KPI statement into an <see cref="ISqlExpression"/> for an on-demand query.
    /// </summary>
    internal sealed class OnDemandStatementVisitor : SqlLayerExpressionConverter
    {
        #region Constructors

        /// <summary>
        /// getField is required because every FieldOperand is resolved through it; customParameters
        /// and specialReplace are optional and only change behaviour when supplied.
        /// </summary>
        private OnDemandStatementVisitor(Project project, string locale, Func<FieldOperand, ISqlExpression> getField, QueryParameters? customParameters = null, Func<BaseExpressionElement, ISqlExpression?>? specialReplace = null) : base(project, locale)
        {
            if (getField == null)
            {
                throw new ArgumentNullException(nameof(getField));
            }
            GetField = getField;
            SpecialReplace = specialReplace;
            CustomParameters = customParameters;
        }

        #endregion

        #region Properties

        private Func<FieldOperand, ISqlExpression> GetField { get; }

        private Func<BaseExpressionElement, ISqlExpression?>? SpecialReplace { get; }

        private QueryParameters? CustomParameters { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a <see cref="ISqlExpression"/> that represents the given <paramref name="statement"/>, with fields resolved through <paramref name="getField"/>.
        /// </summary>
        public static ISqlExpression VisitDerivedField(
            BaseStatement statement,
            Project project,
            string locale,
            Func<FieldOperand, ISqlExpression> getField,
            QueryParameters? customParameters = null,
            Func<BaseExpressionElement, ISqlExpression?>? specialReplace = null)
        {
            OnDemandStatementVisitor visitor = new OnDemandStatementVisitor(
                project,
                locale,
                getField,
                customParameters,
                specialReplace);

            return visitor.VisitStatement<ISqlExpression>(statement);
        }

        public override void Visit(BaseOperand operand)
        {
            if (operand == null)
            {
                throw new ArgumentNullException(nameof(operand));
            }

            // specialReplace gets the first chance at every operand; a null result falls through
            // to the base conversion, so the callback only has to handle the operands it cares
            // about.
            ISqlExpression? replacement = SpecialReplace?.Invoke(operand);

            if (replacement != null)
            {
                Stack.Add(replacement);
            }
            else
            {
                base.Visit(operand);
            }
        }

        public override void Visit(CustomQueryParameterOperand customParameter)
        {
            if (customParameter == null)
            {
                throw new ArgumentNullException(nameof(customParameter));
            }
            if (CustomParameters != null)
            {
                // The replacement element is visited by this same visitor, so its result lands on
                // the Stack and passes through the same overrides, including specialReplace and
                // getField.
                CustomParameters.ReplaceParameter(customParameter).Accept(this);
            }
            else
            {
                // Stored parameters are named after their document, all others after their parameter type.
                ECustomQueryParameter parameterType = customParameter.Parameter.QueryParameterType;
                // Without query parameters, the parameter is emitted by name: a Parameter-type
                // entry takes the name of its referenced document, and any other type takes the
                // name of its ECustomQueryParameter enum member.
                SqlDirectExpression expression =
                    new SqlDirectExpression(QueryUtils.GetParameterName(
                        parameterType == ECustomQueryParameter.Parameter
                            ? ((DocumentReferenceBase)customParameter.Parameter.Parameter).Name
                            : Enum.GetName(typeof(ECustomQueryParameter), parameterType)));

                Stack.Add(expression);
            }
        }

        public override void Visit(SpecialAggregationFunctionOperand functionOperand)
        {
            if (functionOperand == null)
            {
                throw new ArgumentNullException(nameof(functionOperand));
            }

            string functionName = functionOperand.Name;
            if (functionName == "Median" || functionName == "Percentile")
            {
                // The block collects what the base visit pushes for this function; only its last
                // expression is pushed back onto the outer stack.
                Stack.BeginBlock();
                base.Visit(functionOperand);
                IEnumerable<ISqlExpression> expressions = Stack.EndBlock<ISqlExpression>();
                ISqlExpression result = expressions.Last();
                Stack.Add(result);
            }
            else
            {
                // Only Median and Percentile are accepted here; any other special aggregation
                // function name raises the base visitor's not-supported error.
                throw StatementVisitorBase.NotSupported(functionOperand);
            }
        }

        public override void Visit(FieldOperand eventFieldOperand)
        {
            if (eventFieldOperand == null)
            {
                throw new ArgumentNullException(nameof(eventFieldOperand));
            }

            // Fields get no default handling; the callback alone decides which SQL expression,
            // such as a table column, stands for the field.
            ISqlExpression result = GetField(eventFieldOperand);
            Stack.Add(result);
        }

        #endregion
    }
}
