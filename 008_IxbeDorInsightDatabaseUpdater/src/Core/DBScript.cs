using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DatabaseUpdater.Core
{
	/// <summary>
	/// Database update script delegate definition
	/// </summary>
	/// <param name="aConnectionInformation">Database connection</param>
	public delegate void DBUpdateScript(ConnectionInformation aConnectionInformation);
}
