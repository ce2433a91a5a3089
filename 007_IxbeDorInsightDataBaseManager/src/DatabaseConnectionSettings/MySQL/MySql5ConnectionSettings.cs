/*
 * Describes MySQL 5 connections by building on the MySQL settings. It reports the MySql5 type and
 * a name taken from a public constant, and returns a MySQL 5 specific schema.
 */
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.MySQL
{
    internal class MySql5ConnectionSettings : MySqlConnectionSettings
    {
        /// <summary>
        /// Name returns this constant, so code that reads SchemaName gets the same text as the Name
        /// property.
        /// </summary>
        public const string SchemaName = "MySql 5";
        public override IDataBaseSchema GetDataBaseSchema()
        {
            // The MySQL 4 settings return a default schema, but this class returns its own
            // MySql5Schema.
            return new MySql5Schema();
        }

        public override string Name { get { return SchemaName; } }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.MySql5; }
        }
    }
}
