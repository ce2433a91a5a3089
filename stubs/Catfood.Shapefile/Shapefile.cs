// Stand-in for Catfood.Shapefile.Shapefile: the shapes (records) of an Esri shapefile (.shp with its .dbf).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Catfood.Shapefile
{
    public class Shapefile : IEnumerable<Shape>, IDisposable
    {
        private readonly List<Shape> _shapes;

        /// <summary>
        /// Reads every record of the shapefile at path (the .shp file; the .dbf beside it holds the attributes).
        /// </summary>
        public Shapefile(string path)
        {
            var features = NetTopologySuite.IO.Esri.Shapefile.ReadAllFeatures(path);
            _shapes = features.Select((feature, index) => new Shape(index + 1, feature)).ToList();
        }

        public int Count
        {
            get { return _shapes.Count; }
        }

        public IEnumerator<Shape> GetEnumerator()
        {
            return _shapes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }
}
