/*
 * A DSN provider that differs from its base only by a template that also shows a UID slot.
 */
namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    class DB2DsnDBProviderInfo : DsnDBProviderInfo
    {
        public override string ConnectionStringTemplate
        {
            get { return "DSN=;UID=;PWD=;";}
                
        }
    }
}
