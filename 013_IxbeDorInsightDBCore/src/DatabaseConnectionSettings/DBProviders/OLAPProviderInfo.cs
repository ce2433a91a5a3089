/*
 * Describes an ADOMD connection whose template and builder always set provider msolap with a data
 * source and catalog. User and password are added only when a user name is given. Every column
 * type index reports string.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    public class OLAPProviderInfo : DBProviderInfo
    {
        #region DbProviderInfo Members

        public override string ShortName
        {
            get { return "OLAP"; }
        }

        public override string VisualRepresentation
        {
            get { return "ADOMD"; }
        }

        public override string GetColumnTypeName(int typeIndex)  //string .NET Type
        {
            // Ignores the index, so every column type is named string.
            return "string";
		}
        public override string ConnectionStringTemplate
        {
            get { return "provider=msolap;Data Source=;initial catalog=;"; }
        }


        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments,
                                                         bool hidePassword)
        {
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            var userName = GetParameter(parameters, "User");
            // A null or empty user drops both credentials and returns the two-argument form. A
            // user name adds {2} and {3}.
            if (!string.IsNullOrEmpty(userName))
            {
                arguments.Add(userName);
                arguments.Add(GetPasswordString(parameters, hidePassword));
                return "provider=msolap;Data Source={0};initial catalog={1}; User ID={2}; Password={3}";
            }
            return "provider=msolap;Data Source={0};initial catalog={1};";
        }
        #endregion

    }
}
