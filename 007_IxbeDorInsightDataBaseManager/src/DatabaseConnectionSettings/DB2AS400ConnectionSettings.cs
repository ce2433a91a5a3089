/*
 * Reuses every DB2 setting, including the four providers added by the inherited constructor. It
 * replaces only the name used as a lookup key, the type value and the schema reader.
 */
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings
{
    /// <summary>
    /// IBM DB2 on AS400: the DB2 providers with the AS400 catalog.
    /// </summary>
    internal class DB2AS400ConnectionSettings : DB2ConnectionSettings
    {
        public override string Name
        {
            get { return "IBM DB2 on AS400"; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.DB2AS400; }
        }

        /// <summary>
        /// A new schema object is made on every call.
        /// </summary>
        public override IDataBaseSchema GetDataBaseSchema()
        {
            return new DB2AS400Schema();
        }
    }
}
