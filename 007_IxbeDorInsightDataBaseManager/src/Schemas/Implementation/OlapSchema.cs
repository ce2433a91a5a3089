/*
 * Fills in the two OlapSchemaBase hooks: a cube's name is taken straight from CubeDef.Name, and
 * the key set comes from GetKeyLevels on the given ADOMD connection.
 */
using System.Collections.Generic;

using IxbeDor.Insight.DBCore;

using log4net;

using Microsoft.AnalysisServices.AdomdClient;

namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation
{
    /// <summary>
    /// Schema for OLAP databases.
    /// </summary>
    public class OlapSchema : OlapSchemaBase
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(OlapSchema));

        protected override string GetCubeName(CubeDef cube)
        {
            return cube.Name;
        }

        protected override HashSet<string> GetKey(AdomdConnection connection)
        {
            return GetKeyLevels(connection);
        }
    }
}
