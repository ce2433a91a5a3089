/*
 * Settings for the Access 2007 type: it reports its own database type and display name, and it
 * cuts the inherited list of supported providers down to the Access 2007 OLE DB provider alone.
 */
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings.DBProviders;

namespace IxbeDor.Insight.DBCore.DatabaseConnectionSettings
{
    internal class Access2007Settings : AccessSettings
    {
        #region Constructor

        public Access2007Settings()
        {
            // The base constructor has already run, so any providers it added are removed before
            // the single 2007 entry goes in.
            _supportedproviderNames.Clear();
            _supportedproviderNames.Add(DBProviderInfo.Access2007OleDBProviderInfo);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the database type.
        /// </summary>
        /// <value>The type of the database.</value>
        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.Access2007; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public override string Name
        {
            get { return "Access 2007"; }
        }

        #endregion
    }
}
