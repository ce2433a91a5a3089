/*
 * Holds one record's share of an on-demand query: the record, the mapping source it is rooted at,
 * the SQL select built for it, and its column expressions keyed by name, all required at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing;

[DebuggerDisplay("{Record.Name} - {RootSource.Alias}")]
internal sealed class OnDemandRecordQueryPart
{
  public OnDemandRecordQueryPart(
    RecordDocument record,
    DBMappingSourceBase rootSource,
    SqlSelect select,
    IDictionary<string, ITypedExpression<ISqlExpression>> columns)
  {
    Record = record ?? throw new ArgumentNullException(nameof(record));
    RootSource = rootSource ?? throw new ArgumentNullException(nameof(rootSource));
    Select = select ?? throw new ArgumentNullException(nameof(select));
    // The null-conditional turns a null columns argument into null, which then falls to the throw;
    // otherwise the dictionary is exposed only through a read-only wrapper.
    Columns = columns?.AsReadOnly() ?? throw new ArgumentNullException(nameof(columns));
  }

  [SuppressMessage("Design", "MA0016:Prefer using collection abstraction instead of implementation", Justification = "It is readonly dictionary")]
  public ReadOnlyDictionary<string, ITypedExpression<ISqlExpression>> Columns { get; private set; }

  private DBMappingSourceBase RootSource { get; }

  public RecordDocument Record { get; }

  public SqlSelect Select { get; private set; }

  /// <summary>
  /// Aggregation is decided by the root source for this record, so parts sharing a record but
  /// rooted elsewhere can answer differently.
  /// </summary>
  public bool HasAggregation(string dimensionId) => RootSource.HasAggregation(dimensionId, Record);
}
