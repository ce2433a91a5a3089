using System.Diagnostics.CodeAnalysis;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataProcessing
{
  public abstract partial class CommonStatementVisitor<TResult>
  {
    /// <summary>
    /// Implements control over state of the statement visitor.
    /// </summary>
    protected sealed class VisitorState : IxbeDor.Insight.DataProcessing.VisitorState<BaseExpressionElement, TResult>
    {
      /// <summary>
      /// Creates new instance of the <see cref="VisitorState"/> class.
      /// </summary>
      /// <param name="parameters">
      /// Specifies construction parameters.
      /// </param>
      public VisitorState(VisitorParameters<TResult> parameters = null) : base(parameters)
      {
      }

      /// <inheritdoc />
      protected override string ToExpressionString(BaseExpressionElement expression) => expression?.ToString() ?? string.Empty;
    }
  }
}
