/*
 * Builds connection strings for SAP BW cubes through the MDrmSap provider. Host, user and password
 * are filled in, and the remaining options are the same constant tail in both the template and the
 * built string.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    /// <summary>
    /// SAP BW cubes through the MDrmSap OLE DB for OLAP provider; client and language are fixed at
    /// 001 and EN.
    /// </summary>
    public class SapOlapProviderInfo : OLAPProviderInfo
    {
        public override string ConnectionStringTemplate
        {
            get
            {
                // Same keys as the string ConstructConnectionString returns, with empty values in
                // place of the three arguments.
                return "Provider=MDrmSap;Data Source=;User ID=;Password=;" +
                       "SFC_CLIENT=001;SFC_LANGUAGE=EN;Mask Password=False;Encrypt Password=False;Persist Encrypted=False;";
            }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // Add order must match the placeholders: {0} Data Source, {1} User ID, {2} Password.
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            return "Provider=MDrmSap;Data Source={0};User ID={1};Password={2};" +
                   "SFC_CLIENT=001;SFC_LANGUAGE=EN;Mask Password=False;Encrypt Password=False;Persist Encrypted=False;";
        }
    }
}
