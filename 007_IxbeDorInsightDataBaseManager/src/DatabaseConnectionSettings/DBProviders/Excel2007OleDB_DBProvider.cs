/*
 * Connects to Excel 2007 workbooks over OLE DB. Both when parsing a connection string and when
 * building one, it takes the workbook path from either a "file" or a "Host" parameter.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    /// <summary>
    /// Excel 2007 workbooks through the ACE OLE DB provider; the first row holds column names.
    /// </summary>
    internal class Excel2007OleDB_DBProvider : OleDB_DBProvider
    {
        public override string ConnectionStringTemplate
        {
            get { return "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=;Extended Properties=\"Excel 12.0 Xml;HDR=YES\""; }
        }

        /// <summary>
        /// "file" names the workbook as well as "Host".
        /// </summary>
        public override Dictionary<string, string> ParseConnectionstring(Dictionary<string, string> parameters)
        {
            Dictionary<string, string> result = base.ParseConnectionstring(parameters);
            // A "file" entry overrides any Host value from the base parse; without one, Host stays
            // as the base parse set it.
            if (parameters.ContainsKey("file"))
            {
                result["Host"] = parameters["file"];
            }
            return result;
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // File wins when it is non-empty; an empty or missing File falls back to Host. For
            // example, an empty File with Host report.xlsx gives Data Source=report.xlsx.
            string file = GetParameter(parameters, "File");
            arguments.Add(!string.IsNullOrEmpty(file) ? file : GetParameter(parameters, "Host"));
            return "Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=\"Excel 12.0 Xml;HDR=YES\"";
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new ExcelConnectionControl();
        }
    }
}
