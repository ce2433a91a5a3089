using System.Collections.Generic;
using System.Text;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer.Expressions;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Stuff;

namespace IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions
{
	/// <summary>
	/// A bracketed, comma-separated list of expressions, such as the right side of an IN.
	/// </summary>
	public class SQLList : List<ISQLExpression>, ISQLExpression
	{
		public SQLList(params ISQLExpression[] operands)
		{
			AddRange(operands);
		}

		/// <summary>
		/// Every string becomes an SQLConstant, in list order.
		/// </summary>
		public SQLList(List<string> values)
		{
			AddRange(values.ConvertAll<ISQLExpression>(str => new SQLConstant(str)));
		}

		public SQLList(IEnumerable<ISQLExpression> operands)
		{
			AddRange(operands);
		}

		/// <summary>
		/// Renders with a fresh QueryEnvironment built from the connection alone.
		/// </summary>
		public static string GetSQL(SQLList sqlList, ConnectionInformation connectionInformation)
		{
			return sqlList.GetSQL(new QueryEnvironment(connectionInformation, false));
		}

		#region Member of ISQLExpression
		/// <summary>
		/// Return SQL-query which represent this instance of <see cref="SQLList"/>
		/// </summary>
		/// <param name="environment"></param>
		/// <returns>SQL query</returns>
		public string GetSQL(QueryEnvironment environment)
		{
			var result = new StringBuilder();
			result.Append("(");
			// The closing bracket is passed as PrintList's last argument instead of being appended
			// here.
			SQLHelper.PrintList(result, this, environment, ", ", ")");
			return result.ToString();
		}

		/// <summary>
		/// Extract parameters from this instance of <see cref="SQLList"/>
		/// </summary>
		/// <returns>List of parameters</returns>
		public List<SQLParameter> GetParameters()
		{
			return SQLHelper.GetParameters(this);
		}

		public string AliasNamePrefix { get { return GetType().Name; } }

		#endregion
	}
}
