/*
 * Builds the shape and pin layers of a map from project data, reading through a shared readers
 * cache held by the service provider. GetMap checks the request, creates one
 * ReaderParametersBuilder and its log, builds the shape layers, and then builds the pin layers
 * inside the rectangle the shape step returned. Shape data is fetched from the data processing
 * service, then fitted to the shown data and scaled, and its geometry bytes become well-known text
 * with empty shapes dropped. Pin requests are first looked up in the cache. Only the misses are
 * fetched, and those results are cached. Every pin row is then formatted and painted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances.Map;
using IxbeDor.Insight.DataDefs.Components.Map;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.SpatialTypes;
using IxbeDor.Insight.DataProcessing;
using Microsoft.SqlServer.Types;
using WcfDataService.Code.InsightService;

namespace WcfDataService.Code
{
	internal class GeoProvider
	{
		public GeoProvider(WebServiceProvider services)
		{
			if (services == null) throw new ArgumentNullException("cache");

			Services = services;
		}

		public WebServiceProvider Services { get; private set; }

		/// <summary>
		/// Case-insensitive set of attribute ids that mark the latitude column of a translation
		/// table.
		/// </summary>
		private static readonly ReadOnlySet<string> LatitudeNames =
			Constants.LatitudeAttributes.ToHashSet(StringComparer.OrdinalIgnoreCase).AsReadOnly();

		/// <summary>
		/// Case-insensitive set of attribute ids that mark the longitude column of a translation
		/// table.
		/// </summary>
		private static readonly ReadOnlySet<string> LongitudeNames =
			Constants.LongitudeAttributes.ToHashSet(StringComparer.OrdinalIgnoreCase).AsReadOnly();

		#region public methods

		public MapData GetMap(SessionDocuments sessionDocuments, Project project, MapParameter parameter, LoginDataMap customUserProperties = null)
		{
			if (sessionDocuments == null) throw new ArgumentNullException("session");
			if (project == null) throw new ArgumentNullException("project");
			if (parameter == null) throw new ArgumentNullException("parameter");
			if (parameter.LayerCollection == null) throw new ArgumentException("parameter.LayerCollection == null", "parameter");
			// Both early returns give a result that holds only the requested rectangle. After
			// these checks there is a shape configuration or at least one pin configuration, so
			// the First() call in IsEnableLogging cannot fail on an empty list.
			if (parameter.ShapeRequestConfiguration == null && !parameter.PinRequestConfigurations.Any()) return new MapData { MapRect = parameter.MapRect };
			if (!parameter.LayerCollection.InformationLayers.Any() && !parameter.LayerCollection.PinLayers.Any()) return new MapData { MapRect = parameter.MapRect };
			var builder = new ReaderParametersBuilder(sessionDocuments, project, customUserProperties, IsEnableLogging(parameter));
			builder.Log.Print("/* Begin GeoProvider::GetMap */");

			var stopwatch = Stopwatch.StartNew();

			// Shape layers must be built first, because their rectangle may be zoomed to the data.
			// The pin layers then use that rectangle as their region.
			var result = parameter.ShapeRequestConfiguration != null ? GetDataLayers(builder, parameter) : new MapData { MapRect = parameter.MapRect };
			result.PinLayers = GetPinLayers(builder, parameter, result.MapRect);

			stopwatch.Stop();
			builder.Log.Print("/* End GeoProvider::GetMap: {0} */", stopwatch.Elapsed);

			return result;
		}

		#endregion

		#region Get

		/// <summary>
		/// Logging follows the shape request's component when there is one, and otherwise the first
		/// pin request's component. GetMap has already ensured that one of them exists.
		/// </summary>
		private static bool IsEnableLogging(MapParameter parameter)
		{
			if (parameter == null) throw new ArgumentNullException("parameter");

			var request = parameter.ShapeRequestConfiguration ?? parameter.PinRequestConfigurations.First();
			return request.ComponentDefinition.IsLoggingEnabled;
		}

		private MapData GetDataLayers(ReaderParametersBuilder builder, MapParameter parameter)
		{
			if (builder == null) throw new ArgumentNullException("builder");
			if (parameter == null) throw new ArgumentNullException("parameter");

			var dataLayerId = parameter.LayerCollection.DataLayerId;
			// Zooming to data needs a data layer id and a ZoomToData mode other than None.
			var zoomToData = dataLayerId.HasValue
				&& parameter.ZoomToData != EZoomToData.None;
			// With zooming and several information layers, the map is read in two requests. The
			// first covers only the data layer, to get the fitted rectangle and scale. The second
			// covers the other layers at that rectangle and scale. For example, layers [5, 7, 9]
			// with data layer 7: the first request asks for [7]; the second asks for [5, 9]; the
			// data layer is then reinserted at index 1, giving [5, 7, 9].
			var useAdditionalRequest = zoomToData && parameter.LayerCollection.InformationLayers.Length > 1;
			var layers = useAdditionalRequest ? new[] { dataLayerId.Value } : parameter.LayerCollection.InformationLayers;

			var filterShapes = parameter.DrawShapes == EDrawShapes.AllShapes;

			var geoParameter = builder.GetMetricReaderParameter(parameter.ShapeRequestConfiguration);
			geoParameter.MapSettings = new MapSettings(
				parameter.MapRect,
				parameter.CurrentScale,
				layerFilter: CreateLayerFilter(parameter.LayerFilter),
				filterShapes: filterShapes,
				zoomToData: zoomToData,
				controlSize: parameter.ControlSize,
				pinLayerId: null,
				layers: layers
				);

			var mapData = GetShapes(geoParameter, builder.Project, builder.Log);
			List<GeometryLayer> layersData;

			if (useAdditionalRequest)
			{
				// The first request named a single layer, so at most one layer is expected back.
				// SingleOrDefault throws if more are returned.
				var dataLayerMapData = mapData.Layers.SingleOrDefault();

				var newLayers = parameter.LayerCollection.InformationLayers.ToList();
				var index = dataLayerMapData == null ? -1 : newLayers.IndexOf(dataLayerMapData.Id);
				if (dataLayerMapData != null)
				{
					newLayers.RemoveAt(index);
				}

				// The follow-up request reuses the first result's rectangle and scale, with
				// zooming switched off, so every layer is drawn in the same frame as the data
				// layer.
				var newRequestCfg = builder.GetMetricReaderParameter(parameter.ShapeRequestConfiguration);
				newRequestCfg.MapSettings = new MapSettings(
					mapData.Rectangle,
					mapData.Scale,
					layerFilter: geoParameter.MapSettings.LayerFilter,
					filterShapes: geoParameter.MapSettings.AllShapes,
					zoomToData: false,
					controlSize: null,
					pinLayerId: null,
					layers: newLayers.ToArray()
					);
				// Only the data-layer request keeps the series and drill-downs. The request for
				// the remaining layers is sent without them.
				newRequestCfg.Series = null;
				newRequestCfg.DrillDowns = null;

				var limitedMapData = GetShapes(newRequestCfg, builder.Project, builder.Log);
				layersData = limitedMapData.Layers.ToList();

				// Putting the data layer back at its original index keeps the layer order the
				// client asked for.
				if (dataLayerMapData != null)
				{
					layersData.Insert(index, dataLayerMapData);
				}
			}
			else
			{
				layersData = mapData.Layers.ToList();
			}

			// LastAvailableDate comes from the time interval of the first request's parameters.
			return new MapData
			{
				MapRect = mapData.Rectangle,
				Layers = layersData,
				LastAvailableDate = geoParameter.TimeInterval.To,
			};
		}

		/// <summary>
		/// A null filter stays null. Otherwise the layer id, code, geometry and bounds are copied
		/// into the reader-side filter type.
		/// </summary>
		private static GeoLayerFilter CreateLayerFilter(LayerFilter filter)
		{
			if (filter == null) return null;

			return new GeoLayerFilter(filter.LayerId, filter.Code, filter.Geometry, filter.Bounds);
		}

		private List<PinLayer> GetPinLayers(
			ReaderParametersBuilder builder,
			MapParameter parameter,
			GeometryRect filter
			)
		{
			if (builder == null) throw new ArgumentNullException("builder");
			if (parameter == null) throw new ArgumentNullException("parameter");
			if (parameter.PinRequestConfigurations == null) throw new ArgumentException("parameter.RecordRequestConfigurations == null", "parameter");

			var dataRequestConfigurations = parameter.PinRequestConfigurations;

			var requests = new List<KeyValuePair<DataRequestConfiguration, ReaderParameters>>(dataRequestConfigurations.Count);
			// Every pin request shares the same region, built from the shape-derived rectangle and
			// the request's MapRect, and the same layer filter.
			var mapRegion = filter.Or(parameter.MapRect);
			var layerFilter = CreateLayerFilter(parameter.LayerFilter);

			for (var i = 0; i < dataRequestConfigurations.Count; i++)
			{
				var configuration = dataRequestConfigurations[i];
				var readerParameter = builder.Build(configuration);
				// WPF client does not support Polygon filter.
				readerParameter.MapSettings = new MapSettings(
					mapRegion,
					1,
					layerFilter: layerFilter,
					pinLayerId: configuration.ComponentId
					);
				// This adds the longitude and latitude columns the pin reader needs, unless pins
				// are located by zip.
				UpdateReaderParameters(builder, readerParameter);

				requests.Add(Pair.Create<DataRequestConfiguration, ReaderParameters>(configuration, readerParameter));
			}

			// The layers list keeps one slot per request, in request order, with null standing in
			// for a cache miss. Each miss records its slot index so the fetched layer can be
			// written back to it. For example, hits for requests 0 and 2 and a miss for 1 give [A,
			// null, C] and misses [(req1, 1)]; the single fetched result then fills slot 1.
			var layers = new List<PinLayer>(requests.Count);

			var misses = new List<Tuple<KeyValuePair<DataRequestConfiguration, ReaderParameters>, int>>(requests.Count);
			for (var i = 0; i < requests.Count; i++)
			{
				var item = requests[i];
				PinLayer data;
				if (Services.ReadersCache.TryGetValue(item.Value, out data))
				{
					layers.Add(data);
				}
				else
				{
					layers.Add(null);
					misses.Add(Tuple.Create(item, i));
				}
			}

			if (misses.Any())
			{
				var misss = misses.Select(item => item.Item1);

				// GetPins returns results in the same order as its input, so results[i] belongs to
				// misses[i].
				var results = GetPins(misss.ToList(), builder.Project, builder.Log).ToList();

				for (var i = 0; i < results.Count; i++)
				{
					var result = results[i];
					var index = misses[i].Item2;
					layers[index] = result;

					var request = misses[i].Item1.Value;
					// Only freshly fetched layers are added to the cache. Cached hits are not
					// written again.
					Services.ReadersCache.TryAdd(request, builder.Project, result);
				}
			}

			// Formatting needs layers and requests aligned by index, so null slots are removed
			// only after it runs.
			FormatGeometryPins(layers, requests, builder.Project, builder.SessionDocuments, builder.Log);

			layers.RemoveAll(item => item == null);
			return layers;
		}

		private static void UpdateReaderParameters(ReaderParametersBuilder builder, ReaderParameters parameters)
		{
			if (builder == null) throw new ArgumentNullException("builder");
			if (parameters == null) throw new ArgumentNullException("parameters");

			var geoSeries = parameters.GetGeoPinSeries();
			var mapSeriesOptions = geoSeries.GeoOptions.Value;
			// When pins are not located by zip, coordinates come from a translation table. Its
			// longitude and latitude attributes are appended to the series as extra columns.
			if (!mapSeriesOptions.PinLoctionZip)
			{
				// Both lookups are deferred, so only the one chosen by UseMetricReaders runs. The
				// metric lookup uses the dimension named by the single drill-down and throws
				// unless there is exactly one. The record lookup uses the record item named by the
				// geo series.
				Func<TranslationTable> getMetricTranslation = () =>
				{
					var metric = builder.Project.Metrics[geoSeries.ObjectId];
					var metricDrillDown = parameters.DrillDowns.Single();
					var metricDimension = metric.Dimensions[metricDrillDown.Name];
					if (metricDimension.TranslationTable == null)
					{
						var msg = string.Format("Translation table is not found on dimension \"{0}\" in metric \"{1}\".", metricDimension.Id, metric.Name);
						throw new InvalidOperationException(msg);
					}

					return metricDimension.TranslationTable.Document;
				};

				Func<TranslationTable> getTranslation =
					() =>
					{
						var record = builder.Project.Records[geoSeries.ObjectId];
						var metricDimension = record.Items[geoSeries.Name];
						if (metricDimension.TranslationTable == null)
						{
							var msg = string.Format("Translation table is not found on dimension \"{0}\" in record \"{1}\".", metricDimension.Id, record.Name);
							throw new InvalidOperationException(msg);
						}

						return metricDimension.TranslationTable.Document;
					};

				var translation = parameters.UseMetricReaders ? getMetricTranslation() : getTranslation();
				// The first table item whose id is in each name set is taken as that coordinate.
				var longitudeItem = translation.Items.FirstOrDefault(item => LongitudeNames.Contains(item.Id));
				var latitudeItem = translation.Items.FirstOrDefault(item => LatitudeNames.Contains(item.Id));
				if (longitudeItem == null || latitudeItem == null)
				{
					// The message lists the set that was not found. If both are missing, the
					// longitude names are listed.
					ReadOnlySet<string> names = longitudeItem != null ? LatitudeNames : LongitudeNames;
					var msg = string.Format("Translation table \"{0}\" does not contain one of attributes \"{1}\".", translation.Name, string.Join("\", \"", names));
					throw new InvalidOperationException(msg);
				}

				// Metric columns use the bare field name as their id. Record columns get an id
				// made unique by a fresh GUID on each call, keep the series name as OriginalId,
				// and use a record roll-up. Both kinds are added as not mandatory.
				Func<string, ColumnAggregation> newItem =
					parameters.UseMetricReaders
						? (Lambda.Func<string, ColumnAggregation>(
							field =>
							{
								var tableItem = new ColumnAggregation(field);
								tableItem.TranslationTableId = translation.Id;
								tableItem.TranslationTableFieldName = field;
								tableItem.IsMandatory = false;

								return tableItem;
							}))
						: (field =>
						{
							var tableItem = new ColumnAggregation(string.Format("{0} ({1})", field, Guid.NewGuid()));
							tableItem.OriginalId = geoSeries.Name;
							tableItem.TranslationTableId = translation.Id;
							tableItem.TranslationTableFieldName = field;
							tableItem.IsMandatory = false;
							tableItem.RollUpMethod = new RecordRollUpMethod();
							return tableItem;
						});

				// Query columns from a MetricDocument as MAndatory, but a RecordDocument items as Not MAndatory.
				foreach (var columnAggregation in parameters.Series)
				{
					columnAggregation.IsMandatory = true;
				}

				// The new series list is the original columns, now mandatory, followed by
				// longitude and then latitude.
				parameters.Series = new List<ColumnAggregation>(parameters.Series)
				{
					newItem(longitudeItem.Id),
					newItem(latitudeItem.Id),
				}.ToReadOnlyList();
			}
		}

		/// <summary>
		/// The readers cache is keyed by the reader parameters and project. The factory fetches map
		/// values from the database and applies zoom-to-data.
		/// </summary>
		private LayerResult GetShapes(ReaderParameters parameters, Project project, LogWriter log)
		{
			return Services.ReadersCache.GetValue(parameters, project, () =>
			{
				IList<GeometryLayer> result;
				try
				{
					// Database access!
					result = Services.DataProcessingService.GetMapValues(parameters, project, log);
					return ApplyZoomToData(parameters, result, log);
				}
				catch (InvalidOperationException ex)
				{
					// When the read fails with InvalidOperationException, the exception is logged.
					// An empty layer is returned for each requested id, and the requested
					// rectangle and scale are kept.
					log.PrintException(ex);

					var settings = parameters.MapSettings;
					var layers = Array.ConvertAll(settings.Layers, item => new GeometryLayer { Id = item });
					return new LayerResult(layers, settings.GeometryFilter, settings.ScaleFilter);
				}
			});
		}

		#endregion Get

		#region Zoom to data

		/// <summary>
		/// The rectangle is recomputed when zooming to data or when no geometry filter was given.
		/// Otherwise the requested filter and scale are returned as they are. Either way, shape
		/// geometry is converted to text and empty shapes are removed.
		/// </summary>
		private LayerResult ApplyZoomToData(ReaderParameters parameters, IList<GeometryLayer> results, LogWriter log)
		{
			if (parameters == null) throw new ArgumentNullException("parameters");
			if (results == null) throw new ArgumentNullException("results");

			var settings = parameters.MapSettings;

			// 1. мы найдём прямоугольник, чтобы уместились все найденные шейпы. Границы шейпов не зависят от scale.
			if (settings.ZoomToData || settings.GeometryFilter == null)
			{
				var rect = CalculateZoomToData(results, settings.GeometryFilter);
				// A missing rectangle gives no scale. The lifted comparison below is then false,
				// so the scale filter is used.
				var scale = rect == null ? default(int?) : CalculateZoom(settings.ControlSize, rect);
				// The result is the larger of the computed scale and the requested scale. For
				// example, computed 8 with filter 5 gives 8, and computed 3 with filter 5 gives 5.
				var scaleResult = scale >= settings.ScaleFilter
					? scale.Value
					: settings.ScaleFilter;

				if (settings.ZoomToData)
				{
					// 2. Мы пересчитаем координаты шейпов для вычисленного scale
					using (log.StartStopwatch("ScaleShapesGeometry({0} result(s), scale: {1}), ZoomToData = {2}, Has GeometryFilter = {3}",
						results.Count, scaleResult, settings.ZoomToData, settings.GeometryFilter != null))
					{
						ScaleShapesGeometry(results, scaleResult, log);
					}
				}
				else
				{
					using (log.StartStopwatch("UpdateGeometryText({0} result(s)), ZoomToData = {1}, Has GeometryFilter = {2}", results.Count, settings.ZoomToData, settings.GeometryFilter != null))
					{
						UpdateGeometryText(results, log);
					}
				}

				// 3. Данные вернуть всегда будем будем для MapRect
				return new LayerResult(results, rect, scaleResult);
			}

			using (log.StartStopwatch("UpdateGeometryText({0} result(s)), ZoomToData = {1}, Has GeometryFilter = {2}", results.Count, settings.ZoomToData, settings.GeometryFilter != null))
			{
				UpdateGeometryText(results, log);
			}

			// A null rectangle here becomes an empty GeometryRect inside LayerResult.
			return new LayerResult(results, settings.GeometryFilter, settings.ScaleFilter);
		}

		/// <summary>
		/// The zoom can be null, which ApplyZoomToData treats as no computed scale.
		/// </summary>
		private int? CalculateZoom(GeometryPoint controlSize, GeometryRect rect)
		{
			return MapZoomHelper.GetZoom(controlSize, rect);
		}

		#endregion Zoom to data

		#region Scale

		/// <summary>
		/// Requires exactly one layer, since Single throws otherwise. For each shape, the geometry
		/// matching the scale is chosen from its three variants.
		/// </summary>
		private static void ScaleShapesGeometry(IList<GeometryLayer> results, int scale, LogWriter log)
		{
			if (results == null) throw new ArgumentNullException("results");
			var layer = results.Single();
			var emptyIndexes = new List<int>();

			for (var i = 0; i < layer.GeometryShapes.Length; i++)
			{
				var shape = layer.GeometryShapes[i];
				shape.Geometry = GeoLayer.MatchScale(scale, shape.Geometry1, shape.Geometry2, shape.Geometry3);
				// Converted shapes drop their three scale variants. Empty shapes are only
				// recorded, in ascending index order, for removal afterwards.
				if (shape.Geometry.Any())
				{
					shape.GeometryText = MakeWellKnownText(shape.Geometry);
					shape.Geometry1 = null;
					shape.Geometry2 = null;
					shape.Geometry3 = null;
				}
				else
				{
					emptyIndexes.Add(i);
				}
			}

			RemoveEmptyShapes(layer, emptyIndexes, log);
		}

		#endregion Scale

		/// <summary>
		/// Unlike ScaleShapesGeometry, this handles any number of layers and uses each shape's
		/// existing geometry bytes.
		/// </summary>
		private static void UpdateGeometryText(IList<GeometryLayer> results, LogWriter log)
		{
			if (results == null) throw new ArgumentNullException("results");
			foreach (var layer in results)
			{
				var emptyIndexes = new List<int>();

				for (var i = 0; i < layer.GeometryShapes.Length; i++)
				{
					var shape = layer.GeometryShapes[i];
					if (shape.Geometry.Any())
					{
						shape.GeometryText = MakeWellKnownText(shape.Geometry);
					}
					else
					{
						emptyIndexes.Add(i);
					}
				}

				RemoveEmptyShapes(layer, emptyIndexes, log);
			}
		}

		#region PinLayer

		/// <summary>
		/// Expects ascending, distinct indexes, as both callers produce. The method walks the
		/// shapes once and skips each listed index in turn. For example, 5 shapes with indexes [1,
		/// 3] give a new array of 3, holding shapes 0, 2 and 4.
		/// </summary>
		private static void RemoveEmptyShapes(GeometryLayer layer, IList<int> indexesToRemove, LogWriter log)
		{
			if (layer == null) throw new ArgumentNullException("layer");
			if (!indexesToRemove.Any()) return;

			using (log.StartStopwatch("RemoveEmptyShapes(all = {0}, empty = {1})", layer.GeometryShapes.Length, indexesToRemove.Count))
			{
				var shapes = new GeometryShape[layer.GeometryShapes.Length - indexesToRemove.Count];

				var indexToRemove = 0;
				for (var i = 0; i < layer.GeometryShapes.Length; i++)
				{
					if (indexToRemove < indexesToRemove.Count && i == indexesToRemove[indexToRemove])
					{
						indexToRemove++;
					}
					else
					{
						shapes[i - indexToRemove] = layer.GeometryShapes[i];
					}
				}

				layer.GeometryShapes = shapes;
			}
		}

		/// <summary>
		/// Requests are sent one at a time, and results come back in input order.
		/// </summary>
		private IEnumerable<PinLayer> GetPins(ICollection<KeyValuePair<DataRequestConfiguration, ReaderParameters>> parameters, Project project, LogWriter log = null)
		{
			if (parameters == null) throw new ArgumentNullException("parameters");

			var result = new List<PinLayer>(parameters.Count);
			foreach (var pair in parameters)
			{
				PinLayer item;
				try
				{
					// Database access!
					item = Services.DataProcessingService.GetPinValues(pair.Value, project, log);
				}
				catch (InvalidOperationException ex)
				{
					log.PrintException(ex);

					// On InvalidOperationException the pin layer is left empty. Its id comes from
					// the pin layer id set on the request's map settings.
					item = new PinLayer { Id = pair.Value.MapSettings.PinLayerId.Value };
				}

				result.Add(item);
			}
			return result;
		}

		/// <summary>
		/// Layers and requests must match by index. Null layers are skipped. Every pin row is
		/// formatted with its request's time interval and then painted, and one TimeDataProvider is
		/// shared across all rows.
		/// </summary>
		private static void FormatGeometryPins(
			IList<PinLayer> layers,
			IList<KeyValuePair<DataRequestConfiguration, ReaderParameters>> requests,
			Project project,
			SessionDocuments sessionDocuments,
			LogWriter log)
		{
			if (layers == null) throw new ArgumentNullException("layers");
			if (requests == null) throw new ArgumentNullException("requests");
			if (requests.Count != layers.Count) throw new ArgumentException("layers.Count != requests.Count", "requests");
			if (!layers.Any()) return;

			var timeDataProvider = new TimeDataProvider();
			for (var j = 0; j < layers.Count; j++)
			{
				var layer = layers[j];
				if (layer == null) continue;
				var request = requests[j];
				foreach (var pin in layer.GeometryPins)
				{
					DataRowFormatter.FormatData(pin.Row, request.Key, project, sessionDocuments, request.Value.TimeInterval, timeDataProvider);
					DataRowPainter.Create(request.Key, project, EComponentType.All).PaintCells(pin.Row);
				}
			}
		}

		#endregion PinLayer

		#region Static methods

		/// <summary>
		/// Parses the bytes as well-known binary with spatial reference id 0. SqlGeometry.ToString
		/// returns the well-known text form.
		/// </summary>
		private static string MakeWellKnownText(byte[] bytes)
		{
			if (bytes == null) throw new ArgumentNullException("bytes");

			var buffer = new SqlBytes(bytes);
			var geometry = SqlGeometry.STGeomFromWKB(buffer, 0);
			return geometry.ToString();
		}

		/// <summary>
		/// Only shapes with a value and bounds count. Their bounds are unioned, and the union is
		/// then clipped to the original rectangle when one is given. With no counted shapes, or an
		/// empty union, the original comes back unchanged. With an empty original, the whole union
		/// is returned.
		/// </summary>
		private static GeometryRect CalculateZoomToData(IEnumerable<GeometryLayer> layers, GeometryRect original)
		{
			if (layers == null) throw new ArgumentNullException("layers");
			var parts = layers
				.SelectMany(layer => layer.GeometryShapes, (layer, shape) => new { layer, shape })
				.Where(a => a.shape.Value.HasValue && a.shape.Bounds != null)
				.Select(a => a.shape.Bounds).ToList();
			if (!parts.Any())
			{
				return original;
			}

			// The parallel aggregation combines bounds in no fixed order, which suits union
			// because its result does not depend on order.
			var accumulate = parts.AsParallel().Aggregate((acc, item) => acc.Union(item));
			if (accumulate.IsNullOrEmpty())
			{
				return original;
			}
			if (original.IsNullOrEmpty())
			{
				return accumulate;
			}

			var intersect = accumulate.IntersectWith(original);
			return intersect.Or(original);
		}

		#endregion Static methods

		#region Helper class

		/// <summary>
		/// Immutable result of a shape read. Null layers become a shared empty collection, and a
		/// null rectangle becomes an empty GeometryRect.
		/// </summary>
		[DebuggerDisplay("Layers: {Layers.Count}, Scale={Scale}, Rect: {Rectangle}")]
		private sealed class LayerResult
		{
			public LayerResult(IList<GeometryLayer> layers, GeometryRect rect, int scale)
			{
				Layers = layers != null ? new ReadOnlyCollection<GeometryLayer>(layers) : EmptyLayers;
				Rectangle = rect ?? new GeometryRect();
				Scale = scale;
			}

			public ReadOnlyCollection<GeometryLayer> Layers { get; private set; }

			public GeometryRect Rectangle { get; private set; }

			public int Scale { get; private set; }

			private static readonly ReadOnlyCollection<GeometryLayer> EmptyLayers = new ReadOnlyCollection<GeometryLayer>(new GeometryLayer[0]);
		}

		#endregion Helper class
	}
}
