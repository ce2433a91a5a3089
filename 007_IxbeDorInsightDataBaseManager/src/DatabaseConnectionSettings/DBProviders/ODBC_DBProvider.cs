/*
 * Provides the general ODBC provider and the base class for the driver-specific ODBC providers. It
 * creates OdbcConnection objects, maps a numeric type index to a column type name, and rewrites
 * the Database entry of a connection string. Its own template and builder are empty, so each
 * subclass supplies the driver, the slots and the placeholder order. Connection creation and
 * database switching are shared by all of them unless a subclass overrides them.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;

using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    public class ODBC_DBProvider:DBProvider
    {
        #region Properties

        public override string ShortName 
        { 
            get 
            {
                return "odbc";
            } 
        }
        
        public override string VisualRepresentation
        {
            get
            {
                return "Odbc Provider";
            }
        }

        public override string ConnectionStringTemplate
        {
            get
            {
                return string.Empty;
            }
        }

        #endregion

        #region Constructors

        #endregion

        #region Methods
        
        public override IDbConnection GetConnection(ConnectionInformation info)
        {
            // The connection is created without a connection string. Its setup from info is left
            // to the inherited InitConnection.
            OdbcConnection connection = new OdbcConnection();
            InitConnection(connection, info);
            return connection;
        }

        public override string GetColumnTypeName(int typeIndex)
        {
            // Maps a type index to a type name, for example 22 gives varchar and 13 gives
            // nvarchar. Any index not listed, such as 0 or 16, falls back to varchar.
            switch (typeIndex)
            {
                case 22:
                    return "varchar";
                case 11:
                    return "nchar";
                case 13:
                    return "nvarchar";
                case 1:
                    return "bigint";
                case 2:
                    return "binary";
                case 3:
                    return "bit";
                case 4:
                    return "char";
                case 5:
                    return "datetime";
                case 6:
                    return "decimal";
                case 8:
                    return "float";
                case 9:
                    return "image";
                case 14:
                    return "real";
                case 21:
                    return "VarBinary";
                case 20:
                    return "tinyint";
                case 18:
                    return "text";
                case 12:
                    return "ntext";
                case 17:
                    return "smallint";
                case 10:
                    return "int";
                case 7:
                    return "numeric";
                case 15:
                    return "uniqueidentifier";
                default:
                    return "varchar";
            }
        }

        public override string CreateConnectionString(ConnectionInformation information, string newDbName)
        {
            // The builder parses the existing string, so only the Database key changes. With
            // Database=a and newDbName b, the result holds Database=b and keeps every other key.
            var strBuilder = new OdbcConnectionStringBuilder(information.ConnectionString);
            strBuilder["Database"] = newDbName;
            return strBuilder.ToString();
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // The base provider has no fixed driver, so it returns an empty template and adds
            // nothing to arguments.
            return string.Empty;
        }
        #endregion
    }
}
