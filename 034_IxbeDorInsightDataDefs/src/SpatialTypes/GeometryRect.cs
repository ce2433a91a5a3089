using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.SpatialTypes
{
    /// <summary>
    /// A rectangle of the map plane given by two corners (X1, Y1) and (X2, Y2) in any order.
    /// </summary>
    [DataContract]
    [Serializable]
    public class GeometryRect
    {
        public GeometryRect()
        {
        }

        public GeometryRect(double x1, double y1, double x2, double y2)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }

        [DataMember]
        public double X1 { get; set; }

        [DataMember]
        public double Y1 { get; set; }

        [DataMember]
        public double X2 { get; set; }

        [DataMember]
        public double Y2 { get; set; }

        /// <summary>
        /// True when the rectangle covers no area.
        /// </summary>
        public bool IsEmpty => X1 == X2 || Y1 == Y2;

        /// <summary>
        /// Returns the same rectangle with (X1, Y1) the minimum and (X2, Y2) the maximum corner.
        /// </summary>
        public GeometryRect Normilize()
        {
            return new GeometryRect(Math.Min(X1, X2), Math.Min(Y1, Y2), Math.Max(X1, X2), Math.Max(Y1, Y2));
        }

        /// <summary>
        /// The smallest rectangle holding both rectangles; a null other gives this one normalized.
        /// </summary>
        public GeometryRect Union(GeometryRect other)
        {
            var a = Normilize();
            if (other == null)
            {
                return a;
            }
            var b = other.Normilize();
            return new GeometryRect(Math.Min(a.X1, b.X1), Math.Min(a.Y1, b.Y1), Math.Max(a.X2, b.X2), Math.Max(a.Y2, b.Y2));
        }

        /// <summary>
        /// The common part of both rectangles, or null when they do not overlap.
        /// </summary>
        public GeometryRect IntersectWith(GeometryRect other)
        {
            if (other == null)
            {
                return null;
            }
            var a = Normilize();
            var b = other.Normilize();
            var result = new GeometryRect(Math.Max(a.X1, b.X1), Math.Max(a.Y1, b.Y1), Math.Min(a.X2, b.X2), Math.Min(a.Y2, b.Y2));
            return result.X1 > result.X2 || result.Y1 > result.Y2 ? null : result;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}) - ({2}, {3})", X1, Y1, X2, Y2);
        }
    }
}
