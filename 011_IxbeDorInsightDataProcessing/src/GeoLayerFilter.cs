using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.SpatialTypes;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	/// A shape selected on a map layer that filters the map: the layer, the shape's code, its
	/// geometry (WKB) and bounds. Compared by value, as part of <see cref="MapSettings"/>.
	/// </summary>
	public sealed class GeoLayerFilter : IEquatable<GeoLayerFilter>
	{
		static GeoLayerFilter()
		{
			var builder = new ComparerBuilder<GeoLayerFilter>();
			builder.AddEquality(item => item.LayerId);
			builder.AddEquality(item => item.Code);
			builder.AddEqualityOrdered(item => item.Geometry ?? Enumerable.Empty<byte>());
			builder.AddEquality(item => item.Bounds, MapSettings.RectComparer);
			EqualityComparer = builder.ToEqualityComparer();
		}

		public GeoLayerFilter(Guid layerId, string code, byte[] geometry, GeometryRect bounds)
		{
			LayerId = layerId;
			Code = code;
			Geometry = geometry;
			Bounds = bounds;
		}

		static EqualityComparer<GeoLayerFilter> EqualityComparer { get; }

		public Guid LayerId { get; }

		public string Code { get; }

		public byte[] Geometry { get; }

		public GeometryRect Bounds { get; }

		public override bool Equals(object obj) => Equals(obj as GeoLayerFilter);

		public override int GetHashCode() => EqualityComparer.GetHashCode(this);

		public bool Equals(GeoLayerFilter other) => EqualityComparer.Equals(this, other);
	}
}
