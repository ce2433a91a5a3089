/*
 * Describes where a drill-down query's results are stored: a local temporary table with the given
 * name. Each drill-down of the query is mapped to a column of that table, and Columns holds those
 * mapped columns as a flat list. The table must exist before GetDrillDowns runs, because the
 * mapping produces its columns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
  internal sealed class DrillDownsResult<TQuery> : IDrillDownsResult<TQuery>
    where TQuery : ISqlQuery
  {
    public DrillDownsResult(string tableName, IDrillDownsQuery<TQuery> query)
    {
      // A null name and an empty name both throw ArgumentNullException.
      if (string.IsNullOrEmpty(tableName)) throw new ArgumentNullException(nameof(tableName));
      if (query == null) throw new ArgumentNullException(nameof(query));
      Table = new SqlTable(tableName) {IsLocalTemporaryTable = true};
      Query = query;
      DrillDowns = DrillDownsResult.GetDrillDowns(Table, query);
      Columns = TypedExpression.Expressions(DrillDowns.Values).ToList().AsReadOnly();
    }

    public override string ToString()
    {
      // Example: drill-downs whose column keys are A and B give "DrillDowns [A, B]".
      return string.Format("DrillDowns [{0}]", string.Join(", ", DrillDowns.Select(item => item.Key.Key)));
    }

    public DrillDownReadOnlyDictionary<ITypedExpression<SqlColumn>> DrillDowns { get; }

    public IDrillDownsQuery<TQuery> Query { get; }

    IQuerySource<TQuery> IQueryResult<TQuery>.Query => Query;

    public SqlTable Table { get; }

    public ReadOnlyCollection<SqlColumn> Columns { get; }
  }
}
