/*
 * Describes the ODP.NET provider with short name odp. The host is a TNS name, there is no database
 * field, parameters use a colon prefix, and double quotes are turned on through UseDoubleQuotes.
 * The builder orders user, password and host to match the template.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    public class OdpDBProviderInfo : DBProviderInfo
    {

        public const string ProviderName = "odp";

		#region IDBProviderInfo Members

		public override string ShortName => ProviderName;

		public override string VisualRepresentation => "ODP.NET Provider";

        /// <summary>
        /// The native provider reports column types itself, so no index-to-name table is kept.
        /// </summary>
        public override string GetColumnTypeName(int typeIndex)
        {
            throw new System.NotSupportedException();
        }

        public override string ConnectionStringTemplate
        {
            get { return "User Id=;Password=; Data Source=;"; }
        }

		protected override bool UseDoubleQuotes => true;

		public override string GetParamString(string parameterName)
        {
            // Strips leading @ marks first, so @id, @@id, id and :id all become :id.
            parameterName = parameterName.TrimStart('@');
            if (parameterName.StartsWith(":"))
                return parameterName;
            return ":" + parameterName;
        }
        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            BaseConnectionControl ctrl = new BaseConnectionControl();
            // The host field becomes the TNS name and the database field is hidden, since the
            // builder never reads a database value.
            ctrl.SetHostLabel("TNS Name");
            ctrl.SetDatabaseNameVisible(false);
            return ctrl;
        }

        #endregion

        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments,
                                                         bool hidePassword)
        {
            // User is {0}, the password is {1} and Host is {2}, following the order of the
            // returned text.
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            arguments.Add(GetParameter(parameters, "Host"));
            return "User Id={0};Password={1}; Data Source={2};";
        }
    }
}
