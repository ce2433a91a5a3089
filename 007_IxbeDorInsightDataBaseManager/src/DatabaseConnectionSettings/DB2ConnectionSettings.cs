/*
 * Defines the DB2 database type: its lookup name, its type value, its schema reader and four
 * providers. A connection's provider name is matched against these providers by short name. The
 * AS400 type derives from it and inherits this provider list.
 */
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings
{
    /// <summary>
    /// IBM DB2 through ODBC, OLE DB, a DSN or the DB2 .NET provider.
    /// </summary>
    internal class DB2ConnectionSettings : BaseSqlConnectionSettings
    {
        /// <summary>
        /// GetProvider checks these in this order, and the first whose ShortName matches, ignoring
        /// case, wins.
        /// </summary>
        public DB2ConnectionSettings()
        {
            _supportedproviderNames.Add(DBProvider.DB2ODBCProvider);
            _supportedproviderNames.Add(DBProvider.DB2OLEDBProvider);
            _supportedproviderNames.Add(DBProvider.DB2DSNProvider);
            _supportedproviderNames.Add(DBProvider.DB2NetProviderInfo);
        }

        public override string Name
        {
            get { return "IBM DB2"; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.DB2; }
        }

        public override IDataBaseSchema GetDataBaseSchema()
        {
            return new DB2Schema();
        }
    }
}
