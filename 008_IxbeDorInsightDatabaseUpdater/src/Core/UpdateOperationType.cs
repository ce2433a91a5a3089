namespace IxbeDor.Insight.DatabaseUpdater.Core
{
	/// <summary>
	/// Kind of a database-level operation run outside the version chain (key of
	/// DBUpdater's script map); no operation is defined yet.
	/// </summary>
	public enum UpdateOperationType
	{
	}
}
