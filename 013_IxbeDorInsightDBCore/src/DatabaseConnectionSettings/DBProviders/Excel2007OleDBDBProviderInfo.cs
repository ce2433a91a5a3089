/*
 * Builds an OLE DB connection string for newer workbooks whose only variable is the data source
 * path. Parsing copies a lowercase file key into Host, while building prefers a File parameter
 * over Host. Parameter names are wrapped in square brackets rather than given a prefix.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    class Excel2007OleDBDBProviderInfo : OleDBDBProviderInfo
    {
        public override string ConnectionStringTemplate
        {
            get { return "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=;Extended Properties=\"Excel 12.0 Xml;HDR=YES\""; }
        }

		public override Dictionary<string, string> ParseConnectionstring(Dictionary<string, string> parameters)
		{
			Dictionary<string, string> res = base.ParseConnectionstring(parameters);
			if (parameters.ContainsKey("file"))
			{
				res["Host"] = parameters["file"];
			}
			return res;
		}

		public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
			// If File is null or empty, Host is used instead. For example, with File missing and
			// Host set to book.xlsx, the single argument is book.xlsx and fills Data Source at
			// {0}.
			string file = GetParameter(parameters, "File");
			string fullPath = GetParameter(parameters, "Host");
			arguments.Add( !string.IsNullOrEmpty(file)? file: fullPath) ;
            return "Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=\"Excel 12.0 Xml;HDR=YES\"";
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new ExcelConnectionControl();
        }

        public override string GetParamString(string parameterName)
        {
            // Always wraps the name, even one already in brackets; for example, id becomes [id].
            return string.Format("[{0}]", parameterName);
        }
    }
}
