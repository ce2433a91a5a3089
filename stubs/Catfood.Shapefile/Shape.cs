// Stand-in for Catfood.Shapefile.Shape: one shapefile record with its attribute ("metadata") values, its shape
// type, bounding box, point (point records) and parts (rings of polygons, lines of polylines).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;

namespace Catfood.Shapefile
{
    public class Shape
    {
        private readonly IFeature _feature;

        internal Shape(int recordNumber, IFeature feature)
        {
            RecordNumber = recordNumber;
            _feature = feature;
        }

        public ShapeType Type
        {
            get
            {
                var geometry = _feature.Geometry;
                if (geometry == null || geometry.IsEmpty)
                    return ShapeType.Null;
                if (geometry is Point)
                    return ShapeType.Point;
                if (geometry is MultiPoint)
                    return ShapeType.MultiPoint;
                return geometry.Dimension == Dimension.Surface ? ShapeType.Polygon : ShapeType.PolyLine;
            }
        }

        public RectangleD BoundingBox
        {
            get
            {
                var envelope = _feature.Geometry.EnvelopeInternal;
                return new RectangleD(envelope.MinX, envelope.MaxY, envelope.MaxX, envelope.MinY);
            }
        }

        /// <summary>
        /// The point of a point record (the first point of any other record).
        /// </summary>
        public PointD Point
        {
            get
            {
                var coordinate = _feature.Geometry.Coordinate;
                return new PointD(coordinate.X, coordinate.Y);
            }
        }

        /// <summary>
        /// The record's parts as stored: each ring of a polygon (outer rings and holes), each line of a polyline.
        /// </summary>
        public List<PointD[]> Parts
        {
            get
            {
                var parts = new List<PointD[]>();
                var geometry = _feature.Geometry;
                for (int i = 0; i < geometry.NumGeometries; i++)
                {
                    var part = geometry.GetGeometryN(i);
                    var polygon = part as Polygon;
                    IEnumerable<Geometry> lines = polygon != null
                        ? new Geometry[] { polygon.ExteriorRing }.Concat(polygon.InteriorRings)
                        : new[] { part };
                    parts.AddRange(lines.Select(line => line.Coordinates.Select(c => new PointD(c.X, c.Y)).ToArray()));
                }
                return parts;
            }
        }

        /// <summary>
        /// 1-based, as in the .shp file.
        /// </summary>
        public int RecordNumber { get; }

        public string[] GetMetadataNames()
        {
            return _feature.Attributes == null ? new string[0] : _feature.Attributes.GetNames();
        }

        /// <summary>
        /// The attribute's value as text, or null if the record has no such attribute.
        /// </summary>
        public string GetMetadata(string name)
        {
            if (_feature.Attributes == null || !_feature.Attributes.Exists(name))
            {
                return null;
            }
            return Convert.ToString(_feature.Attributes[name], CultureInfo.InvariantCulture);
        }
    }
}
