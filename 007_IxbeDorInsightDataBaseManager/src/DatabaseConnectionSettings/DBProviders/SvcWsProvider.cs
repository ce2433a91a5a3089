namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    /// <summary>
    /// WCF (.svc) service; as the ASMX provider, but the client is a ClientBase proxy.
    /// </summary>
    public class SvcWsProvider : WSProvider
    {
        public new const string ProviderName = "SVC";

        public override string ShortName
        {
            get { return ProviderName; }
        }

        public override string VisualRepresentation
        {
            get { return "Web Service (WCF)"; }
        }
    }
}
