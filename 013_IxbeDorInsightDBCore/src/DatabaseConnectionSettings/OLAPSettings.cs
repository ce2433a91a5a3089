/*
 * Analysis Services settings: they register a single OLAPProviderInfo, so GetProvider succeeds
 * only for that provider's short name.
 */
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings
{
    /// <summary>
    /// Summary description for OLAPSettings.
    /// </summary>
    public class OLAPSettings : BaseSqlSettings
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public OLAPSettings()
        {
            // The only provider, so any other provider name makes GetProvider throw.
            _supportedproviderNames.Add(new OLAPProviderInfo());
        }

        ///<summary>
        /// Data Source type
        ///</summary>
        public override string Name
        {
            get
            {
                return "Analysis Services";
            }
        }

        public override EDatabaseType DatabaseType
        {
            get
            {
                return EDatabaseType.OLAP;
            }
        }
    }
}
