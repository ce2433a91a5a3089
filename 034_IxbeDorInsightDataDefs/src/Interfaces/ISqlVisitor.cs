/*
 * Turns one base statement into SQL code through a single visitor method.
 */
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataDefs.Interfaces
{
	public interface ISqlVisitor
	{
		ISqlCode GetSqlExpression(BaseStatement statement);
	}
}
