/*
 * A data-source provider that turns on type changing for null inserts and double quotes. It keeps
 * all other DSN behavior.
 */
namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders
{
    class OracleDsnDBProviderInfo : DsnDBProviderInfo
    {
        protected override bool IsTypeChangingNeededForInsertingNullValues
        {
            get { return true; }
        }

        protected override bool UseDoubleQuotes => true;
    }
}
