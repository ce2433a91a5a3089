/*
 * Describes Microsoft Analysis Services as a database type, reachable only through the OLAP
 * provider, with its display name, type tag and the OLAP schema reader; other behaviour is
 * inherited.
 */
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings
{
    /// <summary>
    /// Microsoft Analysis Services cubes through ADOMD.NET.
    /// </summary>
    internal class OLAPConnectionSettings : BaseSqlConnectionSettings
    {
        public OLAPConnectionSettings()
        {
            // Unlike most settings classes, this one creates the provider here rather than taking
            // it from a DBProvider member; it is the only provider registered.
            _supportedproviderNames.Add(new OLAPProvider());
        }

        public override string Name
        {
            get { return "Analysis Services"; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.OLAP; }
        }

        public override IDataBaseSchema GetDataBaseSchema()
        {
            return new OlapSchema();
        }
    }
}
