/*
 * Reads rows of a model type from data records and exposes each row's time and dimension values.
 */
using System;
using System.Data;

namespace Ixbedor.Insight.Node.Services {
	internal interface IObjectAccessor<TModel> {
		bool HasRowTime { get; }
		DateTime GetRowTime(TModel row);
		DateTime? GetRowTime(TModel row, string dimensionId);
		object GetDimension(TModel row, string dimensionId);
		TModel ReadRow(IDataRecord record);
	}
}
