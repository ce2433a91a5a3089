/*
 * A cache keyed by IReadersCacheParameters. Values are fetched with a factory, looked up or added
 * per project, and cleared either by project and optional documents or by a predicate over keys;
 * each call can take an optional LogWriter.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
	public interface IReadersCache
	{
		T GetValue<T>(IReadersCacheParameters parameters, Project project, Func<T> factory, LogWriter log = null);
		bool TryGetValue<T>(IReadersCacheParameters parameters, out T value, LogWriter log = null);
		bool TryAdd<T>(IReadersCacheParameters key, Project project, T value, LogWriter log = null);
		void Clear(Guid projectId, IEnumerable<ObjectId> documents = null, LogWriter log = null);
		void Clear<TKey>(Func<TKey, bool> predicate, LogWriter log = null);
	}
}
