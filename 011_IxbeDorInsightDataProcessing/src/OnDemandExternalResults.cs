/*
 * Stores query results keyed by a mapping source's alias-or-name string, and column sources keyed
 * by an on-demand column source key, for later lookup. Results can be read all at once or one per
 * source.
 */
namespace IxbeDor.Insight.DataProcessing
{
	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
	using IxbeDor.Insight.DBCore.SqlLayer;
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Keeps external query results and on-demand column sources by mapping source.
	/// </summary>
	internal sealed class OnDemandExternalResults
	{
		public IEnumerable<IQueryResult<ISqlQuery>> Results
		{
			get
			{
				// This is the dictionary's live value collection, so results added later also show
				// up in it.
				return ResultsInternal.Values;
			}
		}

		private IDictionary<string, IQueryResult<ISqlQuery>> ResultsInternal { get; } = new Dictionary<string, IQueryResult<ISqlQuery>>();

		private IDictionary<OnDemandQuerySourceMain.OnDemandColumnSourceKey, OnDemandQuerySourceMain.IColumnSource> OnDemandSources { get; } = new Dictionary<OnDemandQuerySourceMain.OnDemandColumnSourceKey, OnDemandQuerySourceMain.IColumnSource>();

		public IQueryResult<ISqlQuery> GetQueryResultOrNull(DBMappingSourceBase mappingSource)
		{
			if (mappingSource == null)
			{
				throw new ArgumentNullException(nameof(mappingSource));
			}
			// The lookup uses the alias or name alone, so a result stored with a non-empty postfix
			// is reachable only through Results.
			return ResultsInternal.GetValueOrDefault(mappingSource.AliasOrName, null);
		}

		public OnDemandQuerySourceMain.IColumnSource GetOnDemandColumnSourceOrNull(OnDemandQuerySourceMain.OnDemandColumnSourceKey sourceKey)
		{
			if (sourceKey == null)
			{
				throw new ArgumentNullException(nameof(sourceKey));
			}
			return OnDemandSources.GetValueOrDefault(sourceKey, null);
		}

		public void AddResult(DBMappingSourceBase mappingSource, IQueryResult<ISqlQuery> queryResult, string postfix = null)
		{
			if (mappingSource == null)
			{
				throw new ArgumentNullException(nameof(mappingSource));
			}
			if (queryResult == null)
			{
				throw new ArgumentNullException(nameof(queryResult));
			}
			// A null postfix concatenates as empty; alias "Sales" with postfix "_2" gives the key
			// "Sales_2".
			string key = mappingSource.AliasOrName + postfix ?? string.Empty;
			// Assigning through the indexer replaces any result already stored under the same key.
			ResultsInternal[key] = queryResult;
		}

		public void AddSource(OnDemandQuerySourceMain.OnDemandColumnSourceKey sourceKey, OnDemandQuerySourceMain.IColumnSource columnSource)
		{
			if (sourceKey == null)
			{
				throw new ArgumentNullException(nameof(sourceKey));
			}
			// Add throws on a duplicate key, unlike AddResult, and a null column source is stored
			// as is.
			OnDemandSources.Add(sourceKey, columnSource);
		}
	}
}
