/*
 * Base for the ODBC driver providers here. It sets the short name odbc and a type index table. Its
 * template and builder both return empty text, and each driver subclass shown supplies its own
 * template and argument order.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    public class ODBCDBProviderInfo : DBProviderInfo
    {

		#region IDbProviderInfo Members

		public override string ShortName => "odbc";

		public override string VisualRepresentation => "Odbc Provider";

		/// <summary>
		/// Maps an index to a type name by exact match. Unlisted indexes such as 0, 16, 19 and 23
		/// fall back to varchar, the same name that 22 gives explicitly.
		/// </summary>
		public override string GetColumnTypeName(int typeIndex)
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
            get { return string.Empty; }
        }

        /// <summary>
        /// Adds nothing to arguments and returns an empty format, so this class alone describes no
        /// connection.
        /// </summary>
        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            return string.Empty;
        }
		#endregion

	}
}
