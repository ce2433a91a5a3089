/*
 * Declares access to one process dimension on a row: its raw value, its translation, a sort
 * comparer, and a copy using a supplied translation map.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services.Processes {
	internal interface IProcessDimensionAccessor<in TModel> {
		string DimensionId { get; }

		object GetValue(TModel row);

		object GetTranslation(TModel row);

		IComparer<TModel> CreateComparer(SortOptions options);

		IProcessDimensionAccessor<TModel> CreateCopyWithTranslations(IReadOnlyDictionary<object, object> translation);
	}
}
