/*
 * Looks up a table description by document id or by identifiable object, either returning a
 * default or reporting success through a bool.
 */
using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs
{
	public interface IOnDemandTables
	{
		TableDescription GetTableOrDefault(Guid documtnId);
		TableDescription GetTableOrDefault(IIdentifiable identifiable);
		bool TryGetTable(Guid documtnId, out TableDescription table);
		bool TryGetTable(IIdentifiable identifiable, out TableDescription table);
	}
}
