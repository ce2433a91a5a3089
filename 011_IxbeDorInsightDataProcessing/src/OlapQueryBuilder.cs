/*
 * Builds the queries used to read OLAP metrics. Build returns a MetricQuery for one result key
 * whose drilldown columns are typed null expressions, paired with an OlapExternalQuerySource;
 * GetOptimizedQuery merges several keys into one select over a generated multi-result table.
 * BuildOlapQuery assembles the MDX query itself: one measure per metric, drilldown dimensions from
 * GetDrilldown, filters from GetMeasureMdxFilters and GetMdxFilters, optional date-format
 * dimensions and an actual-interval range, then an OlapSelect or SapBwSelect chosen by the
 * connection's database type. A subset is attached to a drilldown only when the constructor flag,
 * the per-query filter check and GetSubset's paging and sorting rules all allow it.
 */
namespace IxbeDor.Insight.DataProcessing
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.TypeUtils;
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataDefs.Olap;
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DBCore.Sap;
    using IxbeDor.Insight.DBCore.SqlLayer;
    using OlapMeasure = IxbeDor.Insight.DBCore.SqlLayer.OlapMeasure;

    /// <summary>
    /// Class which helps to build <see cref="IQuery"/> for olap metric.
    /// </summary>
    internal sealed class OlapQueryBuilder
    {
        /// <summary>
        /// Maximum length of string dimension (otherwise it would be TEXT).
        /// </summary>
        public const int MaxStringDimensionLength = 2000;

        /// <summary>
        /// Initializes a new instance of the <see cref="OlapQueryBuilder"/> class.
        /// </summary>
        /// <param name="project"> The project. </param>
        /// <param name="parameters"> Parameters. </param>
        /// <param name="canUseSubset"> Specify whether use subset if available for drilldown dimension or not. </param>
        public OlapQueryBuilder(Project project, ReaderParameters parameters, bool canUseSubset = false)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            this.Project = project;
            this.Parameters = parameters;
            // This flag is only one of two gates: GetDrilldown also needs its own per-call
            // canUseSubset argument before it looks up a source measure or asks GetSubset for
            // paging.
            this.CanUseSubset = canUseSubset;
        }

        /// <summary>
        /// Gets project.
        /// </summary>
        public Project Project { get; }

        /// <summary>
        /// Gets reader parameters for the currently executed report.
        /// </summary>
        public ReaderParameters Parameters { get; }

        /// <summary>
        /// Gets bool value that indicates whether use subset if available for drilldown dimension or not. 
        /// </summary>
        public bool CanUseSubset { get; }

        /// <summary>
        /// Builds <see cref="IQuery"/> for provided result key and externalSources.
        /// </summary>
        /// <param name="key"> Metric result key. </param>
        /// <returns> Built query. </returns>
        public MetricQuery Build(MetricResultKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // The cast requires key.Metric to be an OlapMetric, and its ParentId must be a key of
            // Project.OlapDocuments.
            var metric = (OlapMetric)key.Metric;
            var document = this.Project.OlapDocuments[metric.ParentId];
            var field = metric.MeasureField(document);

            // Without a measure type no nullable result type can be formed below, so the metric is
            // rejected here.
            if (field.Type == null)
            {
                throw new Exception($"Measure type of olap metric {metric.Name} is not defined");
            }

            // Use type defined in drilldown with forced nullable flag (because possibly it will then
            // processed through DB function which may return null values).
            var expressions = key.DrillDowns
                                 .Select(item => new { item, type = DrillDownTypes.GetMetadataType(item.Key, key.ObjectMetadata.Dimensions) })
                                 .Select(a => new { a, processedType = a.type.Kind == ETypeKind.String ? a.type.WithLength(MaxStringDimensionLength) : a.type })
                                 .Select(a => Pair.Create(a.a.item, TypedExpression.Typed(SqlShadowCopy.ShadowCopy((ISqlExpression)SqlExtensions.Null), a.processedType)));

            // Similarly make olap metric type nullable.
            var type = MetadataType.Nullable(field.Type.Value);
            // MetricQuery.Olap pairs the nullable measure type and the typed null drilldown
            // columns with this source, which holds the key, reader parameters and project.
            var externalQuerySource = new OlapExternalQuerySource(key, this.Parameters, this.Project);
            return MetricQuery.Olap(type, expressions, externalQuerySource);
        }

        /// <summary>
        /// Turns each result filter into an MDX filter on the first drilldown dimension, using the
        /// measure of the filtered metric; filters for which OlapFilter.CreateFilterOrNull returns
        /// null are dropped. BuildOlapQuery compares the returned count with resultFilters.Count to
        /// detect such drops. Indexing measures throws KeyNotFoundException if a result filter
        /// names a metric absent from measures.
        /// </summary>
        private ICollection<OlapFilter> GetMeasureMdxFilters(OlapDimension olapDimension, IDictionary<OlapMetric, OlapMeasure> measures, IReadOnlyDictionary<OlapMetric, FilterValue> resultFilters)
        {
            if (measures == null)
            {
                throw new ArgumentNullException(nameof(measures));
            }
            
            if (resultFilters == null)
            {
                throw new ArgumentNullException(nameof(resultFilters));
            }

            // With no drilldown there is no dimension to filter on, so nothing is converted; any
            // non-empty resultFilters then makes the count check in BuildOlapQuery fail and
            // disables subsets.
            if (olapDimension == null)
            {
                return ReadOnlyCollection2<OlapFilter>.Empty;
            }

            var filter =
                resultFilters.Select(item => new { item, measure = measures[item.Key] })
                             .Select(a => new { a, mdx = OlapFilter.CreateFilterOrNull(olapDimension, a.item.Value.FilterType, a.item.Value.Values, a.measure) })
                             .Where(a => a.mdx != null)
                             .Select(a => a.mdx)
                             .ToList();

            return filter;
        }

        /// <summary>
        /// Converts external filters and the optional drilldown filter into MDX filters for the
        /// metric's dimensions. allFiltersConverted is true only if no conversion returned null and
        /// Parameters.FinalFilters is empty.
        /// </summary>
        private ICollection<OlapFilter> GetMdxFilters(MetricResultKey key, DataSourceOlapFieldList fields, ExternalQueryFilters externalFilters, out bool allFiltersConverted)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (fields == null)
            {
                throw new ArgumentNullException(nameof(fields));
            }

            var metric = (OlapMetric)key.Metric;
            // Filters are grouped by dimension key; groups whose key is not a dimension of the
            // metric are skipped without marking anything as unconverted.
            var externalFiltersToConvert = OnDemandMetricQueryBuilder.GetExternalFilters(key, this.Parameters);
            var hasNulls = false;
            // hasNulls is assigned as a side effect inside a Select, so it only holds its final
            // value after ToList has enumerated the query. For example three filters where one
            // converts to null yield two MDX filters and hasNulls true.
            var mdxFilters = externalFiltersToConvert
                             .GroupBy(item => item.Key, item => item.Value)
                             .Select(group => new { group, dimension = metric.Dimensions.GetItemOrDefault(group.Key) })
                             .Where(a => a.dimension != null)
                             .Select(a => new { a, field = fields.GetFieldByFullName(a.dimension.DBName) })
                             .Select(a => new { a, olapDimension = CreateOlapScopeDimension(a.field, a.a.dimension) })
                             .SelectMany(a => a.a.a.group, (a, filter) => new { a, filter })
                             .Select(a => new { a, mdx = OlapFilter.CreateFilterOrNull(a.a.olapDimension, a.filter.FilterType, a.filter.Values, null) })
                             .Select(a => new { a, anyNull = hasNulls = hasNulls || a.mdx == null })
                             .Where(a => a.a.mdx != null)
                             .Select(a => a.a.mdx)
                             .ToList();

            // externalFilters may be null; then only the converted external filters are returned.
            var drilldownFilters = externalFilters?.DrillDownFilterValues;
            if (drilldownFilters != null && metric.Dimensions.TryGetItem(drilldownFilters.DimensionKey, out var dimension))
            {
                var folder = CreateOlapScopeDimension(fields.GetFieldByFullName(dimension.DBName), dimension);
                var filterType = drilldownFilters.Include ? EFilterType.Equal : EFilterType.NotEqual;
                // The Include flag picks equality or inequality; a null result counts as a filter
                // that was not converted.
                var mdx = OlapFilter.CreateFilterOrNull(folder, filterType, drilldownFilters.Values, null);
                if (mdx != null)
                {
                    mdxFilters.Add(mdx);
                }
                else
                {
                    hasNulls = true;
                }
            }

            // Any final filter makes allFiltersConverted false even when every filter above
            // converted, which in turn disables subsets in BuildOlapQuery.
            var anyExternalFilter = this.Parameters.FinalFilters.Any();
            allFiltersConverted = !hasNulls && !anyExternalFilter;
            return mdxFilters;
        }

        /// <summary>
        /// Gets optimized query, that is merged into one query.
        /// </summary>
        /// <param name="keys"> Keys. </param>
        /// <param name="series"> Series. </param>
        /// <returns> Optimized query, that is merged into one query combined with additional column expressions. </returns>
        public (MetricQuery metricQuery, IReadOnlyList<ITypedExpression<ISqlExpression>> resultExpressions) GetOptimizedQuery(IReadOnlyList<MetricResultKey> keys, IReadOnlyList<ColumnAggregation> series)
        {
            if (keys == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }

            if (series == null)
            {
                throw new ArgumentNullException(nameof(series));
            }

            // Only the first key's metric picks the document and the measure type; an empty keys
            // list throws from First.
            var metric = (OlapMetric)keys.First().Metric;
            var document = this.Project.OlapDocuments[metric.ParentId];
            var field = metric.MeasureField(document);
            if (field.Type == null)
            {
                throw new Exception($"Measure type of {nameof(OlapMetric)} '{metric.Name}' is not defined");
            }

            // Subsets are requested here with canUseSubsetIfAvailable true, independent of the
            // CanUseSubset property.
            var externalQuerySource = new OlapExternalQuerySource(keys, this.Parameters, this.Project, series, canUseSubsetIfAvailable: true);
            // The name joins document name and drilldown count, e.g. document "Sales" with two
            // drilldowns gives "Sales_2", which GenerateTableName turns into the table name.
            var metricName = $"{document.Name}_{externalQuerySource.Key.DrillDowns.Count}";
            var olapMetricMultiResult = new OlapMetricMultiResult(this.Parameters.GenerateTableName(metricName), externalQuerySource);
            var drilldowns = olapMetricMultiResult.DrillDowns.AsSimple();
            var results = olapMetricMultiResult.Results.AsSimple().ToReadOnlyList();
            var sqlSelect = new SqlSelect(olapMetricMultiResult.Table, olapMetricMultiResult.Columns, null, null, null, null, null);
            // The select reads every column of the multi-result table; results[0] becomes the
            // query's main result and the full list is returned alongside it, so an empty Results
            // list throws here.
            var metricQuery = new MetricQuery(sqlSelect, results[0], drilldowns, new[] { olapMetricMultiResult });
            return (metricQuery, results);
        }

        /// <summary>
        /// Builds the olap query.
        /// </summary>
        /// <param name="key"> The key. </param>
        /// <param name="metrics"> The metrics. </param>
        /// <param name="resultFilters"> The result filters. </param>
        /// <param name="externalFilters"> The external filters. </param>
        /// <returns> OlapQuery instance. </returns>
        public OlapQuery BuildOlapQuery(MetricResultKey key, IReadOnlyCollection<OlapMetric> metrics, IReadOnlyDictionary<OlapMetric, FilterValue> resultFilters, ExternalQueryFilters externalFilters = null)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            
            if (metrics == null)
            {
                throw new ArgumentNullException(nameof(metrics));
            }

            if (resultFilters == null)
            {
                throw new ArgumentNullException(nameof(resultFilters));
            }

            // The document is taken from key.Metric; every metric in metrics is resolved against
            // that same document.
            var document = this.Project.OlapDocuments[key.Metric.ParentId];
            var fields = document.DimensionFields();
            // One OlapMeasure per metric, keyed by the metric object; a metric appearing twice
            // makes ToDictionary throw.
            var measures = metrics.Select(item => new { item, field = item.MeasureField(document) })
                                  .ToDictionary(a => a.item, a => new OlapMeasure(a.field.FullName));
            // The first drilldown is built with the default canUseSubset false and is used only as
            // the dimension for measure filters.
            var firstDimension = key.DrillDowns.Count > 0 ? this.GetDrilldown(key.DrillDowns[0], document, metrics) : null;
            var measureMdxFilters = this.GetMeasureMdxFilters(firstDimension, measures, resultFilters);
            var mdxFilters = this.GetMdxFilters(key, fields, externalFilters, out var allFiltersConverted);
            var filters = measureMdxFilters.Concat(mdxFilters);
            // Subsets are allowed only when no converted MDX filter targets a drilled dimension,
            // every external filter converted, and every result filter became a measure filter; if
            // any of these fails, all drilldowns below are built without a subset.
            var canUseSubset = !mdxFilters.Any(item => key.DrillDowns.Contains(item.Dimension.Name)) && allFiltersConverted && measureMdxFilters.Count == resultFilters.Count;
            var drilldowns = key.DrillDowns.ToDrillDownDictionary(item => item, item => this.GetDrilldown(item, document, metrics, canUseSubset));
            IEnumerable<OlapDimension> olapDimensions = drilldowns.Values;

            // Apply time formatting.
            if (document.ApplyedDateFormat.IsFlat)
            {
                // Under a flat date format, timed drilldowns are replaced by a chain of formatted
                // date dimensions.
                if (drilldowns.Any(item => item.Key.Key.IsTimed))
                {
                    // Time formatting dimensions from the smallest drilldown interval on, in descending interval order.
                    var minTime = drilldowns.Where(item => item.Key.Key.IsTimed).Min(item => item.Key.Key.Frequency);
                    // Keeps the formats whose interval is not below the smallest timed drilldown
                    // frequency, reuses the drilldown dimension already built for an interval,
                    // creates an OlapFormattedDateDimension for the others, and orders them by
                    // descending ETimeInterval value.
                    var timedFormats = document.ApplyedDateFormat.Where(item => item.Interval >= minTime)
                                               .Select(item => new { item, field = document.TimeField(item.Format.Interval) })
                                               .Select(a => new { a, column = drilldowns.GetValueOrDefault(a.item.Format.Interval, default(OlapDimension)) ?? new OlapFormattedDateDimension(document, a.item.Format.Interval, a.field) })
                                               .OrderByDescending(a => a.a.item.Format.Interval)
                                               .Select(a => a.column);

                    // Non-timed drilldowns keep their order and come first, followed by the
                    // formatted date chain; ToList fixes this sequence.
                    olapDimensions = drilldowns.Where(item => !item.Key.Key.IsTimed)
                                               .Select(item => item.Value)
                                               .Concat(timedFormats)
                                               .ToList();
                }
            }

            OlapFormattedDateDimension timeInterval = null;
            // An actual interval adds a date dimension restricted to the From..To range of
            // key.Interval.
            if (key.Interval.IsActual)
            {
                // Without a usable time filter on the document no day field can back the range, so
                // the query is refused.
                if (!document.UseTimeFilter())
                {
                    throw new InvalidOperationException($"Day field format does not specified for metric \"{key.Metric.Name}\"");
                }

                // The day field is searched in three steps: the applied Day1 format, then a cube
                // time field whose format maps to Day1, then a three-part name built from
                // DateTimeField, e.g. "Date" gives "[Date].[Date].[Date]".
                var dateFieldId = document.ApplyedDateFormat.FirstOrDefault(item => item.Interval == ETimeInterval.Day1)?.FieldId;
                if (dateFieldId == null)
                {
                    var itemTeMP = document.OlapCube.Document.GetTimeFields(document.DateTimeField, document.DateLevelName).FirstOrDefault(item => OlapTimeFormats.GetInterval(item) == ETimeInterval.Day1)?.Id;
                    dateFieldId = itemTeMP ?? $"[{document.DateTimeField}].[{document.DateTimeField}].[{document.DateTimeField}]";
                }

                // The chosen id must resolve in the document's dimension fields to give the full
                // name, hierarchy and serial number.
                var field = fields.GetField(dateFieldId);
                var time = key.Interval;
                timeInterval = new OlapFormattedDateDimension(document, field.FullName, field.Hierarchy, field.SerialNumber, time.From, time.To);
            }

            var databaseType = document.OlapConnection.Document.Connection.DatabaseType;
            var cube = new OlapCube(document.OlapCube.Document.TechnicalName);
            // Only OLAP and SAP BW connections are supported; both receive the same measures,
            // dimensions, time interval and filters.
            switch (databaseType)
            {
                case EDatabaseType.OLAP:
                    return new OlapSelect(cube, measures.Values, olapDimensions, timeInterval, filters);
                case EDatabaseType.SapBW:
                    var olapDocument = document.OlapCube.Document;
                    // SAP BW additionally carries the cube document's SapVariables.
                    return new SapBwSelect(cube, measures.Values, olapDimensions, timeInterval, filters, olapDocument.SapVariables);
                default:
                    // Any other connection type cannot run an MDX metric and is rejected.
                    throw new ArgumentOutOfRangeException(nameof(databaseType), databaseType, $"{nameof(DataSource)} of type {databaseType} is unsupported for MDX metric");
            }
        }

        /// <summary>
        /// Returns paging for a dimension drilldown, or null when paging is empty, when drillDown
        /// is not the first drilldown of the reader parameters or not a dimension, or when sorting
        /// is not exactly one entry for this drilldown.
        /// </summary>
        private OlapSubset GetSubset(ColumnDrillDown drillDown, DataSourceOlapField field, OlapMeasure measure = null)
        {
            if (drillDown == null)
            {
                throw new ArgumentNullException(nameof(drillDown));
            }

            if (field == null)
            {
                throw new ArgumentNullException(nameof(field));
            }

            if (this.Parameters.Paging.IsEmpty)
            {
                return null;
            }

            var firstDimension = this.Parameters.DrillDowns.FirstOrDefault();
            // The check uses reference identity, so an equal but distinct drilldown instance gets
            // no subset.
            if (!ReferenceEquals(firstDimension, drillDown) || !firstDimension.Key.IsDimension)
            {
                return null;
            }

            var sorting = this.Parameters.Sorting.GetValueOrNull(drillDown);
            // More than one sort entry, or none for this drilldown, cannot be expressed as a
            // single sorted subset.
            if (this.Parameters.Sorting.Count > 1 || !sorting.HasValue)
            {
                return null;
            }

            // The subset carries start index, page size, sort direction and the optional measure
            // to sort by.
            return new OlapSubset((uint)this.Parameters.Paging.StartIndex, (uint)this.Parameters.Paging.Size, sorting.Value.Direction(), measure);
        }

        /// <summary>
        /// Maps a drilldown to an OLAP dimension: dimension drilldowns become scope dimensions,
        /// possibly with a subset, and date drilldowns become formatted date dimensions for their
        /// frequency.
        /// </summary>
        private OlapDimension GetDrilldown(ColumnDrillDown drillDown, OlapDocument document, IEnumerable<OlapMetric> metrics, bool canUseSubset = false)
        {
            if (drillDown == null)
            {
                throw new ArgumentNullException(nameof(drillDown));
            }

            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (metrics == null)
            {
                throw new ArgumentNullException(nameof(metrics));
            }

            var fields = document.DimensionFields();
            switch (drillDown.Key.Kind)
            {
                case DrillDownKind.Dimension:
                    var dimension = document.Dimensions[drillDown.Key.DimensionId];
                    var field = fields.GetFieldByFullName(dimension.DBName);
                    OlapMeasure measure = null;
                    // A source measure is looked up only when the drilldown has a source series
                    // and both subset gates are open; First throws if no metric matches that
                    // series' object id.
                    var drilldownMetric = (drillDown.SourceSeries != null && this.CanUseSubset) && canUseSubset
                               ? metrics.First(item => item.ObjectId() == drillDown.SourceSeries.ObjectId)
                               : null;
                    if (drilldownMetric != null)
                    {
                        measure = new OlapMeasure(drilldownMetric.MeasureField(document).FullName);
                    }

                    // Both gates are checked again here, so GetSubset runs even without a source
                    // series, then with a null measure.
                    var subset = (this.CanUseSubset && canUseSubset) ? this.GetSubset(drillDown, field, measure) : null;
                    return CreateOlapScopeDimension(field, dimension, subset);
                case DrillDownKind.DateTime:
                    // The time field format for the drilldown frequency supplies the field id and
                    // interval of the date dimension.
                    var format = document.TimeFieldFormat(drillDown.Key.Frequency);
                    var column = fields.GetField(format.FieldId);
                    return new OlapFormattedDateDimension(document, format.Interval, column.FullName, column.Hierarchy, column.SerialNumber);
                default:
                    // Other drilldown kinds have no OLAP mapping and are rejected.
                    throw new ArgumentOutOfRangeException(nameof(drillDown), drillDown.Key.Kind, $"Drilldown {drillDown.Key.Kind} is not supported for Olap metrics");
            }
        }

        /// <summary>
        /// Creates olap scope dimension for the field and dimension.
        /// </summary>
        /// <param name="field"> Olap field. </param>
        /// <param name="dimension"> Dimension item. </param>
        /// <param name="subset"> Optional subset. </param>
        /// <returns> Created dimension. </returns>
        private static OlapDimension CreateOlapScopeDimension(DataSourceOlapField field, DimensionItem dimension, OlapSubset subset = null)
        {
            // Combines the field's full name, hierarchy and serial number with the dimension's
            // MdxTextProperty and the optional subset.
            return new OlapScopeDimension(field.FullName, field.Hierarchy, field.SerialNumber, dimension.MdxTextProperty, subset);
        }
    }
}
