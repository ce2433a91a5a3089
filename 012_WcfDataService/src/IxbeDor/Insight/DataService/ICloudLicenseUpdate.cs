/*
 * Contract with one operation that receives a component token and a tenant identifier.
 */
using System.ServiceModel;
using IxbeDor.Insight.DataDefs.DataService;
using WcfDataService.ActivationService;

namespace IxbeDor.Insight.DataService
{
    public interface ICloudLicenseUpdate
    {
        void Update(ComponentToken token, string tenantId);
    }
}
