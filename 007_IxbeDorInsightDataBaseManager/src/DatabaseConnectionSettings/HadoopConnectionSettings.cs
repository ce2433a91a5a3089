/*
 * Describes Hadoop as a database type reachable only through the Hadoop DSN provider, with its own
 * display name, type tag and the Hadoop schema reader; other behaviour is inherited.
 */
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings
{
    /// <summary>
    /// Hadoop (Hive) through a DSN.
    /// </summary>
    internal class HadoopConnectionSettings : BaseSqlConnectionSettings
    {
        public HadoopConnectionSettings()
        {
            // This is the only provider registered, so a Hadoop connection offers no driver
            // choice.
            _supportedproviderNames.Add(DBProvider.HadoopDSNProvider);
        }

        public override string Name
        {
            get { return "Hadoop"; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.Hadoop; }
        }

        public override IDataBaseSchema GetDataBaseSchema()
        {
            // Each call returns a new HadoopSchema.
            return new HadoopSchema();
        }
    }
}
