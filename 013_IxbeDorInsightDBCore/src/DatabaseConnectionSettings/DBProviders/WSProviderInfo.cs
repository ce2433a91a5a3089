using System.Collections.Generic;
using IxbeDor.Insight.DBCore.Controls;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    /// <summary>
    /// A web service described by WSDL; the host holds the service address.
    /// </summary>
    public class WSProviderInfo : DBProviderInfo
    {
        public override string ShortName => "ws";

        public override string VisualRepresentation => "Web Service (WSDL)";

        public override string ConnectionStringTemplate
        {
            get { return "Url=;"; }
        }

        /// <summary>
        /// Web-service results are read as strings.
        /// </summary>
        public override string GetColumnTypeName(int typeIndex)
        {
            return "string";
        }

        /// <summary>
        /// The address is the only argument.
        /// </summary>
        public override string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments, bool hidePassword)
        {
            arguments.Add(GetParameter(parameters, "Host"));
            return "Url={0};";
        }

        /// <summary>
        /// The "url" key is the host.
        /// </summary>
        public override Dictionary<string, string> ParseConnectionstring(Dictionary<string, string> parameters)
        {
            var result = base.ParseConnectionstring(parameters);
            string url;
            if (!result.ContainsKey("Host") && parameters.TryGetValue("url", out url))
            {
                result.Add("Host", url);
            }
            return result;
        }

        public override IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            var control = new BaseConnectionControl();
            control.SetHostLabel("Url");
            control.SetDatabaseNameVisible(false);
            return control;
        }
    }
}
