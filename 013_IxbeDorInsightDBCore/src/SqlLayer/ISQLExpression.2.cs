/*
 * Expressions are operands and SQL code containers that also report their SQL parameters.
 */
using System.Collections.Generic;
 
namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public interface ISQLExpression : ISQLOperand, ISQLCodeContainer 
    {
        List<SQLParameter> GetParameters();
    }
}
