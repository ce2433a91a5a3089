/*
 * Describes the native connector provider with short name cn. Its template and builder use server,
 * database, user and password slots in that order. Parameter names get an @ prefix, and a switch
 * maps numeric type indexes to SQL type names.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    public class MySqlDBProviderInfo : DBProviderInfo
    {
        /// <summary>
        /// The short name this provider reports, also exposed as a constant for code that needs it
        /// without an instance.
        /// </summary>
        public const string ProviderName = "cn";

		#region IDBProviderInfo Members

		public override string ShortName => ProviderName;

		public override string VisualRepresentation => "Connector/Net";

		/// <summary>
		/// Uses the same index table as the ODBC provider. Unlike the DSN table, 23 is not listed
		/// here, so 23, along with 0, 16 and 19, falls back to varchar.
		/// </summary>
		public override string GetColumnTypeName(int typeIndex)  //int32 .NET Type
		{
			switch (typeIndex)
			{
				case 22:
					return "varchar";
				case 11:                    //nchar
					return "nchar";
				case 13:
					return "nvarchar";
				case 1:
				    return "bigint";
                case 2:                     //binary
					return "binary";
				case 3:                     //bit
					return "bit";
				case 4:                     //char
					return "char";
				case 5:                     //datetime
					return "datetime";
				case 6:                     //decimal
					return "decimal";
				case 8:                     //float
					return "float";
				case 9:                     //image
					return "image";
				case 14:                    //real
					return "real";
				case 21:
					return "VarBinary";
				case 20:                    //tinyint
					return "tinyint";
  				case 18:
					return "text";
				case 12:
					return "ntext";
				case 17:                    //smallint
					return "smallint";
				case 10:                    //int
					return "int";
				case 7:
					return "numeric";
				case 15:
					return "uniqueidentifier";
				default:
					return "varchar";
			}
		}

		public override string ConnectionStringTemplate
		{
			get { return "Server=;Database=;Uid=;Pwd=;"; }
		}

		public override string GetParamString(string parameterName)
        {
            // Returns names that already start with @ unchanged; for example, name becomes @name.
            // A null name throws.
            if (parameterName.StartsWith("@"))
                return parameterName;
            return "@" + parameterName;
        }

		#endregion

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments,
                                                         bool hidePassword)
        {
            // Host, Database, User and the password are appended in that order to match {0} to
            // {3}.
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            return "Server={0};Database={1};Uid={2};Pwd={3};";
        }
    }
}
