using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.SpatialTypes;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	/// What a map request reads: the layers (shape layers, or the pin layer), the rectangle and
	/// scale shown, the selected shape filtering the map, and zoom-to-data. Compared by value, so
	/// it takes part in the readers cache key of its <see cref="ReaderParameters"/>.
	/// </summary>
	public sealed class MapSettings : IEquatable<MapSettings>
	{
		/// <summary>
		/// Rectangles compared by their corners (GeometryRect has reference equality).
		/// </summary>
		internal static readonly EqualityComparer<GeometryRect> RectComparer = Comparers.Create<GeometryRect>(
			(x, y) => ReferenceEquals(x, y) || (x != null && y != null && x.X1 == y.X1 && x.Y1 == y.Y1 && x.X2 == y.X2 && x.Y2 == y.Y2),
			item => item == null ? 0 : item.X1.GetHashCode() ^ item.Y1.GetHashCode().RotateRight(8) ^ item.X2.GetHashCode().RotateRight(16) ^ item.Y2.GetHashCode().RotateRight(24));

		static readonly EqualityComparer<GeometryPoint> PointComparer = Comparers.Create<GeometryPoint>(
			(x, y) => ReferenceEquals(x, y) || (x != null && y != null && x.X == y.X && x.Y == y.Y),
			item => item == null ? 0 : item.X.GetHashCode() ^ item.Y.GetHashCode().RotateRight(16));

		static MapSettings()
		{
			var builder = new ComparerBuilder<MapSettings>();
			builder.AddEquality(item => item.GeometryFilter, RectComparer);
			builder.AddEquality(item => item.ScaleFilter);
			builder.AddEquality(item => item.LayerFilter);
			builder.AddEquality(item => item.AllShapes);
			builder.AddEquality(item => item.ZoomToData);
			builder.AddEquality(item => item.ControlSize, PointComparer);
			builder.AddEquality(item => item.PinLayerId);
			builder.AddEqualityOrdered(item => item.Layers);
			EqualityComparer = builder.ToEqualityComparer();
		}

		/// <param name="geometryFilter">The rectangle shown; null or empty: the whole map.</param>
		/// <param name="scaleFilter">The scale (zoom level) the shapes are read for.</param>
		/// <param name="layerFilter">The selected shape filtering the map, or null.</param>
		/// <param name="filterShapes">The draw-shapes choice: true draws all shapes of the layers,
		/// false only those with data (read back as <see cref="AllShapes"/>).</param>
		/// <param name="zoomToData">Whether the rectangle is fitted to the shapes with data.</param>
		/// <param name="controlSize">Size of the map control, for zoom-to-data.</param>
		/// <param name="pinLayerId">The pin layer read (pin requests), else null.</param>
		/// <param name="layers">The shape layers read; null: none.</param>
		public MapSettings(GeometryRect geometryFilter, int scaleFilter, GeoLayerFilter layerFilter = null, bool filterShapes = false,
			bool zoomToData = false, GeometryPoint controlSize = null, Guid? pinLayerId = null, Guid[] layers = null)
		{
			GeometryFilter = geometryFilter;
			ScaleFilter = scaleFilter;
			LayerFilter = layerFilter;
			AllShapes = filterShapes;
			ZoomToData = zoomToData;
			ControlSize = controlSize;
			PinLayerId = pinLayerId;
			Layers = layers ?? new Guid[0];
		}

		static EqualityComparer<MapSettings> EqualityComparer { get; }

		public GeometryRect GeometryFilter { get; }

		public int ScaleFilter { get; }

		public GeoLayerFilter LayerFilter { get; }

		/// <summary>
		/// All shapes of the layers are read, not only those with data.
		/// </summary>
		public bool AllShapes { get; }

		public bool ZoomToData { get; }

		public GeometryPoint ControlSize { get; }

		public Guid? PinLayerId { get; }

		public Guid[] Layers { get; }

		public override bool Equals(object obj) => Equals(obj as MapSettings);

		public override int GetHashCode() => EqualityComparer.GetHashCode(this);

		public bool Equals(MapSettings other) => EqualityComparer.Equals(this, other);
	}
}
