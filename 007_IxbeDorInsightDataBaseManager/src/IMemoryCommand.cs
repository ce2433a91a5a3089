using IxbeDor.Insight.DBCore.SqlLayer;


namespace IxbeDor.Insight.DataBaseManager;

public interface IMemoryCommand
{
	/// <summary>
	/// Takes the query as an ISqlExpression rather than as a string.
	/// </summary>
	void SetQuery(ISqlExpression query);
}
