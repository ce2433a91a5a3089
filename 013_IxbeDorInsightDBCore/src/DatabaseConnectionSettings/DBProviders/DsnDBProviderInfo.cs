/*
 * Connects through a named ODBC data source whose name is kept under the Host key. Parsing maps
 * the dsn and uid keys back into the settings. Building adds a UID clause only when a user is set,
 * and the editor relabels the host field as DSN and hides the database field. A fixed switch turns
 * numeric type indexes into SQL type names. Several data-source providers derive from this class
 * unchanged or with small overrides.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    public class DsnDBProviderInfo : DBProviderInfo
    {
        public override string ConnectionStringTemplate
			=> "DSN=;PWD=;";

		public override string ShortName
			=> "DSN";

		public override string VisualRepresentation
			=> "DSN Provider";

		/// <summary>
		/// Looks up a type name by exact index. 5 and 23 both give datetime, and any index not
		/// listed, such as 0, 16 or a negative value, falls back to varchar.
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
				case 5:
                case 23:             //datetime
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


        public override Dictionary<string, string> ParseConnectionstring(Dictionary<string, string> parameters)
        {
            // Starts from the base result and then overwrites Host and Database only when dsn or
            // uid is present. When they are present, those two keys win over whatever the base
            // set.
            Dictionary<string, string> res = base.ParseConnectionstring(parameters);
            if (parameters.ContainsKey("dsn"))
            {
                res["Host"] = parameters["dsn"];
            }
			if (parameters.ContainsKey("uid"))
			{
				res["Database"] = parameters["uid"];
			}
			return res;

		}

		public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // The format depends on whether User is non-empty. With no user, the password is {1};
            // with a user, the user takes {1} and the password moves to {2}. Either way the
            // password is appended last.
            arguments.Add(GetParameter(parameters, "Host"));
            string res = "DSN={0};PWD={1};";
            if (parameters.ContainsKey("User")&&(!string.IsNullOrEmpty(GetParameter(parameters, "User"))))
            {
                arguments.Add(GetParameter(parameters, "User"));
                res = "DSN={0};UID={1};PWD={2};";

            }
						arguments.Add(GetPasswordString(parameters, hidePassword));
            return res;

		}


		public override IConnectionStringRepresentation GetConnectionStringEditorControl()
		{
			BaseConnectionControl ctrl = new BaseConnectionControl();
			ctrl.SetHostLabel("DSN");
			ctrl.SetDatabaseNameVisible(false);
			return ctrl;
		}
	}
}
