// Stand-in for Catfood.Shapefile.Shape: one shapefile record with its attribute ("metadata") values.
using System;
using System.Globalization;
using NetTopologySuite.Features;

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
