/*
 * Declares saving an R function's script and dropping scripts or models by Guid, with each call
 * taking the connection information to use.
 */
using System;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.Interfaces
{
	public interface IOracleRStorage
	{
		void SaveScript(RFunction function, ConnectionInformation connectionInformation);
		void DropModel(Guid modelId, ConnectionInformation connectionInformation);
		void DropScript(Guid functionId, ConnectionInformation connectionInformation);
	}
}
