using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using System;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements
{
  [Serializable]
  [Obsolete("No process statements any more")]
  public class ProcessesFunction : AggregationFunctionStatement
  {
    private EStatementType _statementType;

    /// <summary>
    /// Starts with an empty main expression and an empty conditional expression, with true passed
    /// only for the conditional one.
    /// </summary>
    public ProcessesFunction(string definedVariable, EStatementType statementType)
    {
      DefinedVariable = definedVariable;
      _statementType = statementType;
      ExpressionStatement = new MathExpression(string.Empty, false);
      ConditionalExpressionStatement = new MathExpression(string.Empty, true);
    }

    public ProcessesFunction()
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
        bool isAverageFunction = StatementType == EStatementType.MEANFunctionForProcesses || StatementType == EStatementType.MEANFunctionForProcesses;
        // The average of a boolean expression is reported as Float, because averaging true/false
        // values gives a fraction. Every other case reports the expression's own type.
        return isAverageFunction && ExpressionStatement.ValueType == ETypeKind.Bool ? ETypeKind.Float : ExpressionStatement.ValueType;
      }
      set { }
    }

    public override void Accept(IStatementVisitor visitor)
    {
    }

    public override object Clone()
    {
      // Clone calls the two-argument constructor, so it needs ExpressionStatement to be set. An
      // instance made with the parameterless constructor has no expressions until they are
      // assigned.
      var statement = new ProcessesFunction(DefinedVariable, StatementType);
      statement.ExpressionName = ExpressionName;
      statement.ExpressionStatement = ExpressionStatement.Clone() as BaseStatement;
      statement.UseConditionalExpression = UseConditionalExpression;
      statement.ConditionalExpressionName = ConditionalExpressionName;

      // The parameterless constructor leaves the conditional expression null, so it is cloned only
      // when one is present.
      if (ConditionalExpressionStatement != null)
        statement.ConditionalExpressionStatement = ConditionalExpressionStatement.Clone() as BaseStatement;

      statement.SetName = SetName;
      return statement;
    }
  }

	/// <summary>
	/// Holds the start and end event numbers that bound a subprocess, the way to pick among
	/// repeated start or end events, and lists of events the subprocess must or must not pass
	/// through. The pick modes start at None.
	/// </summary>
	public class SubprocessesDefinition
	{
		public int StartEvent
		{
			get { return _startEvent; }
			set { _startEvent = value; }
		}

		public int EndEvent
		{
			get { return _endEvent; }
			set { _endEvent = value; }
		}

		public ESeveralEventTake TakeStartEvent
		{
			get { return _takeStartEvent; }
			set { _takeStartEvent = value; }
		}

		public ESeveralEventTake TakeEndEvent
		{
			get { return _takeEndEvent; }
			set { _takeEndEvent = value; }
		}

		/// <summary>
		/// The list instance is created once and cannot be replaced, so callers change its contents
		/// in place.
		/// </summary>
		public System.Collections.Generic.List<int> GoThroughEvents { get { return _goThroughEvents; } }

		public System.Collections.Generic.List<int> NotGoThroughEvents { get { return _notGoThroughEvents; } }

		private readonly System.Collections.Generic.List<int> _goThroughEvents = new System.Collections.Generic.List<int>();
		private readonly System.Collections.Generic.List<int> _notGoThroughEvents = new System.Collections.Generic.List<int>();

		private int _startEvent;
		private int _endEvent;
		private ESeveralEventTake _takeStartEvent = ESeveralEventTake.None;
		private ESeveralEventTake _takeEndEvent = ESeveralEventTake.None;
	}
}
