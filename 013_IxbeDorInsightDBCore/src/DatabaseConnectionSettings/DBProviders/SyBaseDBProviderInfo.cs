/*
 * Describes the Sybase ASE native provider. It builds connection strings from five common keys,
 * and it prefixes parameter names with '@', so DBManager lets one parameter name appear twice in a
 * command.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    /// <summary>
    /// Native provider of Sybase ASE; parameters are named with '@'.
    /// </summary>
    public class SyBaseDBProviderInfo : DBProviderInfo
    {
        /// <summary>
        /// Public constant that also serves as ShortName.
        /// </summary>
        public const string ProviderName = "sybase";

        public override string ShortName => ProviderName;

        public override string VisualRepresentation => "Sybase ASE Provider";

        public override string ConnectionStringTemplate
        {
            get { return "Data Source=;Port=;Database=;UID=;PWD=;"; }
        }

        /// <summary>
        /// Asking this provider for a column type name always throws NotSupportedException, so
        /// callers must not rely on it.
        /// </summary>
        public override string GetColumnTypeName(int typeIndex)
        {
            throw new System.NotSupportedException();
        }

        public override string GetParamString(string parameterName)
        {
            // The '@' is added at most once: 'p' gives '@p', and '@p' stays '@p'. Because the
            // result is never '?', CanAddParameterWithDublicateName returns true for Sybase.
            return parameterName.StartsWith("@") ? parameterName : "@" + parameterName;
        }

        /// <summary>
        /// Arguments go in placeholder order: host, port, database, user, password.
        /// </summary>
        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            arguments.Add(GetParameter(parameters, "Host"));
            arguments.Add(GetParameter(parameters, "Port"));
            arguments.Add(GetParameter(parameters, "Database"));
            arguments.Add(GetParameter(parameters, "User"));
            arguments.Add(GetPasswordString(parameters, hidePassword));
            return "Data Source={0};Port={1};Database={2};UID={3};PWD={4};";
        }
    }
}
