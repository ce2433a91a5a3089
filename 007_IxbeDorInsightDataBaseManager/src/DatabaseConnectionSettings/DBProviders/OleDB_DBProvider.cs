/*
 * Provides the general OLE DB provider. It creates OleDbConnection objects, maps numeric type
 * codes to column type names, and switches databases by rewriting Initial Catalog. Its template is
 * empty and its builder adds no arguments, so it supplies no driver-specific slots of its own.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    public class OleDB_DBProvider:DBProvider
    {
        #region Properties

        public override string ShortName 
        { 
            get 
            {
                return "oledb";
            } 
        }
        
        public override string VisualRepresentation
        {
            get
            {
                return "OleDb Provider";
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
            // The connection string is passed to the constructor, and then the inherited
            // InitConnection runs with info.
            OleDbConnection connection = new OleDbConnection(info.ConnectionString);
            InitConnection(connection, info);
            return connection;
        }

        public override string GetColumnTypeName(int typeIndex)
        {
            // Several codes share a name, as 135 and 133 both give datetime. A code not listed,
            // such as 7, falls back to varchar.
            switch (typeIndex)
            {
                case 200:
                    return "varchar";
                case 139:
                    return "number";
                case 130:
                    return "nchar";
                case 202:
                    return "nvarchar";
                case 20:
                    return "bigint";
                case 128:
                    return "binary";
                case 11:
                    return "bit";
                case 129:
                    return "char";
                case 135:
                case 133:
                    return "datetime";
                case 131:
                    return "decimal";
                case 5:
                    return "float";
                case 205:
                    return "image";
                case 6:
                    return "money";
                case 4:
                    return "real";
                case 204:
                    return "VarBinary";
                case 17:
                    return "tinyint";
                case 201:
                    return "text";
                case 203:
                    return "ntext";
                case 2:
                    return "smallint";
                case 3:
                    return "int";
                case 12:
                    return "sql_variant";
                case 72:
                    return "uniqueidentifier";
                default:
                    return "varchar";
            }
        }

        public override string CreateConnectionString(ConnectionInformation information, string newDbName)
        {
            // Only Initial Catalog changes. Given Initial Catalog=Sales and newDbName Archive, the
            // result names Archive and keeps the other keys.
            var strBuilder = new OleDbConnectionStringBuilder(information.ConnectionString);
            strBuilder["Initial Catalog"] = newDbName;
            return strBuilder.ToString();
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // Returns an empty template and leaves arguments untouched.
            return "";
        }
        #endregion
    }
}
