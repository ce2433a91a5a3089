/*
 * A tenant with an empty id and an empty license directory, built around a given admin connection.
 */
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.Tenants
{
    public class DefaultTenant : Tenant
    {
        public DefaultTenant(ConnectionInformation adminConnection)
            : base(string.Empty, adminConnection)
        {
        }

        public override string GetLicenseDirectory()
        {
            return string.Empty;
        }
    }
}
