/*
 * Names the supported database server types and the provider kinds a connection can use.
 */
namespace Ixbedor.Insight.InstallManager.Model
{
    public class SQLTypeEnum
    {
        public enum SQLServerTypes
        {
            MSSQL,
            MySQL,
            Oracle
        }

        public enum SQLProviderTypes
        {
            Odp,
            Dsn,
            Odbc,
            OleDb,
            sql,
            cn
        }
    }
}
