/*
 * Works out which table fields an on-demand calculation must read for a record or metric-pool
 * query. Dimension ids are first gathered from the query's drill-downs, series, roll-ups, time
 * settings and process filters. GetRequestedFields then resolves each id through the root sources'
 * links to a source alias and field id, also scanning data filters, join conditions and
 * derived-field expressions for field operands. Sub-documents whose data is not stored become
 * dependences, which FindRequestedFielsForAllDocuments walks breadth-first, yielding one result
 * per document. Records that NeedAllFields request every field instead of the gathered dimensions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EventMapper;

namespace IxbeDor.Insight.DataProcessing;

public sealed class OnDemandRequestedFieldsFinder
{
  public OnDemandRequestedFieldsFinder(Project project)
  {
    Project = project ?? throw new ArgumentNullException(nameof(project));
  }

  [SuppressMessage("Style", "IDE0028:Simplify collection initialization", Justification = "Serialization")]
  [SuppressMessage("ReSharper", "kpDeclarationsGroup", Justification = "We need stable generated code")]
  public sealed class DocumentRequestedFields
  {
    public DocumentRequestedFields()
    {
      Fields = new Dictionary<string, HashSet<string>>();
      Dependences = new Dictionary<string, IDBMappingDocument>();
    }

    public IDictionary<string, HashSet<string>> Fields { get; }

    public IDictionary<string, IDBMappingDocument> Dependences { get; }

    public HashSet<string> GetDimensions(string alias)
    {
      if (alias == null)
        throw new ArgumentNullException(nameof(alias));

      return Fields.GetOrAdd(alias, () => new HashSet<string>());
    }

    public bool Add(string alias, string fieldId)
    {
      if (alias == null)
        throw new ArgumentNullException(nameof(alias));

      if (fieldId == null)
        throw new ArgumentNullException(nameof(fieldId));

      // Returns true only when the field id was new for that alias; a repeat leaves the set
      // unchanged and returns false.
      return GetDimensions(alias).Add(fieldId);
    }
  }

  private Project Project { get; }

  [ExcludeFromCodeCoverage]
  public DocumentRequestedFields FindDocumentRequestedFields(ObjectQueryParameters parameters)
  {
    if (parameters == null)
      throw new ArgumentNullException(nameof(parameters));

    // Record queries are tested before metric-pool queries; parameters matching neither are
    // rejected.
    if (parameters.IsRecordQuery())
      return FindRecordFields(parameters);

    if (parameters.IsMetricPoolQuery())
      return FindMetricPoolFields(parameters);

    throw new ArgumentException($"object type {parameters.ObjectId} is not supported for ondemand calculations");
  }

  [ExcludeFromCodeCoverage]
  public IEnumerable<DocumentRequestedFields> FindRequestedFielsForAllDocuments(ObjectQueryParameters parameters)
  {
    var documentFields = FindDocumentRequestedFields(parameters);
    yield return documentFields;

    // added holds each dependence document already queued, so a sub-document reached again from a
    // later child is not queued twice.
    var added = new HashSet<IDBMappingDocument>();
    var dependences =
      documentFields.Dependences.Select(item => (documentFields, item.Key, item.Value))
        .ToList();

    added.AddRange(documentFields.Dependences.Values);

    // The list grows while it is walked, so an index loop is used; a foreach over a List would
    // throw on modification. New entries are appended, giving breadth-first order.
    for (int i = 0; i < dependences.Count; i++)
    {
      var (parent, fieldsAlias, document) = dependences[i];
      // The fields the parent recorded under this alias become the child's dimensions; the as cast
      // gives null for non-record documents, which keeps those dimensions unwidened.
      var fields = parent.GetDimensions(fieldsAlias);
      var dimensions = WithExpectedRecordFields(
        fields,
        document as RecordDocument);

      var child = GetRequestedFields(document, dimensions);
      yield return child;

      foreach (var dependence in child.Dependences)
      {
        // Each new dependence is paired with this child, whose fields under that alias will supply
        // its dimensions.
        if (added.Add(dependence.Value))
          dependences.Add((child, dependence.Key, dependence.Value));
      }
    }
  }

  [ExcludeFromCodeCoverage]
  public ICollection<string> FindRequestedDimensions(ObjectQueryParameters parameters)
  {
    if (parameters == null)
      throw new ArgumentNullException(nameof(parameters));

    if (parameters.IsRecordQuery())
      return FindRecordRequestedDimensions(parameters);

    if (parameters.IsMetricPoolQuery())
      return FindMetricPoolRequestedDimensions(parameters);

    throw new ArgumentException($"object type {parameters.ObjectId} is not supported for ondemand calculations");
  }

  /// <summary>
  /// Resolves the dimensions against the document and returns only the alias-to-field map as
  /// read-only sets; dependences found along the way are dropped and dimensions are not widened for
  /// records.
  /// </summary>
  public static ReadOnlyDictionary<string, ReadOnlyHashSet<string>> GetMappedDimensions(
    IDBMappingDocument document,
    IReadOnlyCollection<string> dimensions,
    HashSet<string> filterFields = null)
  {
    if (document == null)
      throw new ArgumentNullException(nameof(document));

    if (dimensions == null)
      throw new ArgumentNullException(nameof(dimensions));

    return GetRequestedFields(document, dimensions)
      .Fields
      .ToDictionary(item => item.Key, item => item.Value.ToReadOnlyHashSet())
      .AsReadOnly();
  }

  [ExcludeFromCodeCoverage]
  [SuppressMessage("Code", "kpDataDependenceQualityProblem", Justification = "GetDimensions")]
  private DocumentRequestedFields FindMetricPoolFields(ObjectQueryParameters parameters)
  {
    if (parameters == null)
      throw new ArgumentNullException(nameof(parameters));

    if (parameters.ObjectId == null)
      throw new ArgumentNullException($"{nameof(parameters)}.{nameof(parameters.ObjectId)}");

    // The pool's template is the mapping document whose links resolve the dimensions gathered
    // below.
    var pool = Project.MetricPools[parameters.ObjectId.Value];
    var dimensions = FindMetricPoolRequestedDimensions(parameters);
    return GetRequestedFields(pool.Template, dimensions);
  }

  [ExcludeFromCodeCoverage]
  [SuppressMessage("Code", "kpDataDependenceQualityProblem", Justification = "GetDimensions")]
  private ReadOnlyHashSet<string> FindMetricPoolRequestedDimensions(ObjectQueryParameters parameters)
  {
    if (parameters == null)
      throw new ArgumentNullException(nameof(parameters));

    if (parameters.ObjectId == null)
      throw new ArgumentNullException($"{nameof(parameters)}.{nameof(parameters.ObjectId)}");

    var pool = Project.MetricPools[parameters.ObjectId.Value];
    var timeField = pool.Template.TimeDimensionId;

    // Timed drill-downs map to the template's time dimension, dimension drill-downs to their own
    // id and other keys to null, which the Where drops. Example: drill-downs {timed, region,
    // non-dimension} give {timeField, region}.
    var result = parameters
      .DrillDowns
      .Select(item => item.Key.IsTimed ? timeField : !item.Key.IsDimension ? null : item.Key.DimensionId)
      .Where(item => item != null)
      .ToHashSet();

    foreach (var series in parameters.Serieses)
    {
      // The cast to StandardMetric throws InvalidCastException for a metric of any other type.
      var metric = (StandardMetric)Project.Metrics[series.Source.ObjectId];
      _ = result.Add(metric.ValueDimensionId);

      // The weight dimension is requested only for weighted metrics that have a weight; first/last
      // metrics also need the time field.
      if (metric.IsWeighted() && metric.Weight() != null)
        result.Add(metric.WeightDimensionId);

      if (metric.IsFirstLast())
        result.Add(timeField);

      if (series.Filters != null)
      {
        // Only filter keys that are dimensions add an id; other filter keys are ignored.
        result.AddRange(series.Filters.Keys.Where(item => item.IsDimension).Select(item => item.DimensionId));
      }
    }

    // A non-empty template time field is requested for every metric-pool query, whatever the
    // drill-downs.
    if (!string.IsNullOrEmpty(timeField))
      _ = result.Add(timeField);

    // Any template dimension linked to a process used in the process filters is requested as well.
    result.AddRange(GetProcessReleatedFields(
      pool.Template,
      parameters.ProcessFilterValues.Select(item => item.Key.ProcessId)));

    return result.AsReadOnly();
  }

  [ExcludeFromCodeCoverage]
  [SuppressMessage("Code", "kpDataDependenceQualityProblem", Justification = "GetDimensions")]
  private DocumentRequestedFields FindRecordFields(ObjectQueryParameters parameters)
  {
    if (parameters == null)
      throw new ArgumentNullException(nameof(parameters));

    if (parameters.ObjectId == null)
      throw new ArgumentNullException($"{nameof(parameters)}.{nameof(parameters.ObjectId)}");

    var record = Project.Records[parameters.ObjectId.Value];
    // The gathered dimensions are replaced by all record fields when the record needs them.
    var dimensions = WithExpectedRecordFields(FindRecordRequestedDimensions(parameters), record);

    return GetRequestedFields(record, dimensions);
  }

  [ExcludeFromCodeCoverage]
  [SuppressMessage("Code", "kpDataDependenceQualityProblem", Justification = "GetDimensions")]
  [SuppressMessage("Code", "kpDataDependenceQualityProblem", Justification = "Add")]
  private HashSet<string> FindRecordRequestedDimensions(ObjectQueryParameters parameters)
  {
    if (parameters == null)
      throw new ArgumentNullException(nameof(parameters));

    if (parameters.ObjectId == null)
      throw new ArgumentException($"{nameof(parameters)}.{nameof(parameters.ObjectId)} == null", nameof(parameters));

    var record = Project.Records[parameters.ObjectId.Value];
    var drilldowns = parameters.DrillDowns.Where(item => item.Key.IsDimension).Select(item => item.Key.DimensionId);
    var serieses = parameters.Serieses.Select(item => item.GetDimensionName());

    // A roll-up that names a referenced field requests that field, so it can be read alongside the
    // series.
    var rollupNames = parameters.Serieses
      .Where(item => !item.RollUpMethod.IsNullOrEmpty() &&
                     !string.IsNullOrEmpty(item.RollUpMethod.ReferencedField))
      .Select(item => item.RollUpMethod.ReferencedField);

    var dimensions =
      drilldowns
        .Concat(serieses)
        .Concat(rollupNames)
        .Distinct()
        .ToHashSet();

    var timeField = parameters.TimeDimensionId.Or(record.TimeDimensionId);
    if (timeField != null)
    {
      // The time field is needed only when the interval is bounded or a drill-down is timed; an
      // infinite interval with no timed drill-down reads no time column.
      if (!parameters.TimeInterval.IsInfinity || parameters.DrillDowns.Any(item => item.Key.IsTimed))
        _ = dimensions.Add(timeField);
    }

    dimensions.AddRange(
      GetProcessReleatedFields(
        record,
        parameters.ProcessFilterValues.Select(item => item.Key.ProcessId)));

    return dimensions;
  }

  private static IEnumerable<string> GetProcessReleatedFields(
    IDimensionItemsHolder dimensionsHolder,
    IEnumerable<ObjectId> processFilterProcesses)
  {
    if (dimensionsHolder == null)
      throw new ArgumentNullException(nameof(dimensionsHolder));

    if (processFilterProcesses == null)
      throw new ArgumentNullException(nameof(processFilterProcesses));

    // Filters are compared by each ObjectId's Id; a dimension qualifies when any of its
    // process-property links carries one of those ids, and dimensions without links are skipped.
    var processes = processFilterProcesses.Select(item => item.Id).ToHashSet();

    return dimensionsHolder
      .Items
      .Where(delegate (DimensionItem dimension)
      {
        var links = dimension.ProcessProperties;
        return links != null && links.Any(pp => processes.Contains(pp.Id));
      })
      .Select(dimension => dimension.Id);
  }

  private static DocumentRequestedFields GetRequestedFields(
    IDBMappingDocument document,
    IReadOnlyCollection<string> dimensions)
  {
    if (document == null)
      throw new ArgumentNullException(nameof(document));

    var requestedFields = new DocumentRequestedFields();
    // Every field operand the finder meets in an expression is recorded under its table alias, so
    // filters and derived expressions pull in the fields they read.
    var finder = new FieldOperandFinder(item => requestedFields.Add(item.TableAlias, item.FieldId));

    var useDataFilters = document
      .MappingSources()
      .Where(item => !item.DataFilter.IsNullOrEmpty())
      .Select(item => item.DataFilter);

    // Standard metrics also scan the first root source's time filter; this assumes DBMapping is
    // set and has at least one root source.
    if (document is StandardMetric)
    {
      var timeFilter = document.DBMapping!.RootSources[0].TimeFilter;
      if (!timeFilter.IsNullOrEmpty())
        useDataFilters = useDataFilters.Append(timeFilter);
    }

    foreach (var statement in useDataFilters)
      _ = finder.Find(document, statement);

    foreach (var source in document.MappingSources())
    {
      if (!source.JoinCondition.IsNullOrEmpty())
        _ = finder.Find(document, source.JoinCondition);

      // Only sub-documents with StoreDataToDatabase false become dependences; Dictionary.Add
      // throws if two sources share an alias.
      if (source.SourceDocument.Document is IDBMappingDocument subDocument && subDocument.StoreDataToDatabase == false)
        requestedFields.Dependences.Add(source.AliasOrName, subDocument);
    }

    // Each dimension is looked up in every root source; a dimension linked nowhere contributes
    // nothing, and a null dimensions collection is treated as empty.
    foreach (string dimensionName in dimensions ?? Enumerable.Empty<string>())
    {
      foreach (DBMappingSourceBase rootSource in document.DBMapping!.RootSources)
      {
        var link = rootSource.FindLink(dimensionName);
        if (link == null)
          continue;

        var source = link.MappingSource(document);
        var field = link.Field(source);
        if (field != null)
        {
          requestedFields.Add(source.AliasOrName, field.Id);
          continue;
        }

        // With no direct field, the link's derived field expression is scanned instead, so the
        // fields it is computed from are requested.
        DerivedField derivedField = link.DerivedField(document);
        if (derivedField != null && !derivedField.TransformationExpression.IsNullOrEmpty())
          _ = finder.Find(document, derivedField.TransformationExpression);
      }
    }

    return requestedFields;
  }

  public static ReadOnlyHashSet<string> WithExpectedRecordFields(
    IReadOnlyCollection<string> dimensions,
    RecordDocument record)
  {
    // A null record keeps the given dimensions as they are, and null dimensions then give null.
    var needsAllFields = record != null && NeedAllFields(record);

    return needsAllFields
      ? record.Fields().Select(item => item.Key).ToReadOnlyHashSet()
      : dimensions?.ToReadOnlyHashSet();
  }

  public static bool NeedAllFields(RecordDocument record)
  {
    if (record == null)
      throw new ArgumentNullException(nameof(record));

    // Pairs each record field with each root source and keeps pairs where that source aggregates
    // the field; Any() below only tests whether such a pair exists and stops at the first.
    var aggregatedFields = record.Fields()
      .SelectMany(
        dimension => record.DBMapping!.RootSources,
        (dimension, rootSource) => new { dimension, rootSource })
      .Where(a => a.rootSource.HasAggregation(a.dimension.Key, record))
      .Select(_ => 1);

    // && binds tighter than ||, so Distinct with more than one root source forms one case and any
    // aggregated field the other. Example: on-demand, Distinct, one root source, no aggregation
    // gives false.
    return record.IsOnDemand() && ( record.DBMapping!.Distinct && record.DBMapping.RootSources.Count > 1 || aggregatedFields.Any() );
  }
}
