/*
 * Wraps a raw SQL string and its external connection as a query source backed by a SqlDirectQuery,
 * with an empty list of dependent query results.
 */
using System;
using System.Collections.ObjectModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	internal sealed class CustomRecordQuery : IQuerySource<ISqlQuery>
	{
		// #region Creation

		public CustomRecordQuery(string queryString, ConnectionInformation externalConnection)
		{
			// An empty string is rejected with the same ArgumentNullException as null.
			if (string.IsNullOrEmpty(queryString)) { throw new ArgumentNullException(nameof(queryString)); }
			if (externalConnection == null) { throw new ArgumentNullException(nameof(externalConnection)); }

			ExternalConnection = externalConnection;
			
			Query = new SqlDirectQuery(queryString, ExternalConnection);
			// A custom query depends on no other query results.
			Queries = Sequence.EmptyReadOnlyList<IQueryResult<ISqlQuery>>();
		}

		// #endregion
		// #region Properties

		public ConnectionInformation ExternalConnection { get; }
		public SqlDirectQuery Query { get; }
		/// <summary>
		/// The explicit interface member returns the same SqlDirectQuery instance.
		/// </summary>
		ISqlQuery IQuerySource<ISqlQuery>.Query => Query;
		public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries { get; }

		// #endregion
	}
}
