/*
 * Describes MySQL 4 connections by building on the MySQL settings. It reports the MySql4 type and
 * the name "MySql 4", and returns a default schema.
 */
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.MySQL
{
    /// <summary>
    /// The Obsolete attribute has no message or error flag, so using this class gives compiler
    /// warnings, not errors.
    /// </summary>
    [System.Obsolete]internal class MySql4ConnectionSettings : MySqlConnectionSettings
    {

        public override IDataBaseSchema GetDataBaseSchema()
        {
            return new DefaultDataBaseSchema();
        }

        public override string Name
        {
            get { return "MySql 4"; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.MySql4; }
        }
    }
}
