/*
 * Turns a shapefile for a geo layer into a sequence of rows, each one a dictionary from name to
 * value.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public interface IShapefileHelper
    {
        IEnumerable<Dictionary<string, object>> ProcessShapefile(GeoDataDefinition geoData, GeoLayer layer, List<LayerDependency> LayerDependencies, IFilePathSettings settings);
    }
}
