// Stand-in for Microsoft.SqlServer.Types.SqlGeometry (SQL Server's planar spatial type; the real package throws
// PlatformNotSupportedException on Linux). Only the members the tree calls: parsing well-known text (WKT) or
// binary (WKB) and writing them back, done by NetTopologySuite.
using System;
using System.Data.SqlTypes;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace Microsoft.SqlServer.Types
{
    public sealed class SqlGeometry
    {
        private readonly Geometry _geometry;

        private SqlGeometry(Geometry geometry, int srid)
        {
            _geometry = geometry;
            _geometry.SRID = srid;
        }

        /// <summary>
        /// Geometry from its well-known text, SRID 0 (as SQL Server's Parse).
        /// </summary>
        public static SqlGeometry Parse(SqlString s)
        {
            return FromText(s.Value, 0);
        }

        public static SqlGeometry STGeomFromText(SqlChars geometryTaggedText, int srid)
        {
            return FromText(new string(geometryTaggedText.Value), srid);
        }

        public static SqlGeometry STGeomFromWKB(SqlBytes wkbGeometry, int srid)
        {
            return new SqlGeometry(new WKBReader().Read(wkbGeometry.Value), srid);
        }

        /// <summary>
        /// Well-known binary of the geometry (little-endian, x and y only).
        /// </summary>
        public SqlBytes STAsBinary()
        {
            return new SqlBytes(new WKBWriter(ByteOrder.LittleEndian).Write(_geometry));
        }

        /// <summary>
        /// Well-known text of the geometry.
        /// </summary>
        public override string ToString()
        {
            return new WKTWriter().Write(_geometry);
        }

        private static SqlGeometry FromText(string text, int srid)
        {
            if (text == null) throw new ArgumentNullException("text");

            return new SqlGeometry(new WKTReader().Read(text), srid);
        }
    }
}
