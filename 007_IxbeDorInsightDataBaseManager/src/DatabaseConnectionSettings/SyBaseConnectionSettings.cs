/*
 * Describes SyBase as a database type, reachable through the generic ODBC provider or a DSN, with
 * its display name, type tag and the SyBase schema reader; other behaviour is inherited.
 */
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings
{
    /// <summary>
    /// SyBase through ODBC or a DSN.
    /// </summary>
    internal class SyBaseConnectionSettings : BaseSqlConnectionSettings
    {
        public SyBaseConnectionSettings()
        {
            _supportedproviderNames.Add(DBProvider.ODBCProvider);
            _supportedproviderNames.Add(DBProvider.DSNProvider);
        }

        public override string Name
        {
            get { return "SyBase"; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.SyBase; }
        }

        public override IDataBaseSchema GetDataBaseSchema()
        {
            // Each call returns a new SyBaseSchema.
            return new SyBaseSchema();
        }
    }
}
