/*
 * Part of a partial query builder that turns reader parameters into SQL select models.
 * ApplyProcesses rewrites an already built metric query so that drill-down columns tied to a
 * process are replaced by columns of the matching process result, keeping GROUP BY in step with
 * the select list. The geo path starts at BuildGeoShapeResult. GetGeoShapeQuery checks the geo
 * settings, BuildGeoShapeQuery selects shape columns and filters from the layer table, and, when
 * there is exactly one geo drill-down, BuildGeoDataQuery joins the metric query onto that shape
 * select. An optimized flag set along this path decides whether metric results are also returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.SpatialTypes;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing.Processes;

namespace IxbeDor.Insight.DataProcessing {
  /// <summary>
  /// Builds metric queries from <see cref="ReaderParameters"/> and contains a <see cref="Project"/> model.
  /// </summary>
  internal sealed partial class MetricReadersQueryBuilder {

    #region Properties

    /// <summary>
    /// Readonly delegate that resolves a pre-aggregated table for a metric result key, so it can
    /// only be assigned during construction.
    /// </summary>
    private readonly Func<MetricResultKey, PreaggregatedTableResult> GetPreAggregatedTable;
    private readonly Func<ColumnDrillDown, int> OrderByDrillDownSelector;
    private const string DrillDownsTablePrefix = "DD";
    private const string FirstDrillDownTablePrefix = "FDD";

    #endregion Properties

    /// <summary>
    /// Builds the process value tables from the current parameters and project, with
    /// GetProcessDrillDown passed in to resolve process drill-downs.
    /// </summary>
    private ProcessValueTables BuildProcessResults() {
      return ProcessValueTables.Build(Parameters, Project, GetProcessDrillDown);
    }

    private MetricQuery ApplyProcesses(MetricResultKey key, MetricQuery query) {
      if (key == null) {
        throw new ArgumentNullException("key");
      }
      if (query == null) {
        throw new ArgumentNullException("query");
      }

      // The query comes back unchanged when there are no process builders, or when the key cannot
      // take a join filter on this connection, or when the key is on-demand but not a process
      // on-demand metric. Because && binds tighter than ||, the last clause reads (IsOnDemand &&
      // Kind != ProcessOnDemand).
      if (!ProcessResults.Builders.Any() ||
          !key.CanApplyJoinFilter(Parameters.ConnectionInformation) ||
          key.IsOnDemand() && key.Kind != MetricKind.ProcessOnDemand) {
        return query;
      }

      // Records each drill-down's position in the select list, found by looking up its expression
      // among the indexed columns, so its column can later be swapped in place.
      var drillDownProcessIds = query.DrillDowns.Keys.GetProcessDrilldownsMap();
      var columnIndexes = query.Select.Columns.Indexed().ToDictionary();
      var drillDownIndexes = query.DrillDowns.ChangeValueType(item => columnIndexes[item.Expression])
        .ToDrillDownDictionary(query.DrillDowns.Count);

      var drillDownProcesses = new Dictionary<ColumnDrillDown, ITypedExpression<ISqlExpression>>();

      // A process-transition drill-down anywhere on the key switches the source to step-level
      // results; otherwise instance-level results are used.
      var instanceResults = key.DrillDowns.Any(drilldown => drilldown.Key.Kind == DrillDownKind.ProcessTransition)
        ? ProcessResults.Steps
        : ProcessResults.Instances;

      // Process keys that have no builder, or no result in the chosen table, are skipped.
      foreach (var processKey in key.GetProcessFilterKeys(Parameters)) {
        var builder = ProcessResults.Builders.FindValue(processKey);
        if (builder == null) {
          continue;
        }

        var processResult = instanceResults.FindValue(processKey);
        if (processResult == null) {
          continue;
        }

        var processDrillDowns = drillDownProcessIds.GetValueOrDefault(processKey.ProcessId, EmptyDrillDowns);
        // The prefix is shown only when this process has drill-downs in the query.
        bool showPrefix = processDrillDowns.Any();

        builder.ApplyProcesses(query.Select, processResult, query.Dimensions, key.ObjectMetadata.Dimensions,
          showPrefix);

        // Each process drill-down is swapped in place. The old expression leaves GROUP BY, and the
        // process result column takes the same index in the select list and is added to GROUP BY,
        // so grouping keeps matching the selected columns.
        foreach (var drilldown in processDrillDowns) {
          var index = drillDownIndexes[drilldown];
          var oldExpression = query.Select.Columns[index];

          query.Select.GroupBy.Remove(oldExpression);

          var drillDownColumn = processResult.DrillDowns[drilldown];
          query.Select.Columns[index] = drillDownColumn.Expression;
          query.Select.GroupBy.Add(drillDownColumn.Expression);

          // Dictionary.Add throws if the same drill-down turns up under two process keys.
          drillDownProcesses.Add(drilldown, drillDownColumn);
        }
      }

      // A new drill-down map is attached only when at least one column was swapped.
      if (drillDownProcesses.Any()) {
        return query.ChangeDrillDowns(drillDownProcesses);
      }

      return query;
    }

    /// <summary>
    /// The drill-down filter result and the per-result queries are attached only when the path is
    /// not optimized. Optimized is true either when there is no geo drill-down or when a single
    /// optimized result was joined into the shape query.
    /// </summary>
    private MetricQueries BuildGeoShapeResult() {
      var geoShapeQuery = GetGeoShapeQuery(out var optimized);

      var results = new MetricQueries(Parameters.ConnectionInformation) {
        GeoShapeQuery = geoShapeQuery
      };

      if (!optimized) {
        results.DrillDownFilterResult = DrillDownFilterResult;
        results.Results = Results.AsReadOnly();
      }

      return results;
    }

    private GeoShapeQuery GetGeoShapeQuery(out bool optimized) {
      if (Parameters.GeoParameters == null) {
        throw new InvalidOperationException("Parameters.GeoParameters == null");
      }
      // Accepted result shapes are none, one non-translation result, or a non-translation result
      // followed by a translation table; anything else throws.
      if (Parameters.Results.Count > 2) {
        throw new InvalidOperationException("Parameters.Results.Count > 2");
      }
      if (Parameters.Results.Any() && Parameters.Results[0].IsTranslationTable()) {
        throw new InvalidOperationException("Parameters.Results.Count > 0 && Parameters.Results[0].IsTranslationTable()");
      }
      if (Parameters.Results.Count == 2 && !Parameters.Results[1].IsTranslationTable()) {
        throw new InvalidOperationException("Parameters.Results.Count == 2 && !Parameters.Results[1].IsTranslationTable()");
      }

      ColumnScopeDrillDown geoDrilldown = null;

      // A metric join is tried only when there is exactly one drill-down. It must be a
      // column-scope drill-down whose geo options name the same layer as the geo parameters. With
      // zero or several drill-downs, the shape query is returned alone.
      if (Parameters.DrillDowns.One()) {
        var drilldown = Parameters.DrillDowns.Single() as ColumnScopeDrillDown;
        if (drilldown == null) {
          throw new InvalidOperationException("Parameters.DrillDowns.Single() == null");
        }
        if (drilldown.GeoOptions == null) {
          throw new InvalidOperationException("Parameters.DrillDowns.Single().GeoOptions == null");
        }
        if (drilldown.GeoOptions.Value.LayerId != Parameters.GeoParameters.LayerId) {
          throw new InvalidOperationException("Parameters.DrillDowns.Single().GeoOptions.Value.LayerId != Parameters.GeoParameters.LayerId");
        }

        geoDrilldown = drilldown;
      }

      var geoShapeQuery = BuildGeoShapeQuery(Parameters.GeoParameters.LayerId);

      if (geoDrilldown == null) {
        optimized = true;
        return geoShapeQuery;
      }

      return BuildGeoDataQuery(geoDrilldown, geoShapeQuery, out optimized);
    }

    private GeoShapeQuery BuildGeoShapeQuery(Guid layerId) {
      if (Parameters.GeoParameters == null) {
        throw new InvalidOperationException("Parameters.GeoParameters == null");
      }

      var geo = Project.Geo;
      if (geo == null) {
        throw new InvalidOperationException("Project.Geo == null");
      }

      // Regular and special layers are both searched by id, and the first match wins.
      var layer = Enumerable.Concat(geo.GeoLayers, geo.SpecialLayers).FirstOrDefault(item => item.Id == layerId);
      if (layer == null) {
        throw new InvalidOperationException("Layer " + layerId + " not found.");
      }

      var settings = Parameters.GeoParameters;

      var table = new SqlTable(layer.Table, null);

      // Required columns are always created. Optional ones become null when the layer leaves the
      // field name empty, so later code receives null for them.
      SqlColumn RequiredColumn(string fieldName) {
        return new SqlColumn(table, fieldName, DbType.Object, true);
      }
      SqlColumn OptionalColumn(string fieldName) {
        return string.IsNullOrEmpty(fieldName) ? null : RequiredColumn(fieldName);
      }

      //NOTE: Do not add cached names. Cached names are missing in special layers.
      var id = RequiredColumn(layer.IdField);
      var code = RequiredColumn(layer.CodeField);
      var name = RequiredColumn(layer.NameField);
      var centerX = RequiredColumn(layer.XField);
      var centerY = RequiredColumn(layer.YField);
      var x1 = OptionalColumn(layer.X1Field);
      var y1 = OptionalColumn(layer.Y1Field);
      var x2 = OptionalColumn(layer.X2Field);
      var y2 = OptionalColumn(layer.Y2Field);
      var scale = RequiredColumn(layer.ScaleField);

      // The main geometry column is chosen by the layer for the current scale filter.
      var geomField = layer.GetGeomField(settings.ScaleFilter);
      var geometry = RequiredColumn(geomField);

      // The rank 1 to 3 geometry columns are produced only when zooming to data. In that case the
      // main geometry is left out of the select, and in the other case only the main geometry is
      // selected.
      SqlColumn CreateQuery(int rank, string fieldName) {
        if (!settings.ZoomToData) {
          return null;
        }
        else {
          var field = GeoLayer.MatchRank(settings.ScaleFilter, rank, fieldName, null);
          return OptionalColumn(field);
        }
      }

      var geometry1 = CreateQuery(1, layer.Geom1Field);
      var geometry2 = CreateQuery(2, layer.Geom2Field);
      var geometry3 = CreateQuery(3, layer.Geom3Field);

      // Filters are a flat list of operand and operator tokens. AndFilters inserts AND only when
      // something is already present, so the first condition has no leading operator.
      var filters = new List<ISqlOperand>(32);

      void AndFilters() {
        if (filters.Any()) {
          filters.Add(SqlExtensions.OpAnd);
        }
      }

      //NOTE: Prevent creation of tiles outside of the scale range. This problem arises when user manually composes http request.
      if (!settings.ZoomToData) {
        // Without zoom-to-data, rows whose selected geometry is NULL are dropped.
        AndFilters();
        filters.AddRange(new ISqlOperand[] { geometry, SqlExtensions.OpIsNotNull });
      }

      if (!settings.GeometryFilter.IsNullOrEmpty()) {
        AndFilters();
        var conditions = settings.GeometryFilter.Intersects(x1, y1, x2, y2);
        filters.AddRange(conditions);

        // The exclusion filter is honoured only inside the geometry filter branch, and it is
        // appended as AND NOT ( ... ).
        if (!settings.ExcludeGeometryFilter.IsNullOrEmpty()) {
          filters.Add(SqlExtensions.OpAnd);
          filters.Add(SqlExtensions.OpNot);
          filters.Add(SqlExtensions.OpLeftBracket);
          var conditions2 = settings.ExcludeGeometryFilter.Intersects(x1, y1, x2, y2);
          filters.AddRange(conditions2);
          filters.Add(SqlExtensions.OpRightBracket);
        }
      }

      // Each layer filter value is compared either with this layer's code, when the filter targets
      // this layer itself, or with the dependency field that links this layer to the filter's
      // parent layer. Filters that match neither are ignored.
      foreach (var filter in settings.LayerFilters) {
        var value = new SqlConstant(filter.Value);

        void ApplyFilter(ISqlExpression field) {
          AndFilters();
          filters.AddRange(new ISqlOperand[] { field, SqlExtensions.OpEqual, value });
        }

        if (filter.Key == layer.Id) {
          ApplyFilter(code);
          continue;
        }

        var fieldName = geo.LayerDependencies
          .Where(item => item.LayerId == layer.Id && item.ParentLayerId == filter.Key)
          .Select(item => new SqlColumn(table, item.FieldName, DbType.Object, true))
          .FirstOrDefault();

        if (fieldName != null) {
          ApplyFilter(fieldName);
          continue;
        }
      }

      // Extra filters from BuildGeoDataFilters are appended after an AND when there are any.
      var layerFilters = BuildGeoDataFilters(table, code, layerId).ToList();
      if (layerFilters.Any()) {
        AndFilters();
        filters.AddRange(layerFilters);
      }

      // Geometry columns are selected as binary through STAsBinary. The main geometry is included
      // only when not zooming to data, and null optional ranks stay null.
      var geoShapeColumns = new GeoShapeColumns {
        Id = id,
        Code = code,
        Name = name,
        CenterX = centerX,
        CenterY = centerY,
        X1 = x1,
        Y1 = y1,
        X2 = x2,
        Y2 = y2,
        Scale = scale,
        Geometry = settings.ZoomToData ? null : geometry.STAsBinary(),
        Geometry1 = geometry1?.STAsBinary(),
        Geometry2 = geometry2?.STAsBinary(),
        Geometry3 = geometry3?.STAsBinary(),
      };

      SqlSelect select = new SqlSelect(table, geoShapeColumns.GetColumns(), null, null, filters.ToArray(), null, null);

      var geoShapeQuery = new GeoShapeQuery(layer.Id, select, table, geoShapeColumns, null);

      return geoShapeQuery;
    }

    private GeoShapeQuery BuildGeoDataQuery(ColumnScopeDrillDown drilldown, GeoShapeQuery query, out bool optimized) {
      if (drilldown == null) {
        throw new ArgumentNullException("drilldown");
      }
      if (drilldown.GeoOptions == null) {
        throw new ArgumentException("drilldown.GeoOptions == null", "drilldown");
      }
      if (query == null) {
        throw new ArgumentNullException("query");
      }
      if (Parameters.GeoParameters == null) {
        throw new InvalidOperationException("Parameters.GeoParameters == null");
      }

      // A single optimized result is tried first, and it is used only if its connection can share
      // one query with the parameters' connection. Otherwise the common metric queries are built,
      // and the top filter is applied when a drill-down filter result exists.
      var metricQueries = OptimizeSingleResult();
      optimized = metricQueries != null && metricQueries.ConnectionInformation.CanMakeSingleQuery(Parameters.ConnectionInformation);
      if (!optimized) {
        metricQueries = GetCommonMetricQueries();

        // A null here, or a null combined query below, makes the method return null, which
        // GetGeoShapeQuery passes on unchanged.
        if (metricQueries == null) {
          return null;
        }

        if (DrillDownFilterResult != null) {
          ApplyTopFilter(DrillDownFilterResult);
        }
      }

      var metricMultiQuery = metricQueries.Query;
      if (metricMultiQuery == null) {
        return null;
      }

      // The first result's value, aliased to the metric subselect, becomes the value column.
      var metricQuery = TypedExpression.Alias(metricMultiQuery.Results.Values.First(), metricMultiQuery.Select);

      var columns = query.Columns;
      var sqlSelect = query.Select;

      //NOTE: Prefer the translation column if possible: because it allows AggregateTable to be exposed.
      var rightKeyColumn = TypedExpression.Alias(metricMultiQuery.Results
        .Skip(1).Where(item => item.Key.IsTranslationTable() && item.Key.Translation.ObjectId == drilldown.Translation?.ObjectId).Select(item => item.Value).FirstOrDefault() ??
        metricMultiQuery.DrillDowns[drilldown],
        metricMultiQuery.Select);

      // LinkByName joins on the shape name instead of its code.
      var geoDrilldownColumn = drilldown.GeoOptions.Value.LinkByName ? columns.Name : columns.Code;

      SqlMathExpression onCondition = SqlExtensions.Math(geoDrilldownColumn, SqlExtensions.OpEqual, rightKeyColumn.Expression);

      // A full join keeps shapes without data and data without shapes. A left outer join keeps
      // every shape and drops unmatched data rows.
      var joinType = Parameters.GeoParameters.AllShapes ? SqlJoinType.Full : SqlJoinType.LeftOuter;
      sqlSelect.AddJoin(joinType, metricMultiQuery.Select, onCondition);

      //NOTE: OrderBy column will be available only after it is added to GROUP BY clause.
      QueryExtensions.MoveOrderByFrom(sqlSelect, metricMultiQuery.Select);

      // Both the join key and the metric value from the subselect are appended to the shape
      // select.
      sqlSelect.Columns.Add(rightKeyColumn.Expression);
      sqlSelect.Columns.Add(metricQuery.Expression);

      // Key points at the shape-side column, while Value points at the aliased metric expression.
      columns.Key = geoDrilldownColumn;
      columns.Value = metricQuery.Expression;

      return query;
    }
  }
}
