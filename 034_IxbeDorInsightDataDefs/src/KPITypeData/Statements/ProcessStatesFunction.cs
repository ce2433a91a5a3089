/*
 * Aggregation statement whose statement type is supplied by the caller, with a state number that
 * must be set before it counts as defined. The main constructor creates an empty expression and an
 * empty conditional expression. ValueType and Defined are derived from those expressions, and
 * Clone deep-copies them along with the names and state number.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements
{
#pragma warning disable 618
    [Serializable]
    [Obsolete("No process statements any more")]
    public class ProcessStatesFunction : AggregationFunctionStatement
    {
        private EStatementType _statementType;

        /// <summary>
        /// -1 marks an unset state; Defined returns false until a non-negative number is assigned.
        /// </summary>
        private int _stateNumber = -1;

        public ProcessStatesFunction(string definedVariable, EStatementType statementType)
        {
            DefinedVariable = definedVariable;
            _statementType = statementType;

            ExpressionStatement = new MathExpression(String.Empty, false);
            ConditionalExpressionStatement = new MathExpression(String.Empty, true);
        }

        public ProcessStatesFunction()
        {

        }

        public override EStatementType StatementType
        {
            get { return _statementType; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public override ETypeKind ValueType
        {
            get
            {
                // For MEANFunctionForProcesses an Int expression reports Float, since a mean of
                // integers need not be whole; other types pass through unchanged.
                bool isMathFunction = (StatementType == EStatementType.MEANFunctionForProcesses || StatementType == EStatementType.MEANFunctionForProcesses);
                if (isMathFunction && ExpressionStatement.ValueType == ETypeKind.Int) return ETypeKind.Float;

                return ExpressionStatement.ValueType;
            }
            // Assignments are ignored; the value is always derived from ExpressionStatement.
            set
            {
            }
        }

        public int StateNumber
        {
            get { return _stateNumber; }
            set { _stateNumber = value; }
        }

        #region Overrides of BaseStatement

        public override bool Defined
        {
            get
            {
                if (StateNumber < 0) return false;

                if (ExpressionStatement != null)
                {
                    // When the conditional expression is in use, both expressions must be present
                    // and defined.
                    if (UseConditionalExpression)
                    {
                        if (ConditionalExpressionStatement != null)
                        {
                            return ExpressionStatement.Defined && ConditionalExpressionStatement.Defined;
                        }
                        return false;
                    }

                    return ExpressionStatement.Defined;
                }

                return false;
            }
        }

        public override void Accept(IStatementVisitor visitor)
        {
        }

        public override object Clone()
        {
            ProcessStatesFunction result = new ProcessStatesFunction(DefinedVariable, StatementType);

            result.ExpressionName = ExpressionName;
            // ExpressionStatement is cloned without a null check, so it must be set before Clone
            // is called.
            result.ExpressionStatement = ExpressionStatement.Clone() as BaseStatement;
            result.UseConditionalExpression = UseConditionalExpression;
            result.ConditionalExpressionName = ConditionalExpressionName;
            result.StateNumber = _stateNumber;

            // When the source has no conditional expression, the clone keeps the empty conditional
            // MathExpression created by its constructor.
            if (ConditionalExpressionStatement != null)
            {
                result.ConditionalExpressionStatement = ConditionalExpressionStatement.Clone() as BaseStatement;
            }

            result.SetName = SetName;

            return result;
        }

        #endregion
    }
#pragma warning restore 618
}
