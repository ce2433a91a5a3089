/*
 * Combines the operand, code and visitor contracts for a SQL expression that also reports its
 * parameter list.
 */
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;

namespace IxbeDor.Insight.DBCore.SqlLayer;

public interface ISqlExpression : ISqlOperand, ISqlCode, ISqlLayerVisitable
{
    List<SqlParam> GetParameters();
}
