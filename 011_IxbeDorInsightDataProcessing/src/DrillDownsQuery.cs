/*
 * Bundles a SQL query with its drill-down expressions, keyed by ColumnDrillDown, and an optional
 * sequence of earlier query results. All three are stored as read-only collections, and the object
 * does not change after it is constructed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
  internal sealed class DrillDownsQuery<TQuery> : IDrillDownsQuery<TQuery>
    where TQuery : ISqlQuery
  {
    public DrillDownsQuery(TQuery query, IEnumerable<KeyValuePair<ColumnDrillDown, ITypedExpression<ISqlExpression>>> drilldowns, IEnumerable<IQueryResult<ISqlQuery>> queries = null)
    {
      // Query and drilldowns are required, but queries may be left at its default of null.
      if (query == null) throw new ArgumentNullException(nameof(query));
      if (drilldowns == null) throw new ArgumentNullException(nameof(drilldowns));
      Query = query;
      DrillDowns = DrillDownCollections.CreateReadOnlyDictionary(drilldowns, 0);
      Queries = queries.ToReadOnlyList();
    }

    public DrillDownReadOnlyDictionary<ITypedExpression<ISqlExpression>> DrillDowns { get; }

    public TQuery Query { get; }

    public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries { get; }
  }
}
