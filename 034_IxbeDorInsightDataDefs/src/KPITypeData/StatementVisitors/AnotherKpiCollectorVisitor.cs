/*
 * Walks a statement tree and gathers every operand that refers to another KPI, in the order the
 * visitor reaches them.
 */
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;

namespace IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors
{
  using System.Collections.Generic;

  public sealed class AnotherKpiCollectorVisitor : StatementVisitorBase
  {
    private readonly List<AnotherKPIOperand> _operands = new List<AnotherKPIOperand>();

    public List<AnotherKPIOperand> Operands
    {
      get { return _operands; }
    }

    /// <summary>
    /// The references to other metrics in the statement, in visit order.
    /// </summary>
    public static List<AnotherKPIOperand> FindOperands(IxbeDor.Insight.DataDefs.KPITypeData.Interfaces.BaseStatement statement)
    {
      var visitor = new AnotherKpiCollectorVisitor();
      // A null statement yields an empty list rather than an exception.
      if (statement != null)
        visitor.Visit(statement);
      return visitor.Operands;
    }

    public override void Visit(AnotherKPIOperand anotherMetricOperand)
    {
      _operands.Add(anotherMetricOperand);
      // Hands the operand on to the base visitor after recording it, so the base handling for this
      // operand still runs.
      base.Visit(anotherMetricOperand);
    }
  }
}
