/*
 * Turns the shapes of one uploaded shapefile into table rows for a geo layer. ProcessShapefile
 * opens the file through LoadShapefile and skips null shapes. For every other shape it fills one
 * row with code, name, mapped dependency values and bounding-box columns, and for non-point shapes
 * adds the geometry written three ways. Polygon parts are first grouped into polygons with holes
 * by ring orientation. That grouping feeds the WKB, KML and WKT writers alike, so all three forms
 * describe the same shapes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Catfood.Shapefile;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.FileStorage;

namespace IxbeDor.Insight.DataService.Code
{
    /// <summary>
    /// Reads uploaded shapefiles (GeoShape folder of the project) into rows of a geo layer's table.
    /// </summary>
    public class ShapefileHelper : IShapefileHelper
    {
        /// <summary>
        /// Opens the shapefile of that name in the project's GeoShape folder.
        /// </summary>
        public static Shapefile LoadShapefile(string fileName, IFilePathSettings settings)
        {
            // The returned Shapefile is open, and the caller must dispose it, as ProcessShapefile
            // does with its using block.
            string path = new FileStorageManager(settings, EStorageContainerType.GeoShape).GetPathForConnectionString(fileName);
            return new Shapefile(path);
        }

        /// <summary>
        /// One row per shape, keyed by the layer's column names: code and name from the upload's
        /// fields, the columns the layer depends on from the upload's mapping, centre, bounds and
        /// the geometry as zipped WKB, KML fragment and WKT.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> ProcessShapefile(GeoDataDefinition geoData, GeoLayer layer, List<LayerDependency> LayerDependencies, IFilePathSettings settings)
        {
            // Rows are gathered into a list inside the using block, so the caller gets them after
            // the file has been closed.
            var rows = new List<Dictionary<string, object>>();
            using (Shapefile shapefile = LoadShapefile(geoData.FilePath, settings))
            {
                foreach (Shape shape in shapefile)
                {
                    if (shape.Type == ShapeType.Null)
                        continue;

                    // Keys are case-insensitive, so layer fields that differ only in case share
                    // one entry, and the later value wins.
                    var row = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                    Set(row, layer.CodeField, shape.GetMetadata(geoData.CodeField));
                    Set(row, layer.NameField, shape.GetMetadata(geoData.NameField));

                    // A mapped value is either fixed or the name of the shapefile field holding it.
                    foreach (LayerDependency dependency in LayerDependencies.Where(d => d.LayerId == layer.Id))
                    {
                        // When no mapping exists for the dependency's parent layer, the column is
                        // left out of the row rather than set to null.
                        CustomGeoShapeMapping mapping = geoData.Mapping == null ? null : geoData.Mapping.FirstOrDefault(m => m.LayerId == dependency.ParentLayerId);
                        if (mapping != null)
                            Set(row, dependency.FieldName, mapping.UseFixed ? mapping.Value : shape.GetMetadata(mapping.Value));
                    }

                    RectangleD box = shape.BoundingBox;
                    // The centre is the middle of the bounding box: Left 2 and Right 6 give X 4.
                    // Y1 takes Bottom and Y2 takes Top.
                    Set(row, layer.XField, (box.Left + box.Right) / 2);
                    Set(row, layer.YField, (box.Top + box.Bottom) / 2);
                    Set(row, layer.X1Field, box.Left);
                    Set(row, layer.Y1Field, box.Bottom);
                    Set(row, layer.X2Field, box.Right);
                    Set(row, layer.Y2Field, box.Top);

                    // Points and multipoints get no geometry columns. Every other shape type that
                    // is not a polygon is written as lines built from its parts.
                    if (shape.Type != ShapeType.Point && shape.Type != ShapeType.MultiPoint)
                    {
                        List<List<PointD[]>> polygons = shape.Type == ShapeType.Polygon ? GroupRings(shape.Parts) : null;
                        Set(row, layer.GeomField, Zip(polygons != null ? PolygonWkb(polygons) : LineWkb(shape.Parts)));
                        Set(row, layer.Geom2Field, polygons != null ? PolygonKml(polygons) : LineKml(shape.Parts));
                        Set(row, layer.Geom3Field, polygons != null ? PolygonWkt(polygons) : LineWkt(shape.Parts));
                        // Geom1Field (runtime XML) and ScaleField are left empty: no caller tells their content.
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        private static void Set(Dictionary<string, object> row, string column, object value)
        {
            // Columns with a null or empty name are skipped, so an unconfigured layer field adds
            // no key.
            if (!string.IsNullOrEmpty(column))
                row[column] = value;
        }

        /// <summary>
        /// Shapefile polygons: each clockwise ring starts a polygon, the counter-clockwise rings after it are its holes.
        /// </summary>
        private static List<List<PointD[]>> GroupRings(List<PointD[]> rings)
        {
            var polygons = new List<List<PointD[]>>();
            foreach (PointD[] ring in rings)
            {
                // The first ring always opens a polygon, even when it is counter-clockwise, and a
                // ring with zero area joins the current polygon. Rings A (clockwise), B
                // (counter-clockwise) and C (clockwise) give [[A, B], [C]].
                if (polygons.Count == 0 || SignedArea(ring) < 0)
                    polygons.Add(new List<PointD[]>());
                polygons[polygons.Count - 1].Add(ring);
            }
            return polygons;
        }

        private static double SignedArea(PointD[] ring)
        {
            // Shoelace sum over consecutive points. Shapefile rings repeat their first point at
            // the end, so the last pair closes the ring. The clockwise square
            // (0,0),(0,1),(1,1),(1,0),(0,0) sums 0 - 1 - 1 + 0 = -2, giving an area of -1.
            double area = 0;
            for (int i = 0; i + 1 < ring.Length; i++)
                area += ring[i].X * ring[i + 1].Y - ring[i + 1].X * ring[i].Y;
            return area / 2;
        }

        private static byte[] Zip(byte[] data)
        {
            using (var stream = new MemoryStream())
            {
                // The gzip stream is disposed before ToArray so that its trailer is written.
                // ToArray still works on the closed MemoryStream.
                using (var gzip = new GZipStream(stream, CompressionMode.Compress))
                    gzip.Write(data, 0, data.Length);
                return stream.ToArray();
            }
        }

        private static byte[] PolygonWkb(List<List<PointD[]>> polygons)
        {
            return Wkb(writer =>
            {
                // WKB type 6 is MultiPolygon and type 3 is Polygon, whose count is its number of
                // rings. Each ring then writes its own point count.
                WkbHeader(writer, 6, polygons.Count);
                foreach (List<PointD[]> polygon in polygons)
                {
                    WkbHeader(writer, 3, polygon.Count);
                    polygon.ForEach(ring => WkbPoints(writer, ring));
                }
            });
        }

        private static byte[] LineWkb(List<PointD[]> lines)
        {
            return Wkb(writer =>
            {
                // Type 5 is MultiLineString. Each LineString gets its byte order and type 2
                // written inline, because its count is the point count that WkbPoints writes.
                WkbHeader(writer, 5, lines.Count);
                foreach (PointD[] line in lines)
                {
                    writer.Write((byte)1);
                    writer.Write(2);
                    WkbPoints(writer, line);
                }
            });
        }

        private static byte[] Wkb(Action<BinaryWriter> write)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                    write(writer);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Every WKB geometry starts with a byte-order byte and a 32-bit type. BinaryWriter writes
        /// ints and doubles little-endian, which matches the flag of 1.
        /// </summary>
        private static void WkbHeader(BinaryWriter writer, int type, int count)
        {
            writer.Write((byte)1); // little endian
            writer.Write(type);
            writer.Write(count);
        }

        private static void WkbPoints(BinaryWriter writer, PointD[] points)
        {
            writer.Write(points.Length);
            foreach (PointD point in points)
            {
                writer.Write(point.X);
                writer.Write(point.Y);
            }
        }

        private static string PolygonWkt(List<List<PointD[]>> polygons)
        {
            return "MULTIPOLYGON (" + string.Join(", ", polygons.Select(polygon => "(" + string.Join(", ", polygon.Select(WktPoints)) + ")")) + ")";
        }

        private static string LineWkt(List<PointD[]> lines)
        {
            return "MULTILINESTRING (" + string.Join(", ", lines.Select(WktPoints)) + ")";
        }

        private static string WktPoints(PointD[] points)
        {
            return "(" + string.Join(", ", points.Select(p => Format(p.X) + " " + Format(p.Y))) + ")";
        }

        private static string PolygonKml(List<List<PointD[]>> polygons)
        {
            var kml = new StringBuilder("<MultiGeometry>");
            foreach (List<PointD[]> polygon in polygons)
            {
                // The first ring of a group is its outer boundary and the rest are holes, matching
                // the grouping done by GroupRings.
                kml.Append("<Polygon><outerBoundaryIs>").Append(KmlRing(polygon[0])).Append("</outerBoundaryIs>");
                foreach (PointD[] hole in polygon.Skip(1))
                    kml.Append("<innerBoundaryIs>").Append(KmlRing(hole)).Append("</innerBoundaryIs>");
                kml.Append("</Polygon>");
            }
            return kml.Append("</MultiGeometry>").ToString();
        }

        private static string LineKml(List<PointD[]> lines)
        {
            return "<MultiGeometry>" + string.Concat(lines.Select(line => "<LineString>" + KmlCoordinates(line) + "</LineString>")) + "</MultiGeometry>";
        }

        private static string KmlRing(PointD[] ring)
        {
            return "<LinearRing>" + KmlCoordinates(ring) + "</LinearRing>";
        }

        private static string KmlCoordinates(PointD[] points)
        {
            // KML coordinates are x,y tuples separated by spaces, while WKT separates points with
            // commas and puts a space between x and y.
            return "<coordinates>" + string.Join(" ", points.Select(p => Format(p.X) + "," + Format(p.Y))) + "</coordinates>";
        }

        private static string Format(double value)
        {
            // The "R" format with the invariant culture writes a period as the decimal separator
            // on any server and keeps the digits needed to read the value back.
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
