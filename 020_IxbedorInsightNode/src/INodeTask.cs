using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
	/// <summary>
	/// Describes a task for data calculation.
	/// </summary>
	public interface INodeTask
	{
		/// <summary>
		/// Gets the query parameters.
		/// </summary>
		ObjectQueryParameters Parameters { get; }

		/// <summary>
		/// Gets the list of child tasks.
		/// </summary>
		IReadOnlyList<INodeTask> Children { get; }

		/// <summary>
		/// Updates child's queries.
		/// </summary>
		/// <param name="predicate">Child query predicate.</param>
		/// <param name="update">Update the query.</param>
		INodeTask UpdateChildren(Func<INodeTask, bool> predicate, Func<INodeTask, INodeTask> update);

		/// <summary>
		/// Preforms the data calculation task.
		/// </summary>
		ResultTable Calculate(CancellationToken cancellationToken = default(CancellationToken));

		/// <summary>
		/// Asynchronously executes the data calculation task.
		/// </summary>
		Task<ResultTable> CalculateAsync(CancellationToken cancellationToken = default(CancellationToken));
	}
}
