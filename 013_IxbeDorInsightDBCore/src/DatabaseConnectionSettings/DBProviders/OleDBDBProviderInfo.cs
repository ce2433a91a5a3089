/*
 * Base for the OLE DB providers. It sets the short name oledb and maps OLE DB type codes to SQL
 * type names. Its template and builder return empty text, so each subclass supplies its own.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    public class OleDBDBProviderInfo : DBProviderInfo
    {
        public override string ShortName => "oledb";

		public override string VisualRepresentation => "OleDb Provider";

		/// <summary>
		/// 133 and 135 both give datetime. 139 (number), 6 (money) and 12 (sql_variant) map to
		/// names the ODBC table lacks.
		/// </summary>
		public override string GetColumnTypeName(int typeIndex)
		{
			// Codes are matched exactly; a negative or unlisted code, such as 7, returns varchar.
			switch (typeIndex)
			{
				case 200:                   //DBTYPE_VARCHAR
					return "varchar";
				case 139:                   //number
					return "number";
				case 130:                   //DBTYPE_WSTR|DBTYPE_STR
					return "nchar";
				case 202:                   //DBTYPE_WCHAR
					return "nvarchar";
				case 20:                    //DBTYPE_I8
					return "bigint";
				case 128:                   //DBTYPE_BYTES
					return "binary";
				case 11:                    //DBTYPE_BOOL
					return "bit";
				case 129:                   //DBTYPE_STR
					return "char";
				case 133:
				case 135:                  //DBTYPE_DATE|DBTYPE_DATE8
					return "datetime";
				case 131:                   //DBTYPE_NUMERIC
					return "decimal";
				case 5:                     //DBTYPE_FLOAT8
					return "float";
				case 205:                   //DBTYPE_QBYTES
					return "image";
				case 6:                     //DBTYPE_CURRENCY
					return "money";
				case 4:                     //DBTYPE_FLOAT4
					return "real";
				case 204:
					return "VarBinary";
				case 17:                    //DBTYPE_UI1
					return "tinyint";
				case 201:                   //DBTYPE_QSTR
					return "text";
				case 203:                   //DBTYPE_QWCHAR
					return "ntext";
				case 2:                     //DBTYPE_I2
					return "smallint";
				case 3:                     //DBTYPE_I4
					return "int";
				case 12:                    //DBTYPE_VARIANT
					return "sql_variant";
				case 72:                    //DBTYPE_GUID
				   return "uniqueidentifier";
				default:
					return "varchar";

			}

		}
        public override string ConnectionStringTemplate
        {
            get { return ""; }
        }

        /// <summary>
        /// Adds nothing to arguments and returns empty text, and subclasses replace this with their
        /// own format.
        /// </summary>
        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments,
                                                         bool hidePassword)
        {
            return "";
        }
    }
}
