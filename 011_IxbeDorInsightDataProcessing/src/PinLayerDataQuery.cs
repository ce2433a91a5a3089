/*
 * Packages a pin-map SQL select with the positions of its columns, so a reader can find each row's
 * pin key or zip, an optional country, and optional longitude and latitude values. The main
 * constructor checks its arguments and builds read-only drill-down, result and translation maps.
 * It then resolves the key, country and coordinate columns to indices through those maps. The two
 * shorter constructors fix the zip-only or coordinate-only shape. The two Create factories derive
 * these columns from reader parameters and geo options, take the indices from either a metric
 * query source or an aggregate record query, and pass everything to the main constructor.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SQLLayer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
	internal sealed class PinLayerDataQuery : IQuerySource<Select>
	{
		/// <summary>
		/// Main constructor: query and keyOrZip are required, country is optional, and longitude
		/// and latitude must be given together or not at all.
		/// </summary>
		public PinLayerDataQuery(Select query, ReaderColumn keyOrZip, ReaderColumn country, ColumnAggregation longitude, ColumnAggregation latitude, IEnumerable<KeyValuePair<ColumnDrillDown, ExpressionIndex>> drilldowns = null, IEnumerable<KeyValuePair<ColumnAggregation, ExpressionIndex>> results = null, IEnumerable<KeyValuePair<ReaderColumn, ExpressionIndex>> translations = null, IList<IQueryResult<ISQLQuery>> queries = null)
		{
			if (query == null)
				throw new ArgumentNullException("query");
			if (keyOrZip == null)
				throw new ArgumentNullException("keyOrZip");
			// The XOR is true when exactly one coordinate is missing: longitude given with
			// latitude null throws naming "latitude", while both null means a pin located by key
			// or zip only.
			if ((longitude == null) ^ (latitude == null))
				throw new ArgumentNullException(longitude == null ? "longitude" : "latitude");

			KeyOrZipColumn = keyOrZip;
			CountryColumn = country;
			LongitudeColumn = longitude;
			LatitudeColumn = latitude;
			// The maps must be assigned before createIndex runs below, because the lambda reads
			// the DrillDowns and Results properties rather than the raw arguments.
			DrillDowns = DrillDownReadOnlyDictionary<ExpressionIndex>.Create(drilldowns);
			Results = ReadOnlyOrderedDictionary<ColumnAggregation, ExpressionIndex>.Create(results);
			Translations = translations.CreateReadOnly();

			// Resolves a column to its index by its runtime type: drill-down columns are looked up
			// in DrillDowns and aggregations in Results, so the column must already be a key
			// there; any other ReaderColumn type throws InvalidOperationException.
			Func<ReaderColumn, ExpressionIndex> createIndex = (column) =>
			{
				if (column == null)
					throw new ArgumentNullException("column");

				var columnDrillDown = column as ColumnDrillDown;
				if (columnDrillDown != null)
					return ((ReadOnlyDictionary<ColumnDrillDown, ExpressionIndex>)DrillDowns)[columnDrillDown];

				var columnAggregation = column as ColumnAggregation;
				if (columnAggregation != null)
					return ((ReadOnlyDictionary<ColumnAggregation, ExpressionIndex>)Results)[columnAggregation];

				throw new InvalidOperationException(string.Format("Unsupported type of the ReaderColumn: {0} ({1}).", column.GetType(), column.ToString()));
			};

			// A country index is kept whenever a country column was given; otherwise Country
			// stays null.
			KeyOrZip = createIndex(KeyOrZipColumn);
			Country = CountryColumn != null ? createIndex(CountryColumn) : null;
			// Coordinates are typed as aggregations, so they are looked up in Results directly
			// instead of going through createIndex.
			Longitude = LongitudeColumn != null ? ((ReadOnlyDictionary<ColumnAggregation, ExpressionIndex>)Results)[LongitudeColumn] : null;
			Latitude = LatitudeColumn != null ? ((ReadOnlyDictionary<ColumnAggregation, ExpressionIndex>)Results)[LatitudeColumn] : null;
			Query = query;
			Queries = queries.ToReadOnlyList();
		}

		/// <summary>
		/// Zip-based pins: no coordinates are passed, so location comes from the zip column and the
		/// optional country.
		/// </summary>
		public PinLayerDataQuery(Select query, ReaderColumn zip, ReaderColumn country = null, IEnumerable<KeyValuePair<ColumnDrillDown, ExpressionIndex>> drilldowns = null, IEnumerable<KeyValuePair<ColumnAggregation, ExpressionIndex>> results = null, IEnumerable<KeyValuePair<ReaderColumn, ExpressionIndex>> translations = null, IList<IQueryResult<ISQLQuery>> queries = null)
			: this(query, zip, country, null, null, drilldowns, results, translations, queries)
		{ }

		/// <summary>
		/// Coordinate-based pins: no country column is passed, and giving only one of longitude and
		/// latitude fails the XOR check in the main constructor.
		/// </summary>
		public PinLayerDataQuery(Select query, ReaderColumn key, ColumnAggregation longitude, ColumnAggregation latitude, IEnumerable<KeyValuePair<ColumnDrillDown, ExpressionIndex>> drilldowns = null, IEnumerable<KeyValuePair<ColumnAggregation, ExpressionIndex>> results = null, IEnumerable<KeyValuePair<ReaderColumn, ExpressionIndex>> translations = null, IList<IQueryResult<ISQLQuery>> queries = null)
			: this(query, key, null, longitude, latitude, drilldowns, results, translations, queries)
		{ }

		public ReaderColumn KeyOrZipColumn { get; private set; }

		public ReaderColumn CountryColumn { get; private set; }

		public ColumnAggregation LongitudeColumn { get; private set; }

		public ColumnAggregation LatitudeColumn { get; private set; }

		public ExpressionIndex KeyOrZip { get; private set; }

		public ExpressionIndex Country { get; private set; }

		public ExpressionIndex Longitude { get; private set; }

		public ExpressionIndex Latitude { get; private set; }

		public DrillDownReadOnlyDictionary<ExpressionIndex> DrillDowns { get; private set; }

		public ReadOnlyOrderedDictionary<ColumnAggregation, ExpressionIndex> Results { get; private set; }

		public ReadOnlyDictionary<ReaderColumn, ExpressionIndex> Translations { get; private set; }

		public static PinLayerDataQuery Create(ReaderParameters parameters, IMetricQuerySource query)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");
			if (parameters.GeoParameters == null)
				throw new ArgumentException("Parameters.GeoParameters == null", "parameters");
			// Accepted shapes are one or two scope drill-downs, and either one result or three
			// results in which at least one of the last two is a translation table; the first
			// result must not be a translation table.
			if (parameters.DrillDowns.Count < 1 || parameters.DrillDowns.Count > 2)
				throw new ArgumentException("Parameters.DrillDowns.Count < 1 || Parameters.DrillDowns.Count > 2", "parameters");
			if (parameters.DrillDowns.All(item => item is ColumnScopeDrillDown) == false)
				throw new ArgumentException("!Parameters.DrillDowns.All(item => item is ColumnScopeDrillDown)", "parameters");
			if (parameters.Results.Count != 1 && parameters.Results.Count != 3)
				throw new ArgumentException("Parameters.Results.Count != 1 && Parameters.Results.Count != 3", "parameters");
			if (parameters.Results[0].IsTranslationTable())
				throw new ArgumentException("Parameters.Results[0].IsTranslationTable()", "parameters");
			if (parameters.Results.Count == 3 && parameters.Results[1].IsTranslationTable() == false && parameters.Results[2].IsTranslationTable() == false)
				throw new ArgumentException("Parameters.Results.Count == 3 && !Parameters.Results[1].IsTranslationTable() && !Parameters.Results[2].IsTranslationTable()", "parameters");
			if (query == null)
				throw new ArgumentNullException("query");

			var options = parameters.GetGeoPinSeries().GeoOptions.Value;

			// The key is always the last drill-down; with a single drill-down and a country field
			// set, First and Last are the same column, so country and key resolve to the same
			// index.
			var keyOrZip = parameters.DrillDowns.Last();
			var country = options.PinLoctionZip && !String.IsNullOrEmpty(options.CountryField) ? parameters.DrillDowns.First() as ColumnDrillDown : null;
			// Outside zip mode the coordinate columns are the last two results, for example
			// indices 1 and 2 when there are three results.
			var latitude = options.PinLoctionZip == false ? parameters.Results[parameters.Results.Count - 2] : null;
			var longitude = options.PinLoctionZip == false ? parameters.Results[parameters.Results.Count - 1] : null;

			// Each pair maps a column to the index the query source reports for it; Select is
			// lazy, so the index methods run only when the pairs are enumerated.
			var drilldowns = query.Columns.DrillDowns.Select(item => Pair.Create(item.Key, query.DrillDownIndex(item.Key)));
			var results = query.Columns.Results.Select(item => Pair.Create(item.Key, query.ResultIndex(item.Key)));
			var translations = query.Columns.Translations.Select(item => Pair.Create(item.Key, query.TranslationIndex(item.Key)));

			return new PinLayerDataQuery(query.Query, keyOrZip, country, latitude, longitude, drilldowns, results, translations, query.Queries);
		}

		/// <summary>
		/// Variant for an aggregate record query: it checks only the parameters, their geo
		/// parameters and the query, and uses the pin series itself as the key column.
		/// </summary>
		internal static PinLayerDataQuery Create(ReaderParameters parameters, RecordQueryBuilder.AggregateQuery query)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");
			if (parameters.GeoParameters == null)
				throw new ArgumentException("Parameters.GeoParameters == null", "parameters");
			if (query == null)
				throw new ArgumentNullException("query");

			var pinSeries = parameters.GetGeoPinSeries();
			var options = pinSeries.GeoOptions.Value;

			var keyOrZip = pinSeries;
			// The country column is the result whose Name equals the configured country field;
			// First throws InvalidOperationException if no result has that name.
			var country = options.PinLoctionZip && !String.IsNullOrEmpty(options.CountryField) ? parameters.Results.First(item => item.Name == options.CountryField) : null;
			var latitude = options.PinLoctionZip == false ? parameters.Results[parameters.Results.Count - 2] : null;
			var longitude = options.PinLoctionZip == false ? parameters.Results[parameters.Results.Count - 1] : null;

			var results = parameters.Results.Select(item => Pair.Create(item, query.ValueIndex(item)));
			// Only results that have a translation table get a translation index; the cast widens
			// each result to ReaderColumn to match the key type of the translations map.
			var translations = parameters.Results.Where(item => item.HasTranslationTable()).Select(item => Pair.Create((ReaderColumn)item, query.TranslationIndex(item)));
			// Custom queries report the first sub-query of the on-demand result, OnDemandBase
			// queries report the on-demand result itself, and any other type passes no query list.
			var queryResult = query.Context.Type == RecordQueryBuilder.EQueryType.Custom ? query.Context.OnDemandResult.Query.Queries[0] : query.Context.Type == RecordQueryBuilder.EQueryType.OnDemandBase ? query.Context.OnDemandResult : null;
			var queries = queryResult == null ? null : new List<IQueryResult<ISQLQuery>> { queryResult };

			// No drill-downs are passed, because this path keys pins by the pin series column
			// rather than by a drill-down column.
			return new PinLayerDataQuery(query.Select, keyOrZip, country, latitude, longitude, null, results, translations, queries);
		}

		public Select Query { get; private set; }

		public ReadOnlyCollection<IQueryResult<ISQLQuery>> Queries { get; private set; }
	}
}
