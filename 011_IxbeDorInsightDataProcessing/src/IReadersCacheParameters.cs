/*
 * A cache-key contract that can be compared with other keys. It names a source and a component,
 * and for each project reports whether caching is allowed and which documents apply.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing
{
	public interface IReadersCacheParameters : IEquatable<IReadersCacheParameters>
	{
		SourceId SourceId { get; }
		string ComponentName { get; }
		bool IsLoggingEnabled { get; }
		bool IsCachingAllowed(Project project);
		IEnumerable<ObjectId> GetDocuments(Project project);
		string ToLogString(Project project = null);
	}
}
