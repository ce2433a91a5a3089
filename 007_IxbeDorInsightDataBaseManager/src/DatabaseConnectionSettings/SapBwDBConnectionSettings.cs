/*
 * Describes SAP BW, which two providers can reach, each needing a different schema reader. The
 * connection's provider name picks the reader: the web service provider gets
 * SapBwWebServiceSchema, and any other name gets the OLAP-based SapBwSchema that the parameterless
 * overload returns.
 */
using System;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings
{
    /// <summary>
    /// SAP BW cubes, through the SAP OLAP provider or the SAP BW web service; the schema reader
    /// follows the connection's provider.
    /// </summary>
    internal class SapBwDBConnectionSettings : BaseSqlConnectionSettings, IMultiSchema
    {
        /// <summary>
        /// Kept in a field as well as in the provider list, because GetDataBaseSchema(information)
        /// compares connection provider names against its ShortName.
        /// </summary>
        private readonly SapWebServerProvider _webServiceProvider = new SapWebServerProvider();

        public SapBwDBConnectionSettings()
        {
            _supportedproviderNames.Add(new SapOlapProvider());
            _supportedproviderNames.Add(_webServiceProvider);
        }

        public override string Name
        {
            get { return "SAP BW"; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.SapBW; }
        }

        public override IDataBaseSchema GetDataBaseSchema()
        {
            return new SapBwSchema();
        }

        public IDataBaseSchema GetDataBaseSchema(ConnectionInformation information)
        {
            if (information == null)
            {
                throw new ArgumentNullException(nameof(information));
            }
            // Case is ignored, so the stored name matches in any casing; a null ProviderName never
            // matches and falls through to SapBwSchema.
            if (string.Equals(information.ProviderName, _webServiceProvider.ShortName, StringComparison.OrdinalIgnoreCase))
            {
                return new SapBwWebServiceSchema();
            }
            return GetDataBaseSchema();
        }
    }
}
