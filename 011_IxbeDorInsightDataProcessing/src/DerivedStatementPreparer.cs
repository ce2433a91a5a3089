/*
 * Rewrites a formula statement so that each reference to another KPI inside a math expression
 * becomes ISNULL(reference, 0), but only for statements that contain no division anywhere. Prepare
 * first walks the whole tree with a StatementVisitor, recording any division operator. Then, when
 * none was found, it runs the nested ReplaceIsNullVisitor over a clone. The nested visitor edits
 * each expression's element list in place, and it stops at functions that already handle nulls.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing
{
  public static class DerivedStatementPreparer
  {
    /// <summary>
    /// Returns the input instance itself when a division is present, and otherwise returns the
    /// rewritten clone.
    /// </summary>
    public static BaseStatement Prepare(BaseStatement statement)
    {
      if (statement == null)
      {
        throw new ArgumentNullException(nameof(statement));
      }

      // Captured by the lambda below, and set to true once by any division operator met during the
      // walk; the |= keeps it true afterwards.
      bool hasDivision = false;

      new StatementVisitor  
      {
        OperatorAction = op => hasDivision |= op.OperatorType == EOperatorType.Division
      }.Visit(statement);


      if (!hasDivision)
      {
        // The rewrite mutates element lists in place, so it runs on the object returned by Clone
        // rather than on the caller's statement.
        var cloned = (BaseStatement)statement.Clone();
        new ReplaceIsNullVisitor().Visit(cloned);
        return cloned;
      }

      return statement;
    }

    /// <summary>
    /// Wraps operands that sit directly in a math expression and hands other operands and operators
    /// back to the visitor for further descent.
    /// </summary>
    private sealed class ReplaceIsNullVisitor : StatementVisitorBase
    {
      public override void Visit(MathExpression mathExpression)
      {
        if (mathExpression == null)
        {
          throw new ArgumentNullException(nameof(mathExpression));
        }
        var expressionElementsCount = mathExpression.ExpressionElements.Count;

        for (int i = 0; i < expressionElementsCount; i++)
        {
          var curStatement = mathExpression.ExpressionElements[i];

          // The wrapped operand is not visited again, so one pass wraps each direct KPI reference
          // once.
          if (curStatement is AnotherKPIOperand akpiOperand)
          {
            var replaceStatement = new SQLFunctionOperand
            {
              Name = "ISNULL",
              ArgumentsStatements = new List<BaseStatement>
              {
                new MathExpression(new BaseExpressionElement[] { akpiOperand }),
                new MathExpression(new[] { new Constant("0", ETypeKind.Int, true) })
              }
            };
            mathExpression.ExpressionElements[i] = replaceStatement;
          }
          else if (curStatement is BaseOperand baseOperand)
          {
            this.Visit(baseOperand);
          }
          else if (curStatement is Operator op)
          {
            this.Visit(op);
          }
        }

      }

      private const string ReplaceNullWith = "REPLACE_NULL_WITH";

      public override void Visit(SQLFunctionOperand sqlFunction)
      {
        if (sqlFunction == null)
        {
          throw new ArgumentNullException(nameof(sqlFunction));
        }

        // Arguments of these null-handling functions are left untouched, so an operand already
        // inside ISNULL or COALESCE is not wrapped a second time; other functions go to the base
        // visitor.
        switch (sqlFunction.Name)
        {
          case ReplaceNullWith:
          case "ISNULL":
          case "COALESCE":
          case "NULLIF":
            return;
        }

        base.Visit(sqlFunction);
      }
    }
  }
}
