/*
 * Holds a pin-layer SQL query with the row indices of its X and Y values. It also keeps read-only
 * maps from drill-down, result and translation columns to their indices, plus an optional list of
 * related query results. The constructor requires the query, both coordinate indices and the
 * results, and copies the column pairs into those maps once.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SQLLayer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IxbeDor.Insight.DataProcessing
{
	internal sealed class PinLayerQuery : IQuerySource<ISQLQuery>
	{
		/// <summary>
		/// Unlike results, drilldowns is not checked for null; translations and queries default to
		/// null when omitted.
		/// </summary>
		public PinLayerQuery(ISQLQuery query, ExpressionIndex x, ExpressionIndex y, IEnumerable<KeyValuePair<ColumnDrillDown, ExpressionIndex>> drilldowns, IEnumerable<KeyValuePair<ColumnAggregation, ExpressionIndex>> results, IEnumerable<KeyValuePair<ReaderColumn, ExpressionIndex>> translations = null, IList<IQueryResult<ISQLQuery>> queries = null)
		{
			if (query == null)
				throw new ArgumentNullException("query");
			if (x == null)
				throw new ArgumentNullException("x");
			if (y == null)
				throw new ArgumentNullException("y");
			if (results == null)
				throw new ArgumentNullException("results");

			X = x;
			Y = y;
			DrillDowns = DrillDownReadOnlyDictionary<ExpressionIndex>.Create(drilldowns);
			Results = ReadOnlyOrderedDictionary<ColumnAggregation, ExpressionIndex>.Create(results);
			Translations = translations.CreateReadOnly();
			Query = query;
			Queries = queries.ToReadOnlyList();
		}

		public ExpressionIndex X { get; private set; }

		public ExpressionIndex Y { get; private set; }

		public DrillDownReadOnlyDictionary<ExpressionIndex> DrillDowns { get; private set; }

		public ReadOnlyOrderedDictionary<ColumnAggregation, ExpressionIndex> Results { get; private set; }

		public ReadOnlyDictionary<ReaderColumn, ExpressionIndex> Translations { get; private set; }

		public ISQLQuery Query { get; private set; }

		public ReadOnlyCollection<IQueryResult<ISQLQuery>> Queries { get; private set; }
	}
}
