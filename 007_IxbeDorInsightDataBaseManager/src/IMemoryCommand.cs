using System;
using IxbeDor.Insight.DBCore.SqlLayer;


namespace IxbeDor.Insight.DataBaseManager;

public interface IMemoryCommand
{
	/// <summary>
	/// Takes the query as an ISqlExpression rather than as a string.
	/// </summary>
	void SetQuery(ISqlExpression query);

	/// <summary>
	/// Test hook: counts executions down; when it reaches one, ExceptionToThrow is thrown.
	/// </summary>
	int ExceptionCountDown { get; set; }

	Exception ExceptionToThrow { get; }

	/// <summary>
	/// Count the countdown restarts from after a database exception was thrown.
	/// </summary>
	int ExceptionNumber { get; }
}
