/*
 * Builds connection strings for the MDrmSap OLAP provider from Host, User and password. Client
 * 001, language EN and the password-handling options are fixed in both the template and the built
 * string.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    class SapOlapProvider : OLAPProvider
    {        
        public override string ConnectionStringTemplate
        {
            get
            {
                return "Provider=MDrmSap;Data Source=;User ID=;Password=;" +
                "SFC_CLIENT=001;SFC_LANGUAGE=EN;Mask Password=False;Encrypt " +
                "Password=False;Persist Encrypted=False;";
            }
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            // Host, User and the password string are appended in that order to fill {0}, {1} and
            // {2}. No other parameter reaches the string.
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            return "Provider = MDrmSap; Data Source ={0}; User ID ={1}; Password ={2}; SFC_CLIENT = 001; " +
            "SFC_LANGUAGE = EN; Mask Password = False; Encrypt Password = False; Persist Encrypted = False; ";
        }
    }
}
