/*
 * Builds the SQL for a map pin layer: it takes a prepared data query, gives each row a longitude
 * and latitude, and limits rows to the current geographic filters. Build either uses the row's own
 * coordinate columns or looks coordinates up by zip code. BuildByZipCode does the lookup by
 * joining layer sub-selects that UniqueFilter reduces to one row per code. ApplyGeoFilters then
 * adds layer and rectangle predicates to the same Select. Finally Build remaps drilldowns, results
 * and translations to fit the final query shape. The geo series options cached in the constructor
 * decide the mode for every Build call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.SpatialTypes;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    ///     Provides a means of building geospatial aware queries which retrieve map data.
    /// </summary>
    internal sealed class PinLayerQueryBuilder
    {
        /// <summary>
        /// Both arguments and their geo parts are checked up front, so the other methods read
        /// Project.Geo and Parameters.GeoParameters without null tests.
        /// </summary>
        public PinLayerQueryBuilder(Project project, ReaderParameters parameters)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (project.Geo == null) throw new ArgumentException("project.Geo == null", nameof(parameters));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            if (parameters.GeoParameters == null) throw new ArgumentException("parameters.GeoParameters == null", nameof(parameters));

            Project = project;
            Parameters = parameters;

            // The pin series options are cached once here; their PinLoctionZip and
            // ReferenceCountryByName flags steer every later Build call.
            var panel = Parameters.GetGeoPinSeries();
            GeoSeriesOptions = panel.GeoOptions.Value;
        }

        /// <summary>
        /// Returns the project.
        /// </summary>
        public Project Project { get; private set; }

        /// <summary>
        /// Returns the query and geo parameters.
        /// </summary>
        public ReaderParameters Parameters { get; private set; }

        private GeoSeriesOptions GeoSeriesOptions { get; set; }

        #region Build
        /// <summary>
        /// Builds the appropriate query allowing you to retrieve
        /// pin layer data.
        /// </summary>
        /// <remarks>
        /// If pin location uses lat/long then the query is limited to rows that have both coordinates.
        /// 
        /// If pin location uses zips, then the coordinates are taken from the zip code layer
        /// (and the country layer when a country is given), and a grouped query is wrapped
        /// in an outer select.
        /// </remarks>
        /// <exception cref="System.ArgumentNullException">If no query is supplied.</exception>
        /// <exception cref="System.InvalidOperationException">If the query has no longitude or latitude.</exception>
        public PinLayerQuery Build(PinLayerDataQuery query)
        {
            if (query == null) throw new ArgumentNullException(nameof(query));

            
            // The wrapped form is used only in zip mode with grouping. The zip joins and
            // coordinate columns must then act on the grouped result, so the original query
            // becomes a sub-select whose columns are exposed through their aliases.
            var useWrappedForm = GeoSeriesOptions.PinLoctionZip && Sequence.Any(query.Query.GroupBy);
            var includedColumns = useWrappedForm ? query.Query.Columns.Select(column => query.Alias(column)) : null;
            var select = useWrappedForm ? new Select(query.Query, includedColumns, null, null, null, null, null) : query.Query;
            // In the wrapped form the key and country must name the inner query's aliases, because
            // the outer select can only see those. Country is null when the query has none, which
            // later selects the zip-only join.
            var keyOrZip = (useWrappedForm ? query.Alias(query.KeyOrZip) : query.KeyOrZip).Expression;
            var country = TypedExpression.GetExpressionOrDefault<ISQLExpression>(useWrappedForm ? query.Alias(query.Country) : query.Country, null);

            ExpressionIndex x, y;

            if (GeoSeriesOptions.PinLoctionZip)
            {
                BuildByZipCode(select, keyOrZip, country, out x, out y);
            }
            else if (query.Longitude != null && query.Latitude != null)
            {
                x = query.Longitude;
                y = query.Latitude;

                // Rows missing either coordinate cannot be placed as pins, so both must be
                // non-null.
                select.Where.AndAll(x.Expression, SqlExtensions.OpIsNotNull);
                select.Where.AndAll(y.Expression, SqlExtensions.OpIsNotNull);
            }
            else
            {
                throw new InvalidOperationException(query.Longitude == null ? "query.Longitude == null" : "query.Latitude == null");
            }

            // False means a geometry filter was required but none was given; the caller then gets
            // null instead of a query.
            if (!ApplyGeoFilters(select, keyOrZip, country, x, y)) return null;

            // In the wrapped form the ordering must sit on the outer select, so it is moved off
            // the inner query.
            if (useWrappedForm) QueryExtensions.MoveOrderByFrom(select, query.Query);

            var drilldowns = !useWrappedForm
                ? query.DrillDowns
                : query.DrillDowns.ChangeValueType(item => query.Alias(item));

            // In coordinate mode the longitude and latitude result columns are dropped from the
            // aggregations, since they are already returned as x and y.
            var aggregations = GeoSeriesOptions.PinLoctionZip
                               ? (!useWrappedForm ? query.Results : query.Results.ChangeValueType(item => query.Alias(item)))
                               : query.Results.Where(item => item.Key != query.LongitudeColumn && item.Key != query.LatitudeColumn);

            var translations = !useWrappedForm
                               ? query.Translations
                               : query.Translations.ChangeValueType(item => query.Alias(item));

            return new PinLayerQuery(select, x, y, drilldowns, aggregations, translations, query.Queries);
        }

        private void BuildByZipCode(Select select, ISQLExpression keyOrZip, ISQLExpression country, out ExpressionIndex x, out ExpressionIndex y)
        {
            if (select == null) throw new ArgumentNullException(nameof(select));
            if (keyOrZip == null) throw new ArgumentNullException(nameof(keyOrZip));

            var database = Project.Geo;
            var layers = database.GetLayers();

            // For one layer, this builds a sub-select of its code, an optional name, an optional
            // extra field and its x/y columns, kept to one row per code by UniqueFilter. The tuple
            // returns those columns aliased to the sub-select; NameOrCode falls back to the code
            // when no name is requested.
            Func<Guid, bool, string, lx<Select, SQLObjectWithAlias, SQLObjectWithAlias, SQLObjectWithAlias, SQLObjectWithAlias, SQLObjectWithAlias>> map = Lambda.Func((Guid layerId, bool withName, string customField) =>
            {
                var layer = layers.GetValue(layerId);

                var table = new SQLTable(layer.Table, Parameters.ConnectionInformation.DatabaseName);

                var cod = new SQLColumn(table, layer.CodeField);
                var nom = withName ? new SQLColumn(table, layer.NameField) : null;
                var cus = !String.IsNullOrEmpty(customField) ? new SQLColumn(table, customField) : null;
                var lon = new SQLColumn(table, layer.XField);
                var lat = new SQLColumn(table, layer.YField);
                
                var columns = new[] { cod, nom, cus, lon, lat }.Where(item => item != null);
                var unique = UniqueFilter(cod, layer.IdField);

                var result = new Select(table, columns, null, null, unique, null, null);

                return new lx<Select, SQLObjectWithAlias, SQLObjectWithAlias, SQLObjectWithAlias, SQLObjectWithAlias, SQLObjectWithAlias>(result, cod.Alias(result), (nom ?? cod).Alias(result), cus != null ? cus.Alias(result) : null, lon.Alias(result), lat.Alias(result));
            });

            ISQLExpression longitude, latitude;
            IList<Join> joins;

            // Without a country, zips are matched across the whole zip layer through an inner
            // join, so rows whose zip is not in the layer drop out.
            if (country == null)
            {
                var tuple = map(GeoDatabaseDocument.ZipCodesLayerId, false, null);

                var join = Join.Inner(tuple.Query, keyOrZip, tuple.Code);

                longitude = tuple.X;
                latitude = tuple.Y;

                joins = new [] { join };
            }
            else
            {
                // With a country, the country layer is matched by name or code according to the
                // options. The zip layer is then left-joined on both the zip and the dependency
                // field that links a zip to its country.
                var countryTuple = map(GeoDatabaseDocument.CountriesLayerId, GeoSeriesOptions.ReferenceCountryByName, null);

                var countryJoin = Join.Inner(countryTuple.Query, country, countryTuple.NameOrCode);

                var layer = database.GetLayerDependency(GeoDatabaseDocument.ZipCodesLayerId, GeoDatabaseDocument.CountriesLayerId);
                var countryZipTuple = map(GeoDatabaseDocument.ZipCodesLayerId, false, layer.FieldName);
                var countryZipJoin = Join.Left(countryZipTuple.Query, SqlExtensions.Math(keyOrZip, SqlExtensions.OpEqual, countryZipTuple.Code, SQLOperator.And, countryTuple.Code, SqlExtensions.OpEqual, countryZipTuple.Custom));

                // ISNULL falls back to the country's coordinates when no zip row matched, so an
                // unknown zip in a known country is pinned at that country's point.
                longitude = SqlExtensions.IsNull(countryZipTuple.X, countryTuple.X);
                latitude = SqlExtensions.IsNull(countryZipTuple.Y, countryTuple.Y);

                joins = new [] { countryJoin, countryZipJoin };
            }

            select.JoinedTables.AddRange(joins);
                     
            // Each coordinate's index is the last column position right after it is added, so
            // longitude's index is taken before latitude is appended.
            select.Columns.Add(longitude);
            x = new ExpressionIndex(longitude, MetadataType.NullableFloat, select.Columns.Count - 1);

            select.Columns.Add(latitude);
            y = new ExpressionIndex(latitude, MetadataType.NullableFloat, select.Columns.Count - 1);
        }
              
        private bool ApplyGeoFilters(Select query, ISQLExpression keyOrZip, ISQLExpression country, ExpressionIndex x, ExpressionIndex y)
        {
            if (keyOrZip == null) throw new ArgumentNullException(nameof(keyOrZip));
            if (x == null) throw new ArgumentNullException(nameof(x));
            if (y == null) throw new ArgumentNullException(nameof(y));

            // When spatial filters cannot run on the deploy database, a geometry rectangle becomes
            // mandatory.
            var useWKB = !Parameters.CanUseSpatialFiltersOnDeployDatabase();
            var geoParameters = Parameters.GeoParameters;

            Action<GeometryRect> rect = rectangle =>
            {
                query.Where.AndAll(rectangle.Intersects(x.Expression, y.Expression));
            };

            // Layer filters apply only in zip mode and only to the zip and country layers. Filters
            // for any other layer, or a country filter when the query has no country, are skipped.
            if (GeoSeriesOptions.PinLoctionZip)
            {
                foreach (var filter in geoParameters.LayerFilters)
                {
                    var value = filter.Key == GeoDatabaseDocument.ZipCodesLayerId
                                ? keyOrZip
                                : filter.Key == GeoDatabaseDocument.CountriesLayerId
                                  ? country
                                  : null;

                    if (value != null) query.Where.AndAll(value, SqlExtensions.OpEqual, new SQLConstant(filter.Value));
                }
            }

            // With spatial filters available, the rectangle is optional; without them, its absence
            // aborts the query.
            if (geoParameters.GeometryFilter != null && !useWKB)
            {
                rect(geoParameters.GeometryFilter);
            }
            else if (useWKB)
            {
                if (geoParameters.GeometryFilter == null) return false;
                rect(geoParameters.GeometryFilter);
            }

            return true;
        }
        #endregion

        #region Helper
        /// <summary>
        /// Returns the operand list for id = (SELECT MIN(id) FROM copy WHERE copy.code = code), so
        /// only the row with the lowest id survives among rows sharing a code. For example, ids 4
        /// and 9 that both carry code 1000 keep only id 4. The table copy gives the sub-query its
        /// own reference to the same table, separate from the outer one.
        /// </summary>
        private static ISQLOperand[] UniqueFilter(SQLColumn key, string id)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (String.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));

            var main = key.Table;

            var mainPk = new SQLColumn(main, id);
            var mainKeyZip = key;

            var alternative = main.CreateCopy();

            var alternativePk = new SQLColumn(alternative, id);
            var alternativeQueryPk = new SQLColumn(alternative, key.Name);

            var subQuery = new Select(alternative, new SQLFunction[] { alternativePk.Min() }, null, null, new ISQLOperand[] { alternativeQueryPk, SqlExtensions.OpEqual, mainKeyZip }, null, null);

            return new ISQLOperand[] { mainPk, SqlExtensions.OpEqual, SqlExtensions.OpLeftBracket, subQuery, SqlExtensions.OpRightBracket };
        }
        #endregion
    }
}
