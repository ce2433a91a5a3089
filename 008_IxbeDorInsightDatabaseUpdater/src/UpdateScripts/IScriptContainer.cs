/*
 * Exposes the database type and UpdaterContext of a script container.
 */
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DBCore;


namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
	public interface IScriptContainer
	{
		EDBType DBType { get; }
		UpdaterContext Context { get; }
	}
}
