using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.SpatialTypes
{
    /// <summary>
    /// A point of the map plane: X is the longitude (or a width), Y the latitude (or a height).
    /// </summary>
    [DataContract]
    [Serializable]
    public class GeometryPoint
    {
        public GeometryPoint()
        {
        }

        public GeometryPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        [DataMember]
        public double X { get; set; }

        [DataMember]
        public double Y { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", X, Y);
        }
    }
}
