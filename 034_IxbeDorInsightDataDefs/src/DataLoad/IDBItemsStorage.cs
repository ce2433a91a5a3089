/*
 * Exposes save, item count, last save time and error logging.
 */
using System;

namespace IxbeDor.Insight.DataDefs.DataLoad
{
	public interface IDBItemsStorage
	{
		void Save();

		DateTime LastSaveTime { get; }

		int Count { get; }

		void LogError(Exception exception);
	}
}
