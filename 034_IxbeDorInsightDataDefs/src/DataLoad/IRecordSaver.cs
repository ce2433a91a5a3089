/*
 * Adds events as object rows, each tagged with a batch id.
 */
using System;

namespace IxbeDor.Insight.DataDefs.DataLoad
{
	public interface IRecordSaver : IDBItemsStorage
	{
		void AddEvent(object[] data, Guid batchId);
	}
}
