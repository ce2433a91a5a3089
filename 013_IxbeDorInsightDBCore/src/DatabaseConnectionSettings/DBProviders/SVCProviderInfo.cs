namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    /// <summary>
    /// A WCF (.svc) service; read like a WSDL web service, with the metadata address as host.
    /// </summary>
    public class SVCProviderInfo : WSProviderInfo
    {
        public override string ShortName => "svc";

        public override string VisualRepresentation => "WCF Service (SVC)";
    }
}
