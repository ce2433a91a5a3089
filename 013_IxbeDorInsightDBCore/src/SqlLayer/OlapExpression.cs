/*
 * Lets OLAP code act as a SQL expression that contributes no parameters: GetParameters returns a
 * new empty list on each call.
 */
using System.Collections.Generic;
namespace IxbeDor.Insight.DBCore.SqlLayer
{
	public abstract class OlapExpression : OlapCode, ISqlExpression, ISqlOperand, ISqlCode, ISqlLayerVisitable
	{
		List<SqlParam> ISqlExpression.GetParameters()
		{
			return new List<SqlParam>();
		}
	}
}
