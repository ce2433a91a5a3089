/*
 * Describes a native provider with short name cache. It has a template with server, port and
 * namespace slots, and a builder that fills host, database as namespace, user, password and a
 * fixed port. Parameter names get an @ prefix, and there is no column type table.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    public class InterSystemsCacheDBProviderInfo : DBProviderInfo
    {
        /// <summary>
        /// The short name this provider reports, also exposed as a constant for code that needs it
        /// without an instance.
        /// </summary>
        public const string ProviderName = "cache";

        #region IDBProviderExplorerInfo Members
        
        public override string ConnectionStringTemplate
        {
            get { return "Server=;Port=;Namespace=;User ID=;Password=;"; }
        }

		#endregion
        #region IDBProviderInfo Members

        public override string ShortName => ProviderName;

		public override string VisualRepresentation => "InterSystemsCache_DBProvider";

        /// <summary>
        /// The native provider reports column types itself, so no index-to-name table is kept.
        /// </summary>
        public override string GetColumnTypeName(int typeIndex)
        {
            throw new System.NotSupportedException();
        }

        public override string GetParamString(string parameterName)
        {
            // Adds @ only when it is missing, so @id and id both give @id. A null name throws,
            // because StartsWith is called on it.
            if (parameterName.StartsWith("@"))
                return parameterName;
            return "@" + parameterName;
        }

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments,
                                                         bool hidePassword)
        {
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Database"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            // The fixed port is appended fifth, so it sits at {4} even though Port comes second in
            // the text. Database fills Namespace at {1}.
            arguments.Add("1972");
            return "Server={0};Port={4};Namespace={1};User ID={2};Password={3};";
        }
        #endregion
    }
}
