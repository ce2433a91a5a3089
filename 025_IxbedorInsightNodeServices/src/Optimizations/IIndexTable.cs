/*
 * Declares a table where values are added, read by position, or searched.
 */
using Ixbedor.Insight.Node.Model;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node.Services.Optimizations {
	internal interface IIndexTable<T> {
		T this[int index] { get; }

		int Add(T value);

		int? Find(T value);
	}
}
