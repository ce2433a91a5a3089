/*
 * Settings for any database that has no dedicated type. It keeps the MsSQL settings behaviour but
 * swaps in generic ODBC, OLE DB and DSN providers, the plain default schema reader, and the
 * Unknown_Database type.
 */
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.MsSQL;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings
{
    class UnknownDBConnectionSettings : MsSQLConnectionSettings
    {
        public UnknownDBConnectionSettings()
        {
            // The MsSQL base constructor has already filled this list, so without Clear its
            // providers would still be offered here.
            _supportedproviderNames.Clear();
            _supportedproviderNames.Add(DBProvider.ODBCProvider);
            _supportedproviderNames.Add(DBProvider.OleDBProvider);
            _supportedproviderNames.Add(DBProvider.DSNProvider);
        }

        public override string Name
        {
            get
            {
                return ConnectionManager.OtherDatabase;
            }
        }
        public override IDataBaseSchema GetDataBaseSchema()
        {
            // This is the unmodified default schema, without the single-schema or table-type
            // filtering that UniverseSchema adds.
            return new DefaultDataBaseSchema();
        }

        public override EDatabaseType DatabaseType
        {
            get
            {
                return EDatabaseType.Unknown_Database;
            }
        }

    }
}
