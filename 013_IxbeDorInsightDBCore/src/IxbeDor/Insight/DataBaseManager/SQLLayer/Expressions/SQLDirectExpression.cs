/*
 * Wraps a raw SQL fragment so that it can stand wherever an expression or operand is expected.
 * GetSQL returns the text unchanged, with no escaping, and GetParameters returns a new empty list
 * each time, so it adds no query parameters.
 */
using System.Collections.Generic;
using System.Diagnostics;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Stuff;

namespace IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions
{
	[DebuggerDisplay("{Expression}")]
	public class SQLDirectExpression : ISQLExpression, ISQLOperand, ISQLCodeContainer
	{
		private string _expression;

		public SQLDirectExpression(string expression)
		{
			Expression = expression;
		}

		public string GetSQL(QueryEnvironment environment)
		{
			return Expression;
		}

		public string Expression
		{
			get { return _expression; }
			private set { _expression = value; }
		}

		public string AliasNamePrefix
		{
			[DebuggerStepThrough]
			get { return GetType().Name; }
		}

		public List<SQLParameter> GetParameters()
		{
			return new List<SQLParameter>();
		}
	}
}
