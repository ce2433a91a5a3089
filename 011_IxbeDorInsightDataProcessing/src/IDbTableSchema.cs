/*
 * Describes a SQL table and its columns keyed by string, with each column carrying a MetadataType.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	internal interface IDbTableSchema
	{
		SqlTable Table { get; }
		IReadOnlyDictionary<string, ITypedExpression<SqlColumn>> Columns { get; }
	}
}
