/*
 * Bundles connection information with its IDbConnection and a LogWriter for code that does
 * database work.
 */
using System.Data;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataProcessing
{
	public interface IConnectionContext
	{
		ConnectionInformation Value { get; }
		IDbConnection DbConnection { get; }
		LogWriter Log { get; }
	}
}
